/*
 * Signs an account in through the example's own screens, drives the home screen's profile, photo,
 * add-child, reports, top-score, help, panel-return and share actions, and checks what the game
 * printed, the files it left in the data folder and what the server now stores. SignedIn puts the
 * sign-in taps ahead of each script, Play.Run replays the script in a fresh game process, and
 * Shows cuts the printout into one chunk per "show" line. Server state is seeded or read under
 * play.Server.Sync, because the server answers the game's requests inside this process. The last
 * two tests call DimensionCalculation directly and start no game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

// The home screen's jobs for a signed-in player (profile, photo, add a child, reports, top scores, help, back,
// share), played from the start, and the rules of DimensionCalculation that the reports rest on.
public class HomeTests
{
	/// <summary>The player's lines: wake the genie, "Yes", sign in; then the given lines.</summary>
	static string[] SignedIn(string username, string password, params string[] lines)
	{
		// The eight fixed lines come first, so the caller's lines run only after the sign-in's
		// last wait; with no lines given, the run only signs in.
		return new[]
		{
			"tap UIController.OnKnockPressed", "wait 3", "tap UI/Welcome/DoIKnowYou/Answers/Yes", "wait 2",
			"type UIController.SignInEmail " + username, "type UIController.SignInPassword " + password,
			"tap UIController.OnSignInPressed", "wait 3",
		}.Concat(lines).ToArray();
	}

	/// <summary>The lines of each "show" in the output, in order.</summary>
	static string[] Shows(string output)
	{
		// Splitting on the echoed "> show" line and dropping the part before the first one leaves
		// one chunk per show. Each chunk is then cut at the next echoed command ("\n> "), so
		// element k holds only what the k-th show printed. A run with no show gives an empty
		// array.
		return output.Split("> show\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();
	}

	static User UserNamed(Play play, string username)
	{
		// The server's lists are shared with the threads that serve the game's requests, so they
		// are read under its lock. Single throws when no user has the username, or when more than
		// one does.
		lock (play.Server.Sync)
		{
			return play.Server.Users.Single(u => u.Username == username);
		}
	}

	static void AddScore(Play play, string username, int game, int level, int score, int daysAgo = 0)
	{
		// UserNamed takes and releases the same lock on its own before the record is added under a
		// second hold.
		User user = UserNamed(play, username);
		lock (play.Server.Sync)
		{
			// daysAgo moves Created back from now in whole days, which the top-scores test uses to
			// get a "3 days ago" label; the record goes straight into the server's list with no
			// request from the game.
			play.Server.Scores.Add(new ScoreRecord { User = user, GameId = game, LevelId = level, Score = score, AttemptId = "t", Created = DateTime.UtcNow.AddDays(-daysAgo) });
		}
	}

	[Fact]
	public void MyProfileShowsWhatTheServerHoldsAndHidesSchoolForAnAdult()
	{
		using (Play play = new Play())
		{
			// The birth date is given month first: 3-15-2014 is expected on the profile as
			// 15-03-2014, day first with two-digit parts.
			play.AddUser("kidbob1", "secret1", "Bob", "bob@example.com", "3-15-2014");
			User kid = UserNamed(play, "kidbob1");
			// City, school and class are set straight on the server's user record, so the profile
			// can only show them by loading them from the server.
			kid.City = "Lyon";
			kid.School = "Central School";
			kid.ClassName = "7";
			string[] shows = Shows(play.Run(SignedIn("kidbob1", "secret1", "tap ProfileUIManager.OnMyProfilePressed", "wait 2", "show")));
			// The profile name joins the first name with the "Tester" last name that Play.AddUser
			// registers for every account.
			Assert.Contains("[Profile/MyProfile/ProfileName] Bob Tester", shows[0]);
			Assert.Contains("[Profile/MyProfile/Info/DobVal] 15-03-2014", shows[0]);
			Assert.Contains("[Profile/MyProfile/Info/CityVal] Lyon", shows[0]);
			Assert.Contains("[Profile/MyProfile/Info/ClassVal] 7", shows[0]);
			Assert.Contains("[Profile/MyProfile/Info/SchoolVal] Central School", shows[0]);
		}
		using (Play play = new Play())
		{
			// Alice takes AddUser's default birth date, 1-1-1990, so she is an adult; her school
			// is set, yet neither school nor class may appear on her profile.
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			UserNamed(play, "alice1").School = "Central School";
			string[] shows = Shows(play.Run(SignedIn("alice1", "secret1", "tap ProfileUIManager.OnMyProfilePressed", "wait 2", "show")));
			Assert.Contains("[Profile/MyProfile/Info/DobVal] 01-01-1990", shows[0]);
			Assert.DoesNotContain("School", shows[0]);
			Assert.DoesNotContain("Class", shows[0]);
		}
	}

	[Fact]
	public void EditProfileStoresTheNewValuesAndRefusesOneLetterNames()
	{
		using (Play play = new Play())
		{
			play.AddUser("kidbob1", "secret1", "Bob", "bob@example.com", "1-1-2014");
			// The first edit fills every field and is confirmed with the popup's Ok. The second
			// edit tries one-letter names, which must be refused and leave the first edit's values
			// in place.
			string output = play.Run(SignedIn("kidbob1", "secret1",
				"tap ProfileUIManager.OnMyProfilePressed", "wait 2", "tap ProfileUIManager.OnEditPressed", "wait 1",
				"type Profile/MyProfile/EditInfo/FirstName Bobby", "type Profile/MyProfile/EditInfo/LastName Younger",
				"type Profile/MyProfile/EditInfo/City Lyon", "type Profile/MyProfile/EditInfo/School Central School",
				"tap Profile/MyProfile/EditInfo/Class", "tap Profile/MyProfile/EditInfo/ClassOptions/7",
				"tap Profile/MyProfile/EditInfo/Female", "tap ProfileUIManager.OnEditInfoPressed", "wait 2",
				"tap Popup/Window/Ok", "wait 1", "tap ProfileUIManager.OnEditPressed", "wait 1",
				"type Profile/MyProfile/EditInfo/FirstName B", "type Profile/MyProfile/EditInfo/LastName Y",
				"tap ProfileUIManager.OnEditInfoPressed", "wait 1"));
			Assert.Contains("ProfileName: Bobby Younger", output);
			Assert.Contains("ClassVal: 7", output);
			Assert.Contains("WelcomeHeading: Welcome \nBobby", output);
			Assert.Contains("Message: Profile updated successfully", output);
			Assert.Contains("Message: First name or Last name must be atleast 3 characters!", output);
			User kid = UserNamed(play, "kidbob1");
			// Gender is stored as the single letter F from the Female tap.
			Assert.Equal(new[] { "Bobby", "Younger", "Lyon", "Central School", "7", "F" },
				new[] { kid.FirstName, kid.LastName, kid.City, kid.School, kid.ClassName, kid.Gender });
			// The preferences file in the data folder pairs the new first name with the username.
			Assert.Contains("Bobby:kidbob1", File.ReadAllText(Path.Combine(play.DataFolder, "PlayerPrefs.json")));
		}
	}

	[Fact]
	public void PhotoSavesThePickedPictureUnderTheFirstName()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			// The picked picture is written into the same data folder the game uses, and the
			// result is expected under the first name with a .png ending.
			string photo = Path.Combine(play.DataFolder, "picked.png");
			string saved = Path.Combine(play.DataFolder, "Alice.png");
			// Upright and landscape pictures alike: the shown square is cut from the shorter side.
			foreach (int[] size in new[] { new[] { 4, 6 }, new[] { 9, 6 } })
			{
				// Each pass overwrites the same picked file and runs a new game on the same data
				// folder, so the Alice.png read afterwards comes from that pass: 4 by 6 first,
				// then 9 by 6.
				File.WriteAllBytes(photo, new Texture2D(size[0], size[1]).EncodeToPNG());
				play.Run("--photo \"" + photo + "\"", SignedIn("alice1", "secret1", "tap ProfileUIManager.OnMyProfilePressed", "wait 2",
					"tap ProfileUIManager.OnAddPhotoPressed", "wait 1", "tap ProfileUIManager.OnUseCameraPressed", "wait 1"));
				Texture2D picture = Texture2D.FromBytes(File.ReadAllBytes(saved));
				// For both shapes, the saved file keeps the picked picture's full width and
				// height.
				Assert.Equal(size, new[] { picture.width, picture.height });
			}
			// Saving the photo also writes a LoginUserImage entry into the preferences file.
			Assert.Contains("LoginUserImage", File.ReadAllText(Path.Combine(play.DataFolder, "PlayerPrefs.json")));
			// This run passes no --photo option, so choosing the gallery brings no picture and the
			// game reports that none was selected.
			string output = play.Run(SignedIn("alice1", "secret1", "tap ProfileUIManager.OnMyProfilePressed", "wait 2",
				"tap ProfileUIManager.OnAddPhotoPressed", "wait 1", "tap ProfileUIManager.OnUseGalleryPressed", "wait 1"));
			Assert.Contains("Message: Image not selected", output);
		}
	}

	[Fact]
	public void AddChildStoresTheChildWithTheParentsEmail()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			// The year 199 must be refused with the age message. After Ok, 2015 is typed, and the
			// rest of the form is filled and sent.
			string output = play.Run(SignedIn("alice1", "secret1",
				"tap Home/AddChildButton", "wait 1", "type Home/AddChild/DOB/Year/Value 199", "tap ProfileUIManager.OnSetDatePressed",
				"wait 1", "tap Popup/Window/Ok", "wait 1", "type Home/AddChild/DOB/Year/Value 2015",
				"tap ProfileUIManager.OnSetDatePressed", "wait 1", "tap ProfileUIManager.OnFemalePressed", "wait 1",
				"type Home/AddChild/Form/Username carol01", "type Home/AddChild/Form/FirstName Carol",
				"type Home/AddChild/Form/LastName Smith", "type Home/AddChild/Form/Password secret9",
				"type Home/AddChild/Form/ConfirmPassword secret9", "tap ProfileUIManager.OnAddChild", "wait 2"));
			Assert.Contains("Message: Age should be below 18!", output);
			Assert.Contains("Message: Child added successfully!", output);
			User child = UserNamed(play, "carol01");
			// The parent email comes from the signed-in account; the form has no field for it.
			Assert.Equal("alice@example.com", child.ParentEmail);
			// Only a year was typed, so the stored birth date falls on 1 January of that year.
			Assert.Equal(new DateTime(2015, 1, 1), child.DateOfBirth);
			Assert.Equal("F", child.Gender);
		}
	}

	[Fact]
	public void ReportsShowTheSkillsTheServerComputesFromTheScores()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			play.AddUser("zoe001", "secret1", "Zoe", "zoe@example.com");
			// These are Alice's SpotMe (game 1) scores per level: full marks on levels 1-2 and
			// half on 3-4. zoe001 gets 100 on every level, yet the asserted values follow Alice's
			// scores alone.
			int[] mine = { 100, 100, 50, 50 };
			for (int level = 1; level <= 4; level++)
			{
				AddScore(play, "alice1", 1, level, mine[level - 1]);
				AddScore(play, "zoe001", 1, level, 100);
			}
			// One run walks Overall, SpotMe, skill 4's description and badge help, the full-report
			// link and WhichWay, with a show after each step, so shows[0] to shows[3] follow that
			// order.
			string output = play.Run(SignedIn("alice1", "secret1",
				"tap ProfileUIManager.OnReportsPressed", "wait 1", "tap Profile/Reports/Options/Overall", "wait 2", "show",
				"tap ProfileUIManager.OnHomePressed", "wait 1", "tap Profile/Reports/Options/GameWise", "wait 1",
				"tap Profile/Reports/GameWise/SpotMe", "wait 2", "show", "tap Profile/Reports/Skills/Skill4/Name", "wait 1",
				"tap ProfileUIManager.OnBadgePressed", "wait 1", "show", "tap ProfileUIManager.OnBadgeClose", "wait 1",
				"tap ProfileUIManager.OnViewFullReport", "tap ProfileUIManager.OnHomePressed", "wait 1",
				"tap Profile/Reports/Options/GameWise", "wait 1", "tap Profile/Reports/GameWise/WhichWay", "wait 2", "show"));
			string[] shows = Shows(output);
			// Overall: each skill averaged over the four games (SpotMe's 75 gives 18.75).
			Assert.Contains("[Profile/Reports/Skills/Skill0/Name] Accurate Performance", shows[0]);
			// An overall 18.75 earns the Level1 badge picture, while SpotMe's 71.5 earns Level4
			// further down.
			Assert.Contains("[Profile/Reports/Skills/Skill0/Badge] picture Level1", shows[0]);
			// SpotMe: half marks on levels 3-4; Associating Ideas' weights 20,23,27,30 give 71.5.
			Assert.Contains("[Profile/Reports/Skills/Heading] SpotMe", shows[1]);
			Assert.Contains("[Profile/Reports/Skills/Skill4/Name] Associating Ideas", shows[1]);
			Assert.Contains("[Profile/Reports/Skills/Skill4/Badge] picture Level4", shows[1]);
			Assert.Contains("[Profile/Reports/Description/Text] Linking one idea with another to see how they fit together.", shows[2]);
			Assert.Contains("[Profile/Reports/BadgeHelp/Text]", shows[2]);
			// Viewing the full report opens a web page, which is printed as an OpenURL line.
			Assert.Contains("OpenURL: http://web.example/website/reports.html", output);
			// WhichWay has no scores: dashes and no badges.
			Assert.Contains("[Profile/Reports/Skills/Skill0/Dash] -", shows[3]);
			Assert.DoesNotContain("Badge", shows[3]);
			// A phone that writes decimals with a comma reads the server's fractions alike.
			Assert.Contains("[Profile/Reports/Skills/Skill4/Badge] picture Level4", Shows(play.Run("--decimal-comma", SignedIn("alice1", "secret1",
				"tap ProfileUIManager.OnReportsPressed", "wait 1", "tap Profile/Reports/Options/GameWise", "wait 1",
				"tap Profile/Reports/GameWise/SpotMe", "wait 2", "show")))[0]);
		}
	}

	[Fact]
	public void TopScoresShowTheBestFiveWithTheirDays()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			// Six level-1 SpotMe scores, where only the 70 is dated three days back. Sorted high
			// to low they give 70, 50, 40, 30, 20, and the 10 falls outside the five shown.
			int[] scores = { 10, 70, 20, 50, 40, 30 };
			for (int i = 0; i < scores.Length; i++)
			{
				AddScore(play, "alice1", 1, 1, scores[i], i == 1 ? 3 : 0);
			}
			string[] shows = Shows(play.Run(SignedIn("alice1", "secret1",
				"tap ProfileUIManager.OnTopScorePressed", "wait 1", "tap Profile/TopScores/Games/SpotMe", "wait 2", "show",
				"tap ProfileUIManager.OnHomePressed", "wait 1", "tap Profile/TopScores/Games/WhichWay", "wait 2", "show")));
			Assert.Contains("[Profile/TopScores/GameTopScore/Scores/0] 1.     70", shows[0]);
			Assert.Contains("[Profile/TopScores/GameTopScore/Time/0] 3 days ago", shows[0]);
			Assert.Contains("[Profile/TopScores/GameTopScore/Scores/4] 5.     20", shows[0]);
			Assert.Contains("[Profile/TopScores/GameTopScore/Time/4] Today", shows[0]);
			// No 10 appears anywhere in the first show, so the lowest score is dropped rather than
			// listed as a sixth row.
			Assert.DoesNotContain("10", shows[0]);
			Assert.Contains("[Profile/TopScores/GameTopScore/Heading] WhichWay", shows[1]);
			// WhichWay has no scores, so its panel shows the heading and no score rows.
			Assert.DoesNotContain("GameTopScore/Scores/", shows[1]);
		}
	}

	[Fact]
	public void HelpOpensEachAddressAndScorecardIsComingSoon()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			// The five help questions are tapped one after another. The asserts find four mail
			// subjects and one further web address among the opened addresses, then check the
			// scorecard button, which only shows a message.
			string output = play.Run(SignedIn("alice1", "secret1", "tap ProfileUIManager.OnEmailPressed", "wait 1",
				"tap Home/Help/q1", "tap Home/Help/q2", "tap Home/Help/q3", "tap Home/Help/q4", "tap Home/Help/q5",
				"tap ProfileUIManager.OnQuestionPanelClose", "wait 1", "tap ProfileUIManager.OnScorecardPressed", "wait 1"));
			foreach (string subject in new[] { "Feedback", "Question", "Issue", "Profile" })
			{
				Assert.Contains("OpenURL: mailto:info@mail.example?subject=" + subject + "&body=", output);
			}
			Assert.Contains("OpenURL: https://play.google.com/apps/testing/com.example.app", output);
			Assert.Contains("Message: Coming Soon!", output);
		}
	}

	[Fact]
	public void HomeReturnsWhereEachPanelsTableSays()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			// Each Home tap goes back one step: from a game's top scores to the games list, from
			// the games list to home, from the Overall report to the report options, and from
			// there to home. From My Profile, Home goes straight to the home screen.
			string[] shows = Shows(play.Run(SignedIn("alice1", "secret1",
				"tap ProfileUIManager.OnMyProfilePressed", "wait 2", "tap ProfileUIManager.OnHomePressed", "wait 1", "show",
				"tap ProfileUIManager.OnTopScorePressed", "wait 1", "tap Profile/TopScores/Games/Shappy", "wait 2",
				"tap ProfileUIManager.OnHomePressed", "wait 1", "show", "tap ProfileUIManager.OnHomePressed", "wait 1", "show",
				"tap ProfileUIManager.OnReportsPressed", "wait 1", "tap Profile/Reports/Options/Overall", "wait 2",
				"tap ProfileUIManager.OnHomePressed", "wait 1", "show", "tap ProfileUIManager.OnHomePressed", "wait 1", "show")));
			Assert.Contains("[Home/WelcomeHeading]", shows[0]);
			Assert.DoesNotContain("MyProfile", shows[0]);
			Assert.Contains("[Profile/TopScores/Games/Shappy/Picture] picture Shappy", shows[1]);
			Assert.DoesNotContain("GameTopScore", shows[1]);
			Assert.Contains("[Home/WelcomeHeading]", shows[2]);
			Assert.DoesNotContain("TopScores", shows[2]);
			Assert.Contains("[Profile/Reports/Options/Overall] Overall", shows[3]);
			Assert.DoesNotContain("Skills", shows[3]);
			Assert.Contains("[Home/WelcomeHeading]", shows[4]);
			Assert.DoesNotContain("Reports", shows[4]);
		}
	}

	[Fact]
	public void ShareTopScoresThroughFacebook()
	{
		using (Play play = new Play())
		{
			play.AddUser("alice1", "secret1", "Alice", "alice@example.com");
			// Game 4 is Shappy, the game whose top scores are shared here.
			AddScore(play, "alice1", 4, 1, 60);
			// --facebook hands the run a comma-separated name, email and gender.
			string output = play.Run("--facebook \"Alice Tester,alice@example.com,female\"", SignedIn("alice1", "secret1",
				"tap ProfileUIManager.OnTopScorePressed", "wait 1", "tap Profile/TopScores/Games/Shappy", "wait 2",
				"tap ProfileUIManager.ShareonFB", "wait 4"));
			// The posted text names the game and lists the single 60 as rank 1.
			Assert.Contains("Shappy : Top Scores \n1. 60", output);
			Assert.Contains("Message: Posted Successfully", output);
		}
	}

	[Fact]
	public void LevelPercentageGivesTheScoreShareToEachWeightedSkillOnly()
	{
		// 30 of 40 and 18 of 24 are both 75 percent, the value asserted for the two weighted
		// skills. AttentionSpan, with no SpotMe weight, is still a key and holds 0.
		Dictionary<string, decimal> spotMe = new DimensionCalculation().GetLevelPercentage(1, 2, 30, 40, 18, 24);
		Assert.Equal(75m, spotMe["EyeMovement"]);
		Assert.Equal(0m, spotMe["AttentionSpan"]);
		Assert.Equal(75m, spotMe["AccuratePerformance"]);
		// Any other game id takes game 4's weights, where only that game weighs Eidetic Imagery.
		Assert.Equal(50m, new DimensionCalculation().GetLevelPercentage(0, 1, 1, 2, 1, 1)["EideticImagery"]);
	}

	[Fact]
	public void GamePercentageWeighsEachLevelAndGivesZeroToUnweightedSkills()
	{
		// Per level the scores are 100, 100, 50 and 50 percent of the maximums, as in the reports
		// test. Even weights would give 75, which AccuratePerformance shows, while EyeMovement's
		// 66.25 means its weights lean towards levels 3-4.
		Dictionary<string, decimal> spotMe = new DimensionCalculation().GetGamePercentage(1, new[] { 10, 10, 5, 5 }, new[] { 10, 10, 10, 10 });
		Assert.Equal(66.25m, spotMe["EyeMovement"]);
		Assert.Equal(75m, spotMe["AccuratePerformance"]);
		Assert.Equal(0m, spotMe["AttentionSpan"]);
		// All 20 skills are keys, and the unweighted ones hold 0.
		Assert.Equal(20, spotMe.Count);
	}
}
