/*
 * Plays the opening screens through Play, using scripts of taps, typed values and waits that start
 * with the knock, and checks the printed output and the users the server stores. Shared prefixes
 * lead to the sign-up form and to the sign-in form, and each test appends its own steps.
 */
using System.Linq;
using Xunit;

// Issue 3: the start, the knock screen, the date picker, an adult's sign-up and the sign-in, played from the start.
public class StartTests
{
	/// <summary>
	/// The knock wakes the genie; the wait lets its question appear before the next tap.
	/// </summary>
	static readonly string[] Knock = { "tap UI/Welcome/KnockKnock", "wait 3" };

	/// <summary>
	/// Answers No, accepts the terms, sets only the year to 1990 and chooses Individual and then
	/// sign-up; the default day and month give the stored 1 January 1990.
	/// </summary>
	static readonly string[] ToSignUpForm = Knock.Concat(new[]
	{
		"tap UI/Welcome/DoIKnowYou/Answers/No", "wait 2",
		"tap UI/Welcome/Instructions/AgreeToTerms", "tap UIController.HideInstruction", "wait 1",
		"type DateHandler.yearValue 1990", "tap UIController.OnSetDatePressed", "wait 2",
		"tap UIController.OnIndividualPressed", "wait 2", "tap UIController.OnSignUpPressed", "wait 2",
	}).ToArray();

	static readonly string[] ToSignInForm = Knock.Concat(new[] { "tap UI/Welcome/DoIKnowYou/Answers/Yes", "wait 2" }).ToArray();

	[Fact]
	public void EveryComponentStartsAndTheVersionIsChecked()
	{
		using (Play play = new Play())
		{
			// A run with only a wait and a show must already print the version reply and the knock
			// screen without any exception.
			string output = play.Run("wait 2", "show");
			Assert.Contains("{\"version\":1,\"isForceUpdate\":false}", output);
			Assert.Contains("[UI/Welcome/KnockKnock/Text] Knock knock!", output);
			Assert.DoesNotContain("Exception", output);
			Assert.DoesNotContain("Please download latest update", output);
		}
	}

	[Fact]
	public void AForcedUpdateAsksForTheDownloadAndOpensTheStore()
	{
		// With these arguments the version check must ask for the download, and Ok must open the
		// store page.
		using (Play play = new Play(2, true))
		{
			string output = play.Run("wait 1", "tap Popup/Window/Ok");
			Assert.Contains("Message: Please download latest update", output);
			Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=", output);
		}
	}

	[Fact]
	public void TheKnockWakesTheGenieWhoAsks()
	{
		using (Play play = new Play())
		{
			string output = play.Run(Knock.Concat(new[] { "show" }).ToArray());
			Assert.Contains("[UI/Welcome/DoIKnowYou/Question] Do I know you?", output);
			Assert.Contains("[UI/Welcome/DoIKnowYou/Answers/Yes] Yes", output);
			Assert.Contains("[UI/Welcome/Genie] picture WokeUpGenie", output);
		}
	}

	[Fact]
	public void TheDatePickerKeepsTheDayInTheMonthAndTheYearInItsRange()
	{
		using (Play play = new Play())
		{
			// Traced: the typed day 45 shows as 31; Month Plus moves to Feb and the day drops to
			// 28; Day Plus from 28 wraps to 1; Month Minus twice goes Feb, Jan, Dec; the year 2100
			// falls to three years before today; Year Plus from the top wraps to 1930.
			string output = play.Run(Knock.Concat(new[]
			{
				"tap UI/Welcome/DoIKnowYou/Answers/No", "wait 2",
				"type DateHandler.dateValue 45", "tap UI/Welcome/DOB/Month/Plus", "tap UI/Welcome/DOB/Date/Plus",
				"tap UI/Welcome/DOB/Month/Minus", "tap UI/Welcome/DOB/Month/Minus",
				"type DateHandler.yearValue 2100", "tap UI/Welcome/DOB/Year/Plus", "show",
			}).ToArray());
			Assert.Contains("Value: 45\nValue: 31\n", output);
			Assert.Contains("> tap UI/Welcome/DOB/Month/Plus\nValue: Feb\nValue: 28\n", output);
			Assert.Contains("> tap UI/Welcome/DOB/Date/Plus\nValue: 1\n", output);
			Assert.Contains("Value: Dec\n", output);
			// The top year is computed from today's date, so the check holds in any year.
			Assert.Contains("Value: 2100\nValue: " + (System.DateTime.Today.Year - 3) + "\n", output);
			Assert.Contains("[UI/Welcome/DOB/Year/Value] 1930", output);
		}
	}

