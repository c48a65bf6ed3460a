/*
 * Runs sign-in scripts through Play and checks what comes back. Play is given a command line
 * naming the social accounts that are signed in and a list of taps, typed values and waits, and it
 * returns the printed output. Each test joins shared step arrays with Lines, then checks that
 * output, the users the server stored and the profile tiles written to PlayerPrefs.json. Several
 * runs inside one Play share its server and data folder, so a later run sees the accounts and
 * tiles left by an earlier one.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using Xunit;

// Facebook and Google sign-in, sign-up, sharing and sign-out, through the sign-in stand-ins.
public class SocialTests
{
	/// <summary>
	/// The quoted account is full name, email and gender separated by commas; sign-up stores the
	/// second word of the name, Lee, as the last name.
	/// </summary>
	const string Ann = "--facebook \"Ann Lee,ann@example.com,female\"";
	const string Bob = "--google \"Bob Stone,bob@example.com,male\"";
	/// <summary>
	/// Start knocks and answers Yes to the genie's question, which leads to the sign-in choices;
	/// the waits give each screen time to change before the next tap.
	/// </summary>
	static readonly string[] Start = { "tap UIController.OnKnockPressed", "wait 3", "tap UIController.OnYesPressed", "wait 2" };
	/// <summary>
	/// NewPlayer answers No instead, then accepts the terms and closes the instructions, which
	/// reaches the date-of-birth screen.
	/// </summary>
	static readonly string[] NewPlayer = { "tap UIController.OnKnockPressed", "wait 3", "tap UIController.OnNoPressed", "wait 2",
		"tap UI/Welcome/Instructions/AgreeToTerms", "tap UIController.HideInstruction", "wait 1" };
	/// <summary>
	/// Answers Yes to the sign-up question, keeps the date shown and chooses Individual; leaving
	/// the date unchanged gives the 1 January 1995 that the Facebook test expects.
	/// </summary>
	static readonly string[] SignUpAsIndividual = { "tap Popup/Window/YesNo/Yes", "wait 4", "tap UIController.OnSetDatePressed", "wait 2",
		"tap UIController.OnIndividualPressed", "wait 4" };

	/// <summary>
	/// Flattens the step arrays, in the order given, into one script.
	/// </summary>
	static string[] Lines(params string[][] parts)
	{
		return parts.SelectMany(p => p).ToArray();
	}

	/// <summary>
	/// Reads the server's users under its Sync lock, because the server may change the list while
	/// the test reads it; returns null when no user has that email.
	/// </summary>
	static User Stored(Play play, string email)
	{
		lock (play.Server.Sync)
		{
			return play.Server.Users.SingleOrDefault(u => u.Email == email);
		}
	}

	/// <summary>
	/// The saved tiles appear in this file as name:email:service entries, where the service is fb
	/// or google.
	/// </summary>
	static string SavedProfiles(Play play)
	{
		return File.ReadAllText(Path.Combine(play.DataFolder, "PlayerPrefs.json"));
	}

	[Fact]
	public void FacebookSignInOfAKnownAccountGreetsItAndSavesItsTile()
	{
		using (Play play = new Play())
		{
			play.AddUser("ann", "secret1", "Ann", "ann@example.com");
			string output = play.Run(Ann, Lines(Start, new[] { "tap UIController.OnFacebookLoginPressed", "wait 6" }));
			Assert.Contains("WelcomeHeading: Welcome \nAnn", output);
			Assert.Contains("Ann:ann@example.com:fb", SavedProfiles(play));
			// A profile without a gender signs in too.
			Assert.Contains("WelcomeHeading: Welcome \nAnn", play.Run("--facebook \"Ann Lee,ann@example.com,\"", Lines(Start, new[] { "tap UIController.OnFacebookLoginPressed", "wait 6" })));
		}
	}

	[Fact]
	public void FacebookSignInOfAnUnknownAccountSignsItUpAndPlayWorks()
	{
		using (Play play = new Play())
		{
			// The account is not on the server, so the game asks whether to sign up; after that
			// the script opens the SpotMe and WhichWay level screens and their tutorials to check
			// that play works for the new user.
			string output = play.Run(Ann, Lines(Start, new[] { "tap UIController.OnFacebookLoginPressed", "wait 3" }, SignUpAsIndividual, new[] {
				"tap UIController.OnPlayPressed", "wait 8", "tap GameController.DisableSpotMeTutorial", "wait 3",
				"tap LevelManager.OnBackPressed", "wait 3", "tap UIController.OnPlaySpotMePressed", "wait 10",
				"tap LevelManager.OnBackPressed", "wait 3", "tap UIController.OnPlayWhichWayPressed", "wait 12", "tap GameController.DisableWhichWayTutorial", "wait 5",
				"tap LevelManager.OnBackPressed", "wait 3", "tap UIController.OnPlayWhichWayPressed", "wait 12" }));
			Assert.Contains("Would you like to sign up?", output);
			Assert.Contains("WelcomeHeading: Welcome \nAnn", output);
			// The level screens list SpotMe's and then, after its tutorial, WhichWay's levels from the new user's level data: level 1 open.
			Assert.Equal(2, output.Split("Error: True\nError: False").Length - 1);
			Assert.DoesNotContain("Exception", output);
			User ann = Stored(play, "ann@example.com");
			Assert.Equal("Lee", ann.LastName);
			Assert.NotEmpty(ann.FacebookId);
			// No date was changed during sign-up, so the default day, month and year are stored.
			Assert.Equal(new DateTime(1995, 1, 1), ann.DateOfBirth);
			// Without an email the sign-up stops with a message that stays on screen after the question closes.
			output = play.Run("--facebook \"Dario Russo,,male\"", Lines(Start, new[] { "tap UIController.OnFacebookLoginPressed", "wait 3",
				"tap Popup/Window/YesNo/Yes", "wait 3", "show" }));
			Assert.Contains("[Popup/Window/Message] Facebook permission required", output);
		}
	}

	[Fact]
	public void GoogleSignsUpAnUnknownAccountOnYesOnlyThenSignsItIn()
	{
		using (Play play = new Play())
		{
			string[] google = { "tap UIController.OnGoogleLoginPressed", "wait 4" };
			// Answering No to the sign-up question must leave the server without Bob.
			play.Run(Bob, Lines(Start, google, new[] { "tap Popup/Window/YesNo/No", "wait 1" }));
			Assert.Null(Stored(play, "bob@example.com"));
			// Then TotalRecall's tutorial (seeded) fails: its message closes itself without the question's No (sign-out).
			string[] keys = { "tap UIController.OnPlayTotalRecallPressed", "wait 18", "G", "C", "M", "Submit", "wait 7", "Submit", "wait 4.5", "Submit", "wait 4.5",
				"Submit", "wait 4.5", "Submit", "wait 4.5", "Submit", "wait 8" };
			// Key names with no space are turned into taps on the tutorial keyboard, and entries
			// that contain a space are already full commands; the seed keeps the tutorial the same
			// from run to run.
			string output = play.Run(Bob + " --seed 1", Lines(Start, google, SignUpAsIndividual, keys.Select(k => k.Contains(' ') ? k : "tap Games/TotalRecall/Tutorial/Keyboard/" + k).ToArray()));
			Assert.Contains("WelcomeHeading: Welcome \nBob", output);
			Assert.Contains("Message: 5 correct answers required", output);
			// Only the text after the failure message is searched, so a sign-out earlier in the
			// run does not count.
			Assert.DoesNotContain("signed out", output.Substring(output.IndexOf("Message: 5 correct answers required")));
			Assert.NotEmpty(Stored(play, "bob@example.com").GoogleId);
			// Bob is now stored, so the same steps sign him straight in without the sign-up
			// question.
			Assert.Contains("WelcomeHeading: Welcome \nBob", play.Run(Bob, Lines(Start, google, new[] { "wait 4" })));
			Assert.Contains("Bob:bob@example.com:google", SavedProfiles(play));
		}
	}

	[Fact]
	public void TheSocialSignUpScreenRegistersWithTheChosenDateOfBirth()
	{
		using (Play play = new Play())
		{
			// Only the year is typed, so the default day and month give 1 January 1990 for both
			// accounts.
			string[] year = { "type UI/Welcome/DOB/Year/Value 1990", "tap UIController.OnSetDatePressed", "wait 2", "tap UIController.OnIndividualPressed", "wait 2" };
			// On the new-player path, the social sign-up buttons register the signed-in account
			// with the date just set.
			string output = play.Run(Ann, Lines(NewPlayer, year, new[] { "tap UIController.OnFacebookSignUpPressed", "wait 4" }));
			Assert.Contains("WelcomeHeading: Welcome \nAnn", output);
			output = play.Run(Bob, Lines(NewPlayer, year, new[] { "tap UIController.OnGoogleSignUpPressed", "wait 4" }));
			Assert.Contains("WelcomeHeading: Welcome \nBob", output);
			Assert.Equal(new DateTime(1990, 1, 1), Stored(play, "ann@example.com").DateOfBirth);
			Assert.Equal(new DateTime(1990, 1, 1), Stored(play, "bob@example.com").DateOfBirth);
		}
	}

	[Fact]
	public void AChildSignsUpWithGoogleUnderTheParentsEmail()
	{
		using (Play play = new Play())
		{
			// Typing 2014 as the year makes Eli a child, so Google sign-up asks for a parent's
			// email instead of registering at once.
			string[] google = { "type UI/Welcome/DOB/Date/Value 1", "tap UIController.OnSetDatePressed", "wait 2", "tap UIController.OnGoogleSignUpPressed", "wait 4" };
			// The Google step runs three times: it leaves the parent's email screen once by Escape
			// and once by Back, then tries an empty email and finally submits the parent's
			// address.
			string output = play.Run("--google \"Eli,eli@example.com,male\"", Lines(NewPlayer, new[] { "type UI/Welcome/DOB/Year/Value 2014" },
				google, new[] { "key Escape", "wait 2", "show" }, google, new[] { "tap UI/BackButton", "wait 2", "show" }, google, new[] {
				"tap UIController.OnAfterFbChildSignUpPressed", "tap Popup/Window/Ok", "wait 1",
				"type UIController.AfterFbChildPatentEmail mum@example.com", "tap UIController.OnAfterFbChildSignUpPressed", "wait 4" }));
			// Escape and Back on the parent's email screen both step back to the date screen alone.
			foreach (string screen in output.Split("> show\n").Skip(1).Select(s => s.Substring(0, s.IndexOf("\n> "))))
			{
				// Each block runs from a show to the next prompt, so only the screen printed by
				// that show is checked.
				Assert.Contains("[UI/Welcome/DOB/Year/Value] 2014", screen);
				Assert.DoesNotContain("AfterFbChildSignup", screen);
			}
			Assert.Contains("Please enter parent's email id!", output);
			Assert.Contains("WelcomeHeading: Welcome \nEli", output);
			User eli = Stored(play, "eli@example.com");
			Assert.Equal("mum@example.com", eli.ParentEmail);
			// No password was typed, yet the stored one must be 48 uppercase hex digits.
			Assert.Matches("^[0-9A-F]{48}$", eli.Password);
			Assert.Equal(new DateTime(2014, 1, 1), eli.DateOfBirth);
		}
	}

	[Fact]
	public void SavedSocialTilesSignInThroughTheirService()
	{
		using (Play play = new Play())
		{
			play.AddUser("ann", "secret1", "Ann", "ann@example.com");
			play.AddUser("bob", "secret1", "Bob", "bob@example.com");
			// LoginData holds a JSON string of Data entries, hence the doubled escaping;
			// Profile[0] is Ann's Facebook tile and Profile[1] is Bob's Google tile.
			File.WriteAllText(Path.Combine(play.DataFolder, "PlayerPrefs.json"),
				"{\"LoginData\":\"[{\\\"Data\\\":\\\"Ann:ann@example.com:fb\\\"},{\\\"Data\\\":\\\"Bob:bob@example.com:google\\\"}]\"}");
			string output = play.Run(Ann, Lines(Start, new[] { "tap UI/Welcome/PreSelectedLogin/Grid/Profile[0]", "wait 6" }));
			// The service saved with the tile decides which sign-in screen opens.
			Assert.Contains("Facebook Sign In Screen", output);
			Assert.Contains("WelcomeHeading: Welcome \nAnn", output);
			output = play.Run(Bob, Lines(Start, new[] { "tap UI/Welcome/PreSelectedLogin/Grid/Profile[1]", "wait 6" }));
			Assert.Contains("Google Sign In Screen", output);
			Assert.Contains("WelcomeHeading: Welcome \nBob", output);
			// Signed in to Google as another account: the tile is refused and the screen answers keys again.
			output = play.Run("--google \"Eve Lane,eve@example.com,female\"", Lines(Start, new[] { "tap UI/Welcome/PreSelectedLogin/Grid/Profile[1]", "wait 6",
				"tap Popup/Window/Ok", "wait 1", "tap UI/BackButton", "wait 2", "key Escape" }));
			// The signed-in Google account is Eve's, which does not match the email on Bob's tile.
			Assert.Contains("User not found in google settings!", output);
			// Escape after Back must raise the exit question, showing that the screen takes keys
			// again after the refusal.
			Assert.Contains("Message: Do you really want to exit?", output);
		}
	}

	[Fact]
	public void SharingACircleListPostsItToFacebook()
	{
		using (Play play = new Play())
		{
			play.AddUser("ann", "secret1", "Ann", "ann@example.com");
			string output = play.Run(Ann, Lines(Start, new[] { "tap UIController.OnFacebookLoginPressed", "wait 6",
				"tap ProfileUIManager.OnLeaderboardPressed", "wait 2", "tap ProfileUIManager.ShareonFB", "wait 3" }));
			// The share line must hold a link and another token, separated by pipes, followed by
			// the Top Circles title.
			Assert.Matches("Facebook share: https://\\S+ \\| \\S+ \\| Top Circles", output);
			Assert.Contains("Message: Posted Successfully", output);
		}
	}

	[Fact]
	public void SteppingBackFromASocialSignUpSignsOutOfBothServices()
	{
		using (Play play = new Play())
		{
			// Both accounts are signed in; the script backs out of each social sign-up and then
			// goes through the new-player path.
			string output = play.Run(Ann + " " + Bob, Lines(Start, new[] { "tap UIController.OnFacebookLoginPressed", "wait 3", "tap Popup/Window/YesNo/Yes", "wait 3",
				"tap UIController.OnBackPressed", "wait 2", "tap UIController.OnYesPressed", "wait 2",
				"tap UIController.OnGoogleLoginPressed", "wait 4", "tap Popup/Window/YesNo/Yes", "wait 3", "tap UIController.OnBackPressed", "wait 2" },
				NewPlayer.Skip(2).ToArray(), new[] { "type UI/Welcome/DOB/Year/Value 1990", "tap UIController.OnSetDatePressed", "wait 2",
				"tap UIController.OnIndividualPressed", "wait 4", "show", "tap UIController.OnFacebookSignUpPressed", "wait 4" }));
			Assert.Contains("Facebook: logged out", output);
			Assert.Contains("Google Play Games: signed out", output);
			// A password sign-up afterwards gets its form, not the old social account.
			Assert.Contains("[UI/Welcome/SocialLogin/SignUp] Sign up", output);
			// Bob backed out before registering, so the server has no user with his email.
			Assert.Null(Stored(play, "bob@example.com"));
			// Facebook's sign-up button there signs up at once, with the date chosen.
			Assert.Equal(new DateTime(1990, 1, 1), Stored(play, "ann@example.com")?.DateOfBirth);
		}
	}
}
