/*
 * Drives a running game process by writing text actions to its standard input and reading the
 * screen lines it prints, choosing every answer from what was just shown. Live owns the process
 * and splits its output into batches with a sentinel action; the helpers seed server accounts,
 * sign in, read "[path] value" lines and play tutorials and levels as fixed sequences of taps and
 * waits. Each test creates a Play, seeds its in-memory server under the Sync lock before signing
 * in, then asserts on printed text, the saved PlayerPrefs.json and the server's stored records.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// The game flow (GameController, LevelManager, Level, LevelEndManager) with WhichWay and SpotMe and their
// tutorials, played through the start as a player would: each answer is chosen from what the screen shows.
public class GameFlowTests
{
	/// <summary>
	/// The order matters: a word's index here picks the column in Mapping, and PlayWhichWayTutorial
	/// falls back to the first entry that differs from the word.
	/// </summary>
	static readonly string[] Arrows = { "Up", "Down", "Left", "Right" };
	// The arrow to press for each word, per level (WhichWayGame.OnAnyButtonPressed).
	static readonly string[][] Mapping =
	{
		new[] { "Up", "Down", "Left", "Right" },
		new[] { "Down", "Up", "Left", "Right" },
		new[] { "Down", "Up", "Right", "Left" },
		new[] { "Up", "Right", "Down", "Left" },
	};

	/// <summary>
	/// The start (example/) kept running: each action's output is read before the next action is chosen.
	/// </summary>
	sealed class Live : IDisposable
	{
		readonly Process process;
		/// <summary>
		/// Every batch's output is appended here, so tests can search messages printed by earlier
		/// actions or take a slice from a saved length.
		/// </summary>
		public readonly StringBuilder All = new StringBuilder();

		public Live(Play play, string extraOptions)
		{
			process = play.Start(extraOptions);
			// Standard error is read asynchronously and dropped, so a full error pipe cannot block
			// the game while the tests only wait on standard output.
			process.ErrorDataReceived += (s, e) => { };
			process.BeginErrorReadLine();
		}

		/// <summary>Plays the lines; returns what they printed.</summary>
		public string Do(params string[] lines)
		{
			// An unknown action ends each batch: its answer marks where the output of the lines stops.
			process.StandardInput.Write(string.Join("\n", lines) + "\nsync\n");
			// Without the flush the batch may sit in the buffer, and the read loop below would
			// wait until its 60 s limit.
			process.StandardInput.Flush();
			StringBuilder output = new StringBuilder();
			// Reads line by line until the game reports the sentinel "sync" as an unknown action;
			// that line is left out of the returned text.
			while (true)
			{
				Task<string> read = process.StandardOutput.ReadLineAsync();
				// A line must arrive within 60 s, and a null line means standard output closed, so
				// a hung or ended game fails the test instead of blocking it.
				Assert.True(read.Wait(60000), "the game stopped answering");
				Assert.True(read.Result != null, "the game ended");
				if (read.Result == "Unknown action: sync")
				{
					break;
				}
				output.AppendLine(read.Result);
			}
			All.Append(output);
			return output.ToString();
		}

		public void Dispose()
		{
			// Closing standard input ends the action stream; the game gets 30 s to exit before it
			// is killed.
			process.StandardInput.Close();
			if (!process.WaitForExit(30000))
			{
				process.Kill();
			}
			process.Dispose();
		}
	}

	/// <summary>An account whose server record has level 1 of the given games (1 SpotMe .. 4 Shappy) cleared.</summary>
	static void AddPlayer(Play play, string username, params int[] clearedGames)
	{
		// The password "secret1" is the one SignIn types, so accounts made here can sign in.
		play.AddUser(username, "secret1", "Ann", username + "@example.com");
		// The server's request threads use the same lists, so edits go under its Sync lock.
		lock (play.Server.Sync)
		{
			foreach (int game in clearedGames)
			{
				// LevelsCleared is indexed [game-1][level-1], so index 0 marks level 1; First
				// throws if the username was never added.
				play.Server.Users.First(u => u.Username == username).LevelsCleared[game - 1][0] = true;
			}
		}
	}

	/// <summary>
	/// Goes through the welcome dialogue, types the username into the Email field and the password,
	/// then calls the sign-in handler; extraOptions reach the process start, e.g. the Facebook
	/// option.
	/// </summary>
	static Live SignIn(Play play, string username, string extraOptions = "")
	{
		Live live = new Live(play, extraOptions);
		live.Do("tap UI/Welcome/KnockKnock", "wait 3", "tap UI/Welcome/DoIKnowYou/Answers/Yes", "wait 2",
			"type UI/Welcome/SignIn/Email " + username, "type UI/Welcome/SignIn/Password secret1",
			"tap UIController.OnSignInPressed", "wait 5");
		return live;
	}

	static string Seen(string screen, string path)
	{
		// Matches a whole line, so the path must be exact; the value is one token with no spaces,
		// e.g. "[LevelScreen/Level3/Lock] sprite Lock" gives "Lock", while "[x] Level 2" does not
		// match at all and gives null.
		Match m = Regex.Match(screen, @"^\[" + Regex.Escape(path) + @"\] (?:sprite )?(\S+)$", RegexOptions.Multiline);
		return m.Success ? m.Groups[1].Value : null;
	}

	/// <summary>One SpotMe answer: "Right" when the name matches the picture, else "Wrong" (the other way round when not good).</summary>
	static bool AnswerSpotMe(Live live, string root, string picture, bool good)
	{
		string screen = live.Do("show");
		// The tutorial shows the name in Heading, the game in Name; its buttons sit directly under
		// the root, the game's under Design.
		string name = Seen(screen, root + "/" + (root.EndsWith("Tutorial") ? "Heading" : "Name"));
		string shown = Seen(screen, picture);
		if (name == null || shown == null)
		{
			// Nothing is tapped when the name or the picture is not on screen, e.g. between two
			// pictures.
			return false;
		}
		// With good true a match taps Right and a mismatch Wrong; with good false both are
		// reversed, e.g. a match taps Wrong.
		live.Do("tap " + root + "/" + (root.EndsWith("Tutorial") ? "" : "Design/") + "Buttons/" + ((name == shown) == good ? "Right" : "Wrong"));
		return true;
	}

	/// <summary>The SpotMe tutorial's guided question, then its sample round with the given right and wrong answers.</summary>
	static void PlaySpotMeTutorial(Live live, int right, int wrong)
	{
		// Opens the game from Home, waits out the intro, answers the guided question with Right,
		// then answers the sample round with the right answers first.
		live.Do("tap Home/Play", "wait 22", "tap Games/SpotMe/Tutorial/Buttons/Right", "wait 5");
		for (int i = 0; i < right + wrong; i++)
		{
			Assert.True(AnswerSpotMe(live, "Games/SpotMe/Tutorial", "Games/SpotMe/Tutorial/Frame/Picture", i < right));
			live.Do("wait 2.5");
		}
		live.Do("wait 5");
	}

	/// <summary>Continue on the level overlay, then a SpotMe answer to every picture for the 60 seconds.</summary>
	static string PlaySpotMeLevel(Live live, bool good)
	{
		live.Do("tap SpotMeGame.OnContinuePressed", "wait 2");
		// Polls every 1.6 s of game time: t runs 0, 1.6 ... 60.8, so 39 polls and 62.4 s in all, a
		// little longer than the 60 s level.
		for (float t = 0; t < 62; t += 1.6f)
		{
			string root = "Games/SpotMe/Game";
			// Takes the first picture path under FramePositions; the group is empty when no
			// picture is shown, which skips the answer.
			string frame = Regex.Match(live.Do("show"), @"\[(Games/SpotMe/Game/FramePositions/\w+/Frame/Picture)\]").Groups[1].Value;
			if (frame.Length > 0)
			{
				AnswerSpotMe(live, root, frame, good);
			}
			live.Do("wait 1.6");
		}
		// The extra 3 s lets the level end before the screen is read.
		return live.Do("wait 3", "show");
	}

	/// <summary>The WhichWay tutorial's four guided arrows, then its drill: the wrong answers first, then the right ones.</summary>
	static void PlayWhichWayTutorial(Live live, int right, int wrong)
	{
		// The guided part is played by tapping the four arrows in Arrows order, 1 s apart.
		foreach (string arrow in Arrows)
		{
			live.Do("tap Games/WhichWay/Tutorial/Arrows/" + arrow, "wait 1");
		}
		live.Do("wait 4");
		for (int i = 0; i < right + wrong; i++)
		{
			string word = Seen(live.Do("show"), "Games/WhichWay/Tutorial/CenterLabel");
			Assert.NotNull(word);
			// The first wrong taps use the first arrow unlike the word; e.g. right 3 and wrong 2
			// makes i 0 and 1 wrong and i 2 to 4 right, each taking the word itself as the arrow.
			live.Do("tap Games/WhichWay/Tutorial/Arrows/" + (i >= wrong ? word : Arrows.First(a => a != word)), "wait 1");
		}
		live.Do("wait 5");
	}

	/// <summary>The two level overlays and "Have you understood?", then an arrow for every word for the 60 seconds.</summary>
	static string PlayWhichWayLevel(Live live, int level, bool good)
	{
		// Continues past both overlays and answers Yes to the popup before the words appear.
		live.Do("tap WhichWayGame.OnContinue1Pressed", "wait 1", "tap WhichWayGame.OnContinuePressed", "wait 0.5",
			"tap Popup/Window/YesNo/Yes", "wait 1.5");
		// 62 one-second steps cover the 60 s level with a little to spare.
		for (int i = 0; i < 62; i++)
		{
			string word = Seen(live.Do("show"), "Games/WhichWay/Game/Word");
			if (word != null)
			{
				// E.g. level 2 with the word "Up": Arrows index 0, Mapping[1][0] is "Down". For a
				// wrong answer with right "Left" the others are Up, Down, Right, and i 4 picks
				// Down.
				string right = Mapping[level - 1][Array.IndexOf(Arrows, word)];
				// Wrong answers take turns over the other arrows, so that no arrow is tapped many times in a row.
				live.Do("tap Games/WhichWay/Game/Design/Arrows/" + (good ? right : Arrows.Where(a => a != right).ElementAt(i % 3)));
			}
			live.Do("wait 1");
		}
		return live.Do("wait 3", "show");
	}

	static int Number(string screen, string path)
	{
		// int.Parse throws when Seen found nothing, so a missing label fails the test at once.
		return int.Parse(Seen(screen, path));
	}

	static string Prefs(Play play)
	{
		// Tests match text such as "\"SpotMeTutorial\": 0", so they depend on the file's "key":
		// value spacing.
		return File.ReadAllText(Path.Combine(play.DataFolder, "PlayerPrefs.json"));
	}

	[Fact]
	public void PlayOpensGameSelectionAndEachGameButtonItsWelcomeTitle()
	{
		using (Play play = new Play())
		{
			// Ann has level 1 of all four games cleared before signing in.
			AddPlayer(play, "ann", 1, 2, 3, 4);
			using (Live live = SignIn(play, "ann"))
			{
				Assert.Contains("Analytics: screen Game Selection Screen", live.Do("tap Home/Play", "wait 3"));
				string[][] games = { new[] { "SpotMe", "Spot Me" }, new[] { "WhichWay", "Which Way" }, new[] { "TotalRecall", "Total Recall" }, new[] { "Shappy", "Shappy" } };
				foreach (string[] game in games)
				{
					// Each game button opens its welcome title and level screen; Back returns to
					// game selection for the next one.
					string shown = live.Do("tap UI/GameSelect/" + game[0], "wait 12", "show");
					Assert.Contains("Title: " + game[1], shown);
					Assert.Contains("[LevelScreen/Level1/Number] 1", shown);
					live.Do("tap LevelScreen/Back", "wait 3");
				}
			}
		}
	}

	[Fact]
	public void TutorialHandsOverAfterThreeRightAnswersAndLeavesAfterFiveWrong()
	{
		using (Play play = new Play())
		{
			// Ann has nothing cleared; bob has SpotMe level 1 cleared and plays only WhichWay
			// here.
			AddPlayer(play, "ann");
			AddPlayer(play, "bob", 1);
			using (Live live = SignIn(play, "ann"))
			{
				// SpotMe: five wrong answers go home (ExitTutorial) with the flag still 0.
				PlaySpotMeTutorial(live, 0, 5);
				Assert.Contains("Message: 5 correct answers required to complete the tutorial.", live.All.ToString());
				Assert.Contains("[Home/WelcomeHeading] Welcome", live.Do("wait 3", "show"));
				Assert.Contains("\"SpotMeTutorial\": 0", Prefs(play));
				// The next Play runs the tutorial again; three right answers start level 1 and set the flag.
				PlaySpotMeTutorial(live, 3, 0);
				string level = live.Do("show");
				Assert.Contains("Indicator: Great Job! Lets Begin!", live.All.ToString());
				Assert.Contains("[Games/SpotMe/Game/InGameOverlay/OverlayText] Level 1", level);
				Assert.Contains("\"SpotMeTutorial\": 1", Prefs(play));
				// The in-game menu button follows the SpotMe flag as it was when the game opened (0).
				Assert.DoesNotContain("MainMenuButton", level);
			}
			using (Live live = SignIn(play, "bob"))
			{
				// WhichWay: five wrong answers leave to game selection (ExitGame); the next visit runs it again.
				live.Do("tap Home/Play", "wait 3", "tap UI/GameSelect/WhichWay", "wait 12");
				// A second tap on the shown arrow within its 0.6 s step moves the tutorial on once.
				Assert.Single(Regex.Matches(live.Do("tap Games/WhichWay/Tutorial/Arrows/Up", "tap Games/WhichWay/Tutorial/Arrows/Up", "wait 1"), "Sound: Correct"));
				PlayWhichWayTutorial(live, 0, 5);
				Assert.Contains("Message: 5 correct answers required to complete the tutorial.", live.All.ToString());
				Assert.Contains("\"WhichWayTutorial\": 0", Prefs(play));
				// Coming back to WhichWay starts the tutorial from its first word, Up.
				Assert.Contains("[Games/WhichWay/Tutorial/CenterLabel] Up", live.Do("tap UI/GameSelect/WhichWay", "wait 12", "show"));
			}
		}
	}

	[Fact]
	public void LevelSelectShowsThePlayersLevelsAndStartsAnOpenOne()
	{
		using (Play play = new Play())
		{
			AddPlayer(play, "ann", 1);
			using (Live live = SignIn(play, "ann"))
			{
				string tiles = live.Do("tap Home/Play", "wait 3", "tap UI/GameSelect/SpotMe", "wait 12", "show");
				Assert.Contains("[LevelScreen/Level1/Number] 1", tiles);
				Assert.Contains("[LevelScreen/Level2/Number] 2", tiles);
				Assert.Contains("[LevelScreen/Level3/Lock] sprite Lock", tiles);
				Assert.Contains("[LevelScreen/Level4/Lock] sprite Lock", tiles);
				// Tapping a locked tile prints the message and opens a popup, which Ok closes
				// before level 2 is tapped.
				Assert.Contains("Message: Level Locked", live.Do("tap LevelScreen/Level3", "wait 1"));
				string level = live.Do("tap Popup/Window/Ok", "wait 1", "tap LevelScreen/Level2", "wait 5", "show");
				Assert.Contains("[Games/SpotMe/Game/InGameOverlay/OverlayText] Level 2", level);
				Assert.Contains("[Games/SpotMe/Game/Design/Right/TimeImage/Left/LevelNumber] Level 2", level);
			}
		}
	}

	[Fact]
	public void WhichWayJudgesTheArrowByTheLevelsMappingAndReplaysAFailedLevelOne()
	{
		using (Play play = new Play())
		{
			AddPlayer(play, "ann", 1);
			using (Live live = SignIn(play, "ann"))
			{
				live.Do("tap Home/Play", "wait 3", "tap UI/GameSelect/WhichWay", "wait 12");
				// Two wrong answers then three right ones pass the tutorial and start level 1.
				PlayWhichWayTutorial(live, 3, 2);
				Assert.Contains("[Games/WhichWay/Game/InGameOverlay/Indicator] Level 1", live.Do("show"));
				Assert.Contains("\"WhichWayTutorial\": 1", Prefs(play));
				// A failed level 1 offers Replay, and Replay plays level 1 again (not the results screen).
				PlayWhichWayLevel(live, 1, false);
				// Ok closes the result popup so the level end screen can be read.
				string end = live.Do("tap Popup/Window/Ok", "wait 3", "show");
				Assert.Contains("[LevelEnd/Main/Continue] Replay", end);
				Assert.Equal(0, Number(end, "LevelEnd/Main/Correct"));
				string replay = live.Do("tap LevelEnd/Main/Continue", "wait 3", "show");
				Assert.Contains("[Games/WhichWay/Game/InGameOverlay/Indicator] Level 1", replay);
				Assert.DoesNotContain("Games/WhichWay/GameOver/", replay);
				// Level 1 takes each word as it reads; level 2 swaps Up and Down.
				for (int level = 1; level <= 2; level++)
				{
					// The saved length lets the Label check look only at this level's output.
					int before = live.All.Length;
					end = PlayWhichWayLevel(live, level, true);
					Assert.Equal(0, Number(end, "LevelEnd/Main/Incorrect"));
					int correct = Number(end, "LevelEnd/Main/Correct");
					Assert.True(correct >= 10);
					// The output is joined from AppendLine, so carriage returns are dropped before
					// matching "Label: n" followed by a newline.
					Assert.Contains("Label: " + correct + "\n", live.All.ToString(before, live.All.Length - before).Replace("\r", ""));
					live.Do("tap LevelEnd/Main/Continue", "wait 3");
				}
			}
		}
	}

	[Fact]
	public void SpotMeCountsRightForAMatchAndWrongForAMismatch()
	{
		using (Play play = new Play())
		{
			AddPlayer(play, "ann", 1);
			using (Live live = SignIn(play, "ann"))
			{
				live.Do("tap Home/Play", "wait 3", "tap UI/GameSelect/SpotMe", "wait 12", "tap LevelScreen/Level1", "wait 5");
				PlaySpotMeLevel(live, false);
				// The replayed level 1 has its five pictures again.
				Assert.Equal(0, Number(live.Do("tap Popup/Window/Ok", "wait 3", "show"), "LevelEnd/Main/Correct"));
				live.Do("tap LevelEnd/Main/Continue", "wait 3");
				string end = PlaySpotMeLevel(live, true);
				// No line anywhere in the session may start with "Exception: ".
				Assert.DoesNotMatch("(?m)^Exception: ", live.All.ToString());
				Assert.Equal(0, Number(end, "LevelEnd/Main/Incorrect"));
				Assert.True(Number(end, "LevelEnd/Main/Correct") >= 10);
				Assert.Contains("Label: " + Number(end, "LevelEnd/Main/Correct") + "\n", live.All.ToString().Replace("\r", ""));
			}
		}
	}

	/// <summary>
	/// Passed as extra options when the process starts; the tests that use it expect sharing to
	/// print "Posted Successfully".
	/// </summary>
	const string Facebook = "--facebook \"Ann Tester,ann@example.com,female\"";

	[Fact]
	public void LevelEndShowsTheResultSendsTheScoresAndOffersReplayReportsShareAndMenu()
	{
		using (Play play = new Play())
		{
			AddPlayer(play, "ann", 1);
			AddPlayer(play, "zed");
			lock (play.Server.Sync)
			{
				// Another player's score makes the level's average 8.
				play.Server.Scores.Add(new GameServer.ScoreRecord { User = play.Server.Users.First(u => u.Username == "zed"), GameId = 1, LevelId = 2, Score = 8, AttemptId = "0", Created = DateTime.UtcNow });
			}
			using (Live live = SignIn(play, "ann", Facebook))
			{
				live.Do("tap Home/Play", "wait 3", "tap UI/GameSelect/SpotMe", "wait 12", "tap LevelScreen/Level2", "wait 5");
				PlaySpotMeLevel(live, false);
				Assert.Contains("Message: Well tried! But you need to score atleast 10 to clear this level", live.All.ToString());
				string end = live.Do("tap Popup/Window/Ok", "wait 3", "show");
				Assert.Contains("[LevelEnd/Main/Continue] Replay", end);
				Assert.Contains("[Games/SpotMe/Game/InGameOverlay/OverlayText] Level 2", live.Do("tap LevelEnd/Main/Continue", "wait 3", "show"));

				end = PlaySpotMeLevel(live, true);
				int correct = Number(end, "LevelEnd/Main/Correct");
				Assert.Contains("[LevelEnd/Main/Game] Spot Me", end);
				Assert.Contains("[LevelEnd/Main/Level] Level 2", end);
				Assert.Contains("[LevelEnd/Main/Continue] Continue", end);
				// The expected score doubles the distance from zed's average of 8: e.g. 12 correct
				// gives 8 + 2 * 4 = 16.
				Assert.Equal(8 + 2 * (correct - 8), Number(end, "LevelEnd/Main/Score"));
				lock (play.Server.Sync)
				{
					// The score and step records must carry the id of ann's latest attempt.
					string attempt = play.Server.Attempts.Last(a => a.User != null && a.User.Username == "ann").Id;
					GameServer.ScoreRecord score = play.Server.Scores.Single(r => r.User.Username == "ann");
					Assert.Equal(new[] { 1, 2, 8 + 2 * (correct - 8) }, new[] { score.GameId, score.LevelId, score.Score });
					Assert.Equal(attempt, score.AttemptId);
					GameServer.StepScoreRecord steps = play.Server.StepScores.Single(r => r.User.Username == "ann");
					Assert.Equal(attempt, steps.AttemptId);
					// Steps hold one "T," entry per right answer, as in "T,750$#$F,1200".
					Assert.Equal(correct, Regex.Matches(steps.Steps, "T,").Count);
				}

				// Report, skill description and badge help are opened in turn, and Back returns to
				// the main end screen with its score.
				string report = live.Do("tap LevelEnd/Main/Reports", "wait 3", "show");
				string skill = Regex.Match(report, @"\[LevelEnd/Report/Skills/Skill0/Name\] (.+)").Groups[1].Value;
				Assert.NotEqual(string.Empty, skill);
				Assert.Contains("[LevelEnd/Description/Heading] " + skill, live.Do("tap LevelEnd/Report/Skills/Skill0/Name", "wait 2", "show"));
				Assert.Contains("[LevelEnd/BadgeDescription/Text] What the badges mean", live.Do("tap LevelEnd/Report/BadgeHelp", "wait 2", "show"));
				Assert.Contains("[LevelEnd/Main/Score]", live.Do("tap LevelEnd/Report/Back", "wait 3", "show"));
				Assert.Contains("Message: Posted Successfully", live.Do("tap LevelEnd/Main/Share", "wait 4"));
				// Ok closes the share popup before Main menu is tapped.
				Assert.Contains("Analytics: screen Game Selection Screen", live.Do("tap Popup/Window/Ok", "tap LevelEnd/Main/MainMenu", "wait 4"));
				// The cleared level 2 opened level 3.
				Assert.Contains("[LevelScreen/Level3/Number] 3", live.Do("tap UI/GameSelect/SpotMe", "wait 12", "show"));
			}
		}
	}

	[Fact]
	public void GameOverAfterLevelFourShowsTimeRightWrongAndAverage()
	{
		using (Play play = new Play())
		{
			// Ann has SpotMe and WhichWay level 1 cleared.
			AddPlayer(play, "ann", 1, 2);
			using (Live live = SignIn(play, "ann"))
			{
				live.Do("tap Home/Play", "wait 3", "tap UI/GameSelect/WhichWay", "wait 12", "tap LevelScreen/Level1", "wait 5");
				// The sum over the four levels must equal the results screen's Correct count.
				int correct = 0;
				for (int level = 1; level <= 4; level++)
				{
					correct += Number(PlayWhichWayLevel(live, level, true), "LevelEnd/Main/Correct");
					live.Do("tap LevelEnd/Main/Continue", "wait 3");
				}
				string results = live.Do("show");
				Assert.Matches(@"\[Games/WhichWay/GameOver/Time\] Time: \d+min \d+sec", results);
				Assert.Equal(correct, Number(results, "Games/WhichWay/GameOver/Correct"));
				Assert.Equal(0, Number(results, "Games/WhichWay/GameOver/Incorrect"));
				Assert.Matches(@"\[Games/WhichWay/GameOver/Average\] Avg Correct Response: 0\.\d+", results);
				Assert.Contains("Analytics: screen Game Selection Screen", live.Do("tap Games/WhichWay/GameOver/MainMenu", "wait 3"));
			}
		}
	}

	[Fact]
	public void ResultsOfferTopScoresReportsShareAndTheNextGame()
	{
		using (Play play = new Play())
		{
			AddPlayer(play, "ann", 1);
			using (Live live = SignIn(play, "ann", Facebook))
			{
				live.Do("tap Home/Play", "wait 3", "tap UI/GameSelect/SpotMe", "wait 12", "tap LevelScreen/Level1", "wait 5");
				for (int level = 1; level <= 4; level++)
				{
					PlaySpotMeLevel(live, true);
					live.Do("tap LevelEnd/Main/Continue", "wait 3");
				}
				int best;
				lock (play.Server.Sync)
				{
					// Ann's best SpotMe score on the server must head the top list as "1.  best",
					// with two spaces.
					best = play.Server.Scores.Where(r => r.User.Username == "ann" && r.GameId == 1).Max(r => r.Score);
				}
				string top = live.Do("tap Games/SpotMe/GameOver/TopScores", "wait 2", "show");
				Assert.Contains("[Games/SpotMe/TopScore/Scores/0] 1.  " + best, top);
				Assert.Contains("[Games/SpotMe/TopScore/Time/0] Today", top);
				// Exactly four rows, 0 to 3, are shown for the four levels played.
				Assert.Contains("[Games/SpotMe/TopScore/Scores/3] 4.  ", top);
				Assert.DoesNotContain("[Games/SpotMe/TopScore/Scores/4]", top);

				string report = live.Do("tap Games/SpotMe/TopScore/Back", "wait 2", "tap Games/SpotMe/GameOver/Reports", "wait 2", "show");
				string skill = Regex.Match(report, @"\[Games/SpotMe/Reports/Scores/0\] (.+)").Groups[1].Value;
				Assert.NotEqual(string.Empty, skill);
				Assert.Contains("[Games/SpotMe/Reports/Description/Heading] " + skill, live.Do("tap Games/SpotMe/Reports/Scores/0", "wait 2", "show"));
				Assert.Contains("[Games/SpotMe/Reports/BadgeHelp/Text] What the badges mean", live.Do("tap Games/SpotMe/Reports/Help", "wait 2", "show"));
				string results = live.Do("tap Games/SpotMe/Reports/Back", "wait 2", "show");
				Assert.Contains("[Games/SpotMe/GameOver/Correct]", results);

				string shared = live.Do("tap Games/SpotMe/GameOver/Share", "wait 4");
				Assert.Contains("I scored " + Number(results, "Games/SpotMe/GameOver/Correct") + " in Spot Me", shared);
				Assert.Contains("Message: Posted Successfully", shared);
				// Continue with the server away keeps the results shown.
				play.Server.Stop();
				Assert.Contains("[Games/SpotMe/GameOver/Correct]", live.Do("tap Popup/Window/Ok", "tap Games/SpotMe/GameOver/Continue", "wait 3", "show"));
				// Start works again after Stop because Stop cleared running; a new listener is
				// made on the same port.
				play.Server.Start();
				// SpotMe is first in the run; Continue opens WhichWay.
				Assert.Contains("Title: Which Way", live.Do("tap Popup/Window/Ok", "wait 2", "tap Games/SpotMe/GameOver/Continue", "wait 15"));
			}
		}
	}

	[Fact]
	public void LeavingBackInactivityAndMashing()
	{
		using (Play play = new Play())
		{
			AddPlayer(play, "ann", 1, 2);
			using (Live live = SignIn(play, "ann"))
			{
				live.Do("tap Home/Play", "wait 3", "tap UI/GameSelect/WhichWay", "wait 12");
				// Back leaves the level screen, so no LevelScreen line is printed.
				Assert.DoesNotContain("[LevelScreen/", live.Do("tap LevelScreen/Back", "wait 3", "show"));
				Assert.Contains("[LevelScreen/Level1/Number] 1", live.Do("tap UI/GameSelect/WhichWay", "wait 12", "show"));
				// 40 s idle on the level overlay first; the popup's countdown starts when it opens.
				string playing = live.Do("tap LevelScreen/Level1", "wait 45", "tap WhichWayGame.OnContinue1Pressed", "wait 1",
					"tap WhichWayGame.OnContinuePressed", "wait 0.5", "tap Popup/Window/YesNo/Yes", "wait 1.5", "show");
				// The SpotMe flag is 1, so the in-game menu button shows.
				Assert.Contains("[Games/WhichWay/Game/Design/MainMenuButton/Caption] Main menu", playing);

				// 16 s with no tap in the level brings up the inactivity popup.
				string idle = live.Do("wait 16");
				Assert.Contains("Message: Inactivity Detected, Resume?", idle);
				Assert.DoesNotContain("Showing Overlay", idle);
				// After Yes the level timer goes on in the forties of seconds.
				Assert.Contains("Timer: 00:4", live.Do("tap Popup/Window/YesNo/Yes", "wait 2"));

				// Nine taps of the same arrow, one per second, bring up the mashing message and
				// then the level overlay again.
				for (int i = 0; i < 9; i++)
				{
					live.Do("tap Games/WhichWay/Game/Design/Arrows/Up", "wait 1");
				}
				Assert.Contains("Message: Consecutive single taps detected!", live.All.ToString());
				Assert.Contains("[Games/WhichWay/Game/InGameOverlay/Indicator] Level 1", live.Do("wait 3", "show"));

				string word = Seen(live.Do("tap WhichWayGame.OnContinue1Pressed", "wait 1", "tap WhichWayGame.OnContinuePressed", "wait 0.5",
					"tap Popup/Window/YesNo/Yes", "wait 1.5", "show"), "Games/WhichWay/Game/Word");
				// A right arrow for the shown word raises the label to 1.
				Assert.Contains("Label: 1", live.Do("tap Games/WhichWay/Game/Design/Arrows/" + word));
				Assert.Contains("Message: Inactivity Detected, Resume?", live.Do("wait 16"));
				// No on the inactivity popup leaves the game, so no WhichWay line is printed.
				Assert.DoesNotContain("[Games/WhichWay/", live.Do("tap Popup/Window/YesNo/No", "wait 3", "show"));
				// Game selection again; the level starts anew with no right answers counted.
				Assert.Matches("(?m)^Label: 0$", live.Do("tap UI/GameSelect/WhichWay", "wait 12", "tap LevelScreen/Level1", "wait 5"));
				// A popup left unanswered restarts the level 10 s after it opens.
				Assert.Contains("Message: Inactivity Detected, Resume?", live.Do("tap WhichWayGame.OnContinue1Pressed", "wait 1", "tap WhichWayGame.OnContinuePressed", "wait 0.5",
					"tap Popup/Window/YesNo/Yes", "wait 17.5"));
				// 17.5 s brings the popup; 10.5 s more passes its 10 s countdown and the overlay
				// is shown again.
				Assert.Contains("Showing Overlay", live.Do("wait 10.5"));
			}
		}
	}
}