	[Fact]
	public void AnAdultSignsUpAndIsGreeted()
	{
		using (Play play = new Play())
		{
			// The first Individual tap on the empty form gives the username message, and Ok closes
			// it before the fields are typed.
			string output = play.Run(ToSignUpForm.Concat(new[]
			{
				"tap UIController.OnIndividualLogin", "wait 1", "tap Popup/Window/Ok", "wait 1",
				"type UIController.NormalUsername alice01", "type UIController.NormalFirstName Alice",
				"type UIController.NormalLastname Walker", "type UIController.NormalEmail alice@example.com",
				"type UIController.NormalPassword secret1", "type UIController.NormalConfirmPassword secret1",
				"tap UIController.OnIndividualLogin", "wait 3", "show",
			}).ToArray());
			Assert.Contains("Message: Please enter username!", output);
			Assert.Contains("[Home/WelcomeHeading] Welcome \nAlice", output);
			// Single requires exactly one stored user, so the empty first attempt must not have
			// registered anyone.
			GameServer.User user = play.Server.Users.Single();
			Assert.Equal("alice01", user.Username);
			Assert.Equal("alice@example.com", user.Email);
			Assert.Equal(new System.DateTime(1990, 1, 1), user.DateOfBirth);
		}
	}

	[Fact]
	public void APlayerSignsInWithUsernameOrEmailAndAWrongPasswordIsRefused()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice01", "secret1", "Alice", "alice@example.com");
			// Order matters: a username without a password asks for the details, a wrong password
			// is refused, and a tap while that popup is closing opens it again before the right
			// password signs in.
			string output = play.Run(ToSignInForm.Concat(new[]
			{
				"type UIController.SignInEmail alice01", "tap UIController.OnSignInPressed", "wait 1",
				"tap Popup/Window/Ok", "wait 1",
				"type UIController.SignInPassword wrong99", "tap UIController.OnSignInPressed", "wait 2",
				"tap Popup/Window/Ok", "tap UIController.OnSignInPressed", "wait 2", "show",
				"tap Popup/Window/Ok", "wait 1",
				"type UIController.SignInPassword secret1", "tap UIController.OnSignInPressed", "wait 3", "show",
			}).ToArray());
			Assert.Contains("Message: Please fill the details!", output);
			Assert.Contains("Message: Invalid username or password", output);
			// A popup that opens while the last one is closing stays on screen.
			Assert.Contains("> show\n[Popup/Window/Message] Invalid username or password", output);
			Assert.Contains("[Home/WelcomeHeading] Welcome \nAlice", output);
			// The sign-in output must include the game status, whose first entry is false.
			Assert.Contains("\"userGameStatus\":[[false", output);

			// The second start lists the saved profile; "Other" opens the sign-in form.
			output = play.Run(ToSignInForm.Concat(new[]
			{
				"tap UI/Welcome/PreSelectedLogin/Grid/Profile[1]", "wait 2",
				"type UIController.SignInEmail alice@example.com", "type UIController.SignInPassword secret1",
				"tap UIController.OnSignInPressed", "wait 3", "show",
			}).ToArray());
			// Profile[0] is the saved tile for Alice, so Profile[1] is Other and leads to the
			// form; signing in by email greets her too.
			Assert.Contains("[Home/WelcomeHeading] Welcome \nAlice", output);
		}
	}
}
