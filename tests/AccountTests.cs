/*
 * Drives the game through scripted action lines ("tap", "type", "wait", "key", "show", "server
 * stop"/"server start", "pause", "resume", "quit") run by Play against the in-memory game server.
 * Each test then checks the printed output and the users, sessions and password resets the server
 * stored. Knock, SignUpBorn, ParentForm, ChildForm and HomeChildForm build reusable action
 * sequences that tests join with Concat. After cuts out what one action printed, so an assertion
 * targets a single step. Each test creates and disposes its own Play, and server lists are read
 * under Sync; two tests call Run twice on one Play to check what a first run leaves behind.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// The account jobs, played from the start: saved profiles, forgot password, parent and child sign-up,
// back and Escape, pause and quit, credits.
public class AccountTests
{
	/// <summary>
	/// Shared prefix of most flows. Concat only reads it, so callers never change this static
	/// array.
	/// </summary>
	static readonly string[] Knock = { "tap UIController.OnKnockPressed", "wait 3" };

	/// <summary>From the knock to the date screen's confirm with that year of birth (terms agreed).</summary>
	static string[] SignUpBorn(string year)
	{
		// Knock, answer No, agree to the terms, close the instructions, then type only the year
		// and confirm. Month and day stay at the picker's value, so "1980" later yields a stored
		// date of birth of 1 January 1980.
		return Knock.Concat(new[] { "tap UIController.OnNoPressed", "wait 2", "tap UI/Welcome/Instructions/AgreeToTerms",
			"tap UIController.HideInstruction", "wait 2", "type UI/Welcome/DOB/Year/Value " + year, "tap UIController.OnSetDatePressed", "wait 2" }).ToArray();
	}

	/// <summary>
	/// The children argument is typed as text into the child-count field: "0" leads to the
	/// add-your-child Yes/No popup, and "2" is followed by two ChildForm runs. Last name and
	/// password are fixed (Parent, secret1).
	/// </summary>
	static string[] ParentForm(string username, string first, string email, string children)
	{
		return new[] { "tap UI/Welcome/IndiSelection/Parent", "wait 2", "tap UI/Welcome/SocialLogin/SignUp", "wait 2",
			"type UIController.ParentUsername " + username, "type UIController.ParentFirstName " + first, "type UIController.ParentLastName Parent",
			"type UIController.ParentEmail " + email, "type UIController.ParentPassword secret1", "type UIController.ParentConfirmPassword secret1",
			"type UIController.ParentChildCount " + children, "tap UIController.OnParentLogin", "wait 3" };
	}

	/// <summary>
	/// One tap on the month's Plus moves the sign-up picker to February. A later assertion relies
	/// on this to show that the home picker does not inherit that month.
	/// </summary>
	static string[] ChildForm(string username, string first)
	{
		return new[] { "type UI/Welcome/DOB/Year/Value 2012", "tap UI/Welcome/DOB/Month/Plus", "tap UIController.OnSetDatePressed", "wait 2",
			"type UIController.AddChildUsername " + username, "type UIController.AddchildFirstName " + first, "type UIController.AddchildLastName Parent",
			"type UIController.AddChildPassword secret1", "type UIController.AddChildConfirmPassword secret1", "tap UIController.OnAddChild", "wait 3" };
	}

	/// <summary>The home screen's add-child form, opened, filled in and sent.</summary>
	static string[] HomeChildForm(string username)
	{
		// Types year 2015 and day 31 and leaves the month alone, so the stored child is born 31
		// January 2015. Its password (secret9) differs from the other forms.
		return new[] { "wait 1", "type Home/AddChild/DOB/Year/Value 2015", "type Home/AddChild/DOB/Date/Value 31", "tap ProfileUIManager.OnSetDatePressed", "wait 1",
			"type Home/AddChild/Form/Username " + username, "type Home/AddChild/Form/FirstName Cody", "type Home/AddChild/Form/LastName Parent",
			"type Home/AddChild/Form/Password secret9", "type Home/AddChild/Form/ConfirmPassword secret9", "tap ProfileUIManager.OnAddChild", "wait 2" };
	}

	/// <summary>What was printed after the n-th (from 0) action line "> action", up to the next action.</summary>
	static string After(string output, string action, int n = 0)
	{
		// Output echoes each action as its own "> action" line. Splitting on the whole line,
		// newlines included, matches only that exact action. parts[0] is the text before the first
		// occurrence, so occurrence n is parts[n + 1].
		string[] parts = output.Split("\n> " + action + "\n");
		// Gives a readable failure naming the action and index instead of an index-out-of-range
		// error.
		Assert.True(parts.Length > n + 1, "no " + action + " #" + n);
		string rest = parts[n + 1];
		// Stops at the next echoed action, so only that action's printout is kept. If no action
		// follows, the rest of the output is returned.
		int next = rest.IndexOf("\n> ");
		return next < 0 ? rest : rest.Substring(0, next);
	}

	/// <summary>
	/// Single throws when the name is missing or stored twice, so every lookup also checks that
	/// sign-up stored exactly one such user.
	/// </summary>
	static GameServer.User UserNamed(Play play, string username)
	{
		lock (play.Server.Sync)
		{
			return play.Server.Users.Single(u => u.Username == username);
		}
	}

	[Fact]
	public void SavedProfileSignsInWithItsPasswordOnly()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			// The first run signs in once with username and password. The second run then opens on
			// the saved-profile grid.
			play.Run(Knock.Concat(new[] { "tap UIController.OnYesPressed", "wait 2", "type UIController.SignInEmail alice1",
				"type UIController.SignInPassword secret1", "tap UIController.OnSignInPressed", "wait 5" }).ToArray());
			// Profile[1] leads to the full sign-in screen. After Back, Profile[0] opens the
			// password-only screen, where a wrong password raises a popup that must be closed with
			// Ok before the right one is tried.
			string output = play.Run(Knock.Concat(new[] { "tap UIController.OnYesPressed", "wait 2", "show",
				"tap UI/Welcome/PreSelectedLogin/Grid/Profile[1]", "wait 2", "show", "tap UI/BackButton", "wait 2",
				"tap UIController.OnYesPressed", "wait 2", "tap UI/Welcome/PreSelectedLogin/Grid/Profile[0]", "wait 2", "show",
				"type UIController.OnlyPassSignInPassword wrong1", "tap UIController.OnOnlyPassSignInPressed", "wait 1", "tap Popup/Window/Ok", "wait 1",
				"type UIController.OnlyPassSignInPassword secret1", "tap UIController.OnOnlyPassSignInPressed", "wait 5", "show" }).ToArray());
			// show #0 is the grid: the signed-in user's tile comes first, with a second tile named
			// Other after it.
			Assert.Contains("[UI/Welcome/PreSelectedLogin/Grid/Profile[0]/Name] Alice\n[UI/Welcome/PreSelectedLogin/Grid/Profile[1]/Name] Other", After(output, "show", 0));
			Assert.Contains("[UI/Welcome/SignIn/Email]", After(output, "show", 1));
			Assert.Contains("[UI/Welcome/OnlyPassword/Password]", After(output, "show", 2));
			// The password-only screen must not show any sign-in element next to it.
			Assert.DoesNotContain("SignIn", After(output, "show", 2));
			Assert.Contains("Message: Invalid username or password", After(output, "tap UIController.OnOnlyPassSignInPressed", 0));
			// The heading puts a space and a newline before the first name.
			Assert.Contains("[Home/WelcomeHeading] Welcome \nAlice", After(output, "show", 3));
		}
	}

	[Fact]
	public void ForgotPasswordSendsOnlyForAKnownEmail()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			// Three tries, in this order: a bare name that is not an email, an unknown email, then
			// the registered email.
			string output = play.Run(Knock.Concat(new[] { "tap UIController.OnYesPressed", "wait 2", "tap UIController.OnForgotPasswordPressed", "wait 2",
				"type UIController.ForgotEmail alice", "tap UIController.OnResetPasswordPressed", "wait 1", "tap Popup/Window/Ok", "wait 1",
				"type UIController.ForgotEmail nobody@example.com", "tap UIController.OnResetPasswordPressed", "wait 1", "tap Popup/Window/Ok", "wait 1",
				"type UIController.ForgotEmail alice@example.com", "tap UIController.OnResetPasswordPressed", "wait 1", "tap Popup/Window/Ok", "wait 2", "show",
				"tap UI/BackButton", "wait 2", "show" }).ToArray());
			// The malformed entry prints only the message and its sound line, nothing more.
			Assert.Equal("Message: Please enter a valid email!\nSound: Message", After(output, "tap UIController.OnResetPasswordPressed", 0).Trim());
			Assert.Contains("Message: Email not found!", After(output, "tap UIController.OnResetPasswordPressed", 1));
			Assert.Contains("Message: Please check your email!", After(output, "tap UIController.OnResetPasswordPressed", 2));
			// After the accepted reset, the email sign-in screen is shown again. Back from there
			// reaches the question screen.
			Assert.Contains("[UI/Welcome/SignIn/Email]", After(output, "show"));
			Assert.Contains("DoIKnowYou/Question", After(output, "show", 1));
			lock (play.Server.Sync)
			{
				// Only the registered email is recorded; the refused and unknown entries add
				// nothing.
				Assert.Equal(new[] { "alice@example.com" }, play.Server.PasswordResets);
			}
		}
	}

	[Fact]
	public void ParentWithNoChildrenIsStoredAndGreeted()
	{
		using (Play play = new Play())
		{
			// With child count "0", answering Yes to the popup opens the home add-child form
			// directly.
			string output = play.Run(SignUpBorn("1980").Concat(ParentForm("parent1", "Paula", "paula@example.com", "0"))
				.Append("tap Popup/Window/YesNo/Yes").Concat(HomeChildForm("kidzero")).ToArray());
			GameServer.User parent = UserNamed(play, "parent1");
			// A parent's own ParentEmail is stored empty; the date comes from typing only the
			// year.
			Assert.Equal(("paula@example.com", "", new DateTime(1980, 1, 1)), (parent.Email, parent.ParentEmail, parent.DateOfBirth.Value));
			Assert.Contains("Message: Do you want to add your child?", output);
			Assert.Contains("WelcomeHeading: Welcome \nPaula", output);
			// The child added from the home screen right after sign-up is the parent's.
			Assert.Equal("paula@example.com", UserNamed(play, "kidzero").ParentEmail);
		}
	}

	[Fact]
	public void ParentWithTwoChildrenRegistersAllAtOnceAndCanPlay()
	{
		using (Play play = new Play())
		{
			// Both ChildForms use first name Kim, so the second is refused; after Ok, the name is
			// changed to Kai and sent again. A third child follows from the home screen. Play is
			// pressed once with the server stopped and once after restarting it.
			string output = play.Run(SignUpBorn("1980").Concat(ParentForm("parent2", "Peter", "peter@example.com", "2"))
				.Concat(ChildForm("kidone", "Kim")).Concat(ChildForm("kidtwo", "Kim"))
				.Concat(new[] { "tap Popup/Window/Ok", "wait 1", "type UIController.AddchildFirstName Kai", "tap UIController.OnAddChild", "wait 3",
					"tap Home/AddChildButton" }).Concat(HomeChildForm("kidthree")).Concat(new[] { "tap ProfileUIManager.OnMyProfilePressed", "wait 3",
					"server stop", "tap UIController.OnPlayPressed", "wait 1", "tap Popup/Window/Ok", "wait 1", "show", "server start", "tap UIController.OnPlayPressed", "wait 5" }).ToArray());
			Assert.Contains("Message: Cannot add same child again", output);
			Assert.Contains("WelcomeHeading: Welcome \nPeter", output);
			// Signed in: the profile comes from the parent's session; and the first game starts.
			Assert.Contains("ProfileName: Peter Parent", output);
			// "wait 5" occurs only once, as the last action, so this is what the second Play press
			// printed.
			Assert.Contains("Title: Spot Me", After(output, "wait 5"));
			// Play without a connection leaves the home screen shown.
			Assert.Contains("[Home/WelcomeHeading] Welcome \nPeter", After(output, "show"));
			// The home date picker takes 31 January, though the sign-up's picker was left at February.
			Assert.Equal(new DateTime(2015, 1, 31), UserNamed(play, "kidthree").DateOfBirth);
			Assert.Equal("peter@example.com", UserNamed(play, "kidone").ParentEmail);
			// The refused Kim attempt stored nothing; the retried child keeps the corrected first
			// name.
			Assert.Equal(("peter@example.com", "Kai"), (UserNamed(play, "kidtwo").ParentEmail, UserNamed(play, "kidtwo").FirstName));
			Assert.Equal("peter@example.com", UserNamed(play, "kidthree").ParentEmail);
			lock (play.Server.Sync)
			{
				// Parent plus three children: the refused attempt did not add a fifth user.
				Assert.Equal(4, play.Server.Users.Count);
				// Sign-up left a session for the parent on the server.
				Assert.Contains(play.Server.Sessions.Values, u => u.Username == "parent2");
			}
		}
	}

	[Fact]
	public void ChildSignsUpWithAParentsEmail()
	{
		using (Play play = new Play())
		{
			// The first send uses the same email for child and parent and is refused. The retry
			// needs no stored user with that parent email, since this test adds none.
			string output = play.Run(SignUpBorn("2012").Concat(new[] { "show", "type UIController.ChildUsername childa",
				"type UIController.ChildFirstName Cara", "type UIController.ChildLastName Child", "type UIController.ChildEmail cara@example.com",
				"type UIController.ChildParentEmail cara@example.com", "type UIController.ChildPassword secret1", "type UIController.ChildConfirmPassword secret1",
				"tap UIController.OnSuccessfulLogin", "wait 1", "tap Popup/Window/Ok", "wait 1", "type UIController.ChildParentEmail alice@example.com",
				"tap UIController.OnSuccessfulLogin", "wait 3" }).ToArray());
			Assert.Contains("[UI/Welcome/ChildSignUp/ParentEmail]", After(output, "show"));
			Assert.Equal("Message: Childs's email and parent's email cannot be same!\nSound: Message", After(output, "tap UIController.OnSuccessfulLogin", 0).Trim());
			Assert.Contains("WelcomeHeading: Welcome \nCara", output);
			GameServer.User child = UserNamed(play, "childa");
			Assert.Equal(("alice@example.com", "cara@example.com"), (child.ParentEmail, child.Email));
		}
	}

	[Fact]
	public void BackAndEscapeOpenTheScreenTheCodeMapsThemTo()
	{
		using (Play play = new Play())
		{
			// Writes one saved login before the run, so Yes on the question shows a tile grid.
			// LoginData is a JSON string holding a JSON array, hence the double escaping.
			File.WriteAllText(Path.Combine(play.DataFolder, "PlayerPrefs.json"), "{\"LoginData\":\"[{\\\"Data\\\":\\\"Alice:alice1\\\"}]\"}");
			// Short path fragments looked for in each show's printout.
			const string Question = "DoIKnowYou/Question", Tiles = "Profile[0]/Name] Alice", SignIn = "SignIn/Email", Dob = "DOB/Year/Value",
				Choice = "IndiSelection/Parent", Parent = "ParentSignUp/Email";
			// Each step: its actions (each followed by "wait 2"), the screen it must show, and one it must not.
			var steps = new (string actions, string shown, string hidden)[]
			{
				("tap UIController.OnYesPressed|tap UI/BackButton", Question, Tiles),
				("tap UIController.OnYesPressed|key Escape", Tiles, Question),
				("tap UI/Welcome/PreSelectedLogin/Grid/Profile[0]|tap UI/BackButton", Question, "OnlyPassword"),
				("tap UIController.OnYesPressed|tap UI/Welcome/PreSelectedLogin/Grid/Profile[1]|key Escape", SignIn, Question),
				("tap UIController.OnForgotPasswordPressed|key Escape", SignIn, "ForgotPassword"),
				("tap UIController.OnForgotPasswordPressed|tap UI/BackButton", SignIn, "ForgotPassword"),
				("tap UI/BackButton", Question, SignIn),
				("tap UIController.OnNoPressed|tap UI/Welcome/Instructions/AgreeToTerms|tap UIController.HideInstruction|key Escape", Question, Dob),
				("tap UIController.OnNoPressed|tap UIController.HideInstruction|type UI/Welcome/DOB/Year/Value 1980|tap UIController.OnSetDatePressed|key Escape", Dob, Choice),
				("tap UIController.OnSetDatePressed|tap UI/Welcome/IndiSelection/Parent|key Escape", Choice, "SocialLogin"),
				("tap UI/Welcome/IndiSelection/Parent|tap UI/Welcome/SocialLogin/SignUp|tap UI/BackButton", Choice, Parent),
				("tap UI/Welcome/IndiSelection/Individual|tap UI/Welcome/SocialLogin/SignUp|key Escape", Choice, "SignUp/Email"),
				("tap UI/BackButton", Dob, Choice),
				("type UI/Welcome/DOB/Year/Value 2012|tap UIController.OnSetDatePressed|key Escape", Dob, "ChildSignUp"),
				("type UI/Welcome/DOB/Year/Value 1980|tap UIController.OnSetDatePressed|" + string.Join("|", ParentForm("parent3", "Pia", "pia@example.com", "1"))
					+ "|tap UIController.OnSetDatePressed|key Escape", Parent, "AddChildPanel"),
				("tap UIController.OnParentLogin|key Escape", Parent, Dob),
				("tap UI/BackButton|tap UI/BackButton|tap UI/BackButton", Question, Dob),
			};
			// Each step's actions are split on '|', each is followed by "wait 2", and every step
			// ends with one "show", so show #i belongs to step i. After the last step, Escape on
			// the question screen asks to exit and Yes confirms.
			string output = play.Run(Knock.Concat(steps.SelectMany(s => s.actions.Split('|').SelectMany(a => new[] { a, "wait 2" }).Append("show")))
				.Concat(new[] { "key Escape", "tap Popup/Window/YesNo/Yes", "show" }).ToArray());
			for (int i = 0; i < steps.Length; i++)
			{
				// The failure message carries the step index and its printout.
				Assert.True(After(output, "show", i).Contains(steps[i].shown) && !After(output, "show", i).Contains(steps[i].hidden), "step " + i + ": " + After(output, "show", i));
			}
			// Every step holding Escape holds exactly one "key Escape" (10 steps), so the final
			// Escape is occurrence 10.
			Assert.Contains("Message: Do you really want to exit?", After(output, "key Escape", steps.Count(s => s.actions.Contains("Escape"))));
			// The trailing "show" is never echoed, so the run ended at the exit confirmation.
			Assert.EndsWith("> tap Popup/Window/YesNo/Yes", output.TrimEnd());
		}
	}

	[Fact]
	public void PauseKeepsTheTimeResumeReadsItAndQuitEndsTheRun()
	{
		using (Play play = new Play())
		{
			// quit ends the run, so the following show is not echoed.
			string output = play.Run(Knock.Concat(new[] { "pause", "resume", "quit", "show" }).ToArray());
			Assert.EndsWith("> quit", output.TrimEnd());
			string prefs = File.ReadAllText(Path.Combine(play.DataFolder, "PlayerPrefs.json"));
			// The stored time starts with year, month and day without leading zeros, e.g. month 3,
			// day 2 gives "-3-2-".
			Assert.Contains("\"CurrentDateTime\": \"" + DateTime.Now.ToString("yyyy-M-d-"), prefs);
			// The next start reads it back in Awake, and so does a resume.
			Assert.EndsWith("> show\n[UI/Welcome/KnockKnock/Text] Knock knock!", play.Run("resume", "show").TrimEnd());
		}
	}

	[Fact]
	public void TwentyTapsOnTheCreditsAreaShowTheCreditsThenTheQuestion()
	{
		using (Play play = new Play())
		{
			// Twenty taps, then twelve rounds of "wait 2" and "show" to watch the screens that
			// follow.
			string output = play.Run(Knock.Concat(Enumerable.Repeat("tap UI/Welcome/DoIKnowYou/CreditsArea", 20))
				.Concat(Enumerable.Repeat(new[] { "wait 2", "show" }, 12).SelectMany(s => s)).ToArray());
			// IndexOf gives -1 for a missing credit line.
			int[] seen = Enumerable.Range(1, 4).Select(i => output.IndexOf("[UI/Welcome/Credits" + i + "/Text] Credits " + i)).ToArray();
			// All positive means each of the four lines appeared; equal to its sorted self means
			// they appeared in order 1 to 4.
			Assert.True(seen.All(s => s > 0) && seen.SequenceEqual(seen.OrderBy(s => s)), string.Join(",", seen));
			// Right after the taps, credits are shown instead of the question.
			Assert.DoesNotContain("Question", After(output, "show", 0));
			// The twelfth show is back on the question screen.
			Assert.Contains("DoIKnowYou/Question", After(output, "show", 11));
		}
	}
}
