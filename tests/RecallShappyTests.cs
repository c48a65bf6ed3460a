/*
 * Plays TotalRecall and Shappy from sign-in through tutorial and levels, then checks the printed
 * lines and the scores and step records the server stored. Each script is a list of action lines:
 * SignIn registers the account and starts the list, the tutorial helpers extend it, and
 * RecallLevel or ShappyLevel append one level each, so they must be called in play order on the
 * same list. Type and Count turn an answer string into key or shape taps followed by Submit. In
 * the server's records, game id 3 is TotalRecall and game id 4 is Shappy.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

// TotalRecall and Shappy with their tutorials, played from the start. The runs are seeded (--seed 1), so the
// letters and pictures come in the order written here, as the player saw them in a run of the same lines.
public class RecallShappyTests
{
	/// <summary>
	/// These are UI path prefixes; each ends with a slash so that "Tutorial/" or "Game/" can be
	/// joined straight on.
	/// </summary>
	const string Recall = "Games/TotalRecall/", Shappy = "Games/Shappy/";
	/// <summary>
	/// The order matches the digit positions of a Count answer: circles, squares, rectangles,
	/// triangles.
	/// </summary>
	static readonly string[] Shapes = { "Circle", "Square", "Rectangle", "Triangle" };

	/// <summary>
	/// Registers the account on the server, so it must be called once per Play. It signs in with
	/// the email address rather than the username.
	/// </summary>
	static List<string> SignIn(Play play)
	{
		play.AddUser("player", "secret1", "Tom", "player@example.com");
		return new List<string> { "tap UIController.OnKnockPressed", "wait 3", "tap UIController.OnYesPressed", "wait 2",
			"type UIController.SignInEmail player@example.com", "type UIController.SignInPassword secret1", "tap UIController.OnSignInPressed", "wait 5" };
	}

	/// <summary>Types the letters on the keyboard under root and presses its Submit.</summary>
	static void Type(List<string> lines, string root, string letters)
	{
		// Each letter becomes one tap on the key named by that letter; an empty string gives a
		// bare Submit, which is a round answered with nothing.
		lines.AddRange(letters.Select(c => "tap " + root + "Keyboard/" + c));
		lines.Add("tap " + root + "Keyboard/Submit");
	}

	/// <summary>TotalRecall's tutorial: a wrong practice round, the right one, then three right rounds.</summary>
	static List<string> RecallTutorial(Play play)
	{
		List<string> lines = SignIn(play);
		lines.AddRange(new[] { "tap UIController.OnPlayTotalRecallPressed", "wait 18" });
		// AAA is the wrong practice answer, so the practice is repeated before the right answer is
		// typed.
		Type(lines, Recall + "Tutorial/", "AAA");
		lines.Add("wait 11");
		Type(lines, Recall + "Tutorial/", "URL");
		lines.Add("wait 7");
		foreach (string letters in new[] { "JYC", "QAG", "IZR" })
		{
			Type(lines, Recall + "Tutorial/", letters);
			lines.Add("wait 4.5");
		}
		lines.Add("wait 5");
		return lines;
	}

	/// <summary>A 60 s TotalRecall level: the right rounds given, then rounds with only an A typed.</summary>
	static void RecallLevel(List<string> lines, params string[] right)
	{
		lines.AddRange(new[] { "tap TotalRecallGame.OnContinuePressed", "wait 4.5" });
		// There are always 14 rounds, more than a 60 s level holds by the waits alone (4.5 + 14 ×
		// 4.3 = 64.7 s), so the last rounds can fall after the level has ended. Rounds past the
		// given list type only an A.
		for (int round = 0; round < 14; round++)
		{
			Type(lines, Recall + "Game/", round < right.Length ? right[round] : "A");
			lines.Add("wait 4.3");
		}
	}

	[Fact]
	public void TotalRecallTutorialRepeatsAWrongPracticeAndHandsOverAfterThreeRightRounds()
	{
		using (Play play = new Play())
		{
			string output = play.Run("--seed 1", RecallTutorial(play).ToArray());
			Assert.Contains("Letter: G\nLetter: C\nLetter: M\nIndicator: Now, memorize the text below", output);
			Assert.Contains("Box1: A\n", output);
			Assert.Contains("Indicator: Wrong!", output);
			Assert.Contains("Indicator: Lets try again!", output);
			Assert.Contains("Indicator: Great Job! \nLets try some letters!", output);
			Assert.Contains("Indicator: Great Job! Lets Begin!", output);
			Assert.Contains("OverlayText: Level 1", output);
		}
	}

	[Fact]
	public void TotalRecallTutorialLeavesAfterFiveWrongRounds()
	{
		using (Play play = new Play())
		{
			List<string> lines = SignIn(play);
			lines.AddRange(new[] { "tap UIController.OnPlayTotalRecallPressed", "wait 18" });
			// GCM matches the letters the seeded run shows, so play moves on to the rounds, and
			// every one of them is then left empty.
			Type(lines, Recall + "Tutorial/", "GCM");
			lines.Add("wait 7");
			for (int round = 0; round < 5; round++)
			{
				Type(lines, Recall + "Tutorial/", "");
				lines.Add("wait 4.5");
			}
			lines.Add("wait 4");
			string output = play.Run("--seed 1", lines.ToArray());
			// Five wrong rounds end the tutorial with this message, and level 1 never starts.
			Assert.Contains("Message: 5 correct answers required to complete the tutorial.\n\nTry again!", output);
			Assert.DoesNotContain("Great Job! Lets Begin!", output);
		}
	}

	[Fact]
	public void TotalRecallScoresRightBoxesThroughFourLevelsToTheResults()
	{
		using (Play play = new Play())
		{
			List<string> lines = RecallTutorial(play);
			// Level 1 gets four right rounds, level 2 three, and levels 3 and 4 two each; the
			// answers grow by one letter per level: 3, 4, 5 and 6.
			RecallLevel(lines, "RHP", "SRY", "CFL", "UEV");
			// A second press of Continue during the fade-out moves on one level only.
			lines.AddRange(new[] { "tap LevelEnd/Main/Continue", "tap LevelEnd/Main/Continue", "wait 5" });
			RecallLevel(lines, "CZMQ", "BEHC", "CIOZ");
			lines.AddRange(new[] { "tap LevelEnd/Main/Continue", "wait 5" });
			RecallLevel(lines, "WZHYP", "PRYMQ");
			lines.AddRange(new[] { "tap LevelEnd/Main/Continue", "wait 5" });
			RecallLevel(lines, "SZVGWO", "KLOHJX");
			lines.AddRange(new[] { "tap LevelEnd/Main/Continue", "wait 5" });
			string output = play.Run("--seed 1", lines.ToArray());
			Assert.Contains("Box3: P\n", output);
			Assert.Contains("Label: 3\n", output);
			Assert.Contains("Label: 12\n", output);
			Assert.Contains("Level: Level 1\nCorrect: 13\nIncorrect: 29\nScore: 39", output);
			Assert.Contains("OverlayText: Level 2", output);
			Assert.Contains("Level: Level 4\n", output);
			Assert.Contains("Correct: 46\nIncorrect: 206\n", output);
			Assert.Contains("Avg Correct Response: ", output);
			Assert.DoesNotContain("couldn't be called", output);
			lock (play.Server.Sync)
			{
				// Each of the four levels stored one score, in level order.
				Assert.Equal(new[] { 1, 2, 3, 4 }, play.Server.Scores.Where(s => s.GameId == 3).Select(s => s.LevelId));
				Assert.Equal(26, play.Server.Scores.First(s => s.GameId == 3).Score);
				Assert.Equal(4, play.Server.StepScores.Count(s => s.GameId == 3));
				// Each level's step record starts afresh, with no empty first step.
				Assert.All(play.Server.StepScores.Where(s => s.GameId == 3), s => Assert.Matches(@"^[TF],\d+(\$#\$[TF],\d+)*$", s.Steps));
			}
		}
	}

	[Fact]
	public void TotalRecallScoresARoundSubmittedInTheLastSecondOnce()
	{
		using (Play play = new Play())
		{
			List<string> lines = RecallTutorial(play);
			RecallLevel(lines, "RHP", "SRY", "CFL", "UEV");
			// The thirteenth round is submitted 3.5 s later, about a second before the end.
			lines.Insert(lines.Count - 6, "wait 3.5");
			string output = play.Run("--seed 1", lines.ToArray());
			// Incorrect drops from 29 to 26, so three boxes, one round, fewer are scored than
			// without the delay.
			Assert.Contains("Level: Level 1\nCorrect: 13\nIncorrect: 26\n", output);
			lock (play.Server.Sync)
			{
				// There is one step per box: 13 scored rounds of three boxes give 39 entries
				// joined by "$#$".
				Assert.Equal(13 * 3, play.Server.StepScores.Single(s => s.GameId == 3).Steps.Split("$#$").Length);
			}
		}
	}

	[Fact]
	public void AnUnansweredInactivityPromptRestartsTheLevelTenSecondsAfterItOpens()
	{
		foreach (string game in new[] { "TotalRecall", "Shappy" })
		{
			using (Play play = new Play())
			{
				// 40 s idle on the level overlay first; the countdown starts when the prompt opens.
				List<string> lines = game == "Shappy" ? ShappyTutorial(play) : RecallTutorial(play);
				// After the tutorial, the level overlay sits idle for 40 s. Continue then starts
				// level 1, and the two shows fall 18 s and 29 s after it: one while the prompt is
				// open, and one after the restart.
				lines.AddRange(new[] { "wait 40", "tap " + game + "Game.OnContinuePressed", "wait 18", "show", "wait 11", "show", "wait 50" });
				string output = play.Run("--seed 1", lines.ToArray());
				// Unlike Shows, splitting on "> show" keeps everything up to the next show, so
				// shown[1] holds the first show and what follows it, and shown[2] holds the rest
				// of the run.
				string[] shown = output.Split("> show");
				Assert.Contains("[Popup/Window/Message] Inactivity Detected", shown[1]);
				Assert.DoesNotContain("[Popup/Window/Message] Inactivity Detected", shown[2]);
				Assert.Contains("[Games/" + game + "/Game/InGameOverlay/OverlayText] Level 1", shown[2]);
				// The restarted level waits for Continue: its clock does not run out behind the overlay.
				Assert.DoesNotContain("Well tried!", output);
			}
		}
	}

	[Fact]
	public void ScoresOfALevelPlayedWhileTheServerIsAwayAreSentOnceItIsBack()
	{
		using (Play play = new Play())
		{
			List<string> lines = RecallTutorial(play);
			// Play.Run stops the server once the game echoes this line, so the whole level is
			// played without it.
			lines.Add("server stop");
			RecallLevel(lines, "RHP", "SRY", "CFL", "UEV");
			// The show prints the connection popup; Ok is tapped only after the server is back.
			lines.AddRange(new[] { "show", "server start", "tap Popup/Window/Ok", "wait 3" });
			string output = play.Run("--seed 1", lines.ToArray());
			// The text between the two echoed server lines is what the game printed while the
			// server was away.
			int away = output.IndexOf("> server stop"), back = output.IndexOf("> server start");
			Assert.Contains("Message: Please check your internet connection! Press ok when done", output.Substring(away, back - away));
			Assert.Contains("Caption: Syncing", output.Substring(back));
			lock (play.Server.Sync)
			{
				// The level played offline still reaches the server once, with the same 26 that an
				// online run of these answers stores.
				Assert.Equal(26, play.Server.Scores.Single(s => s.GameId == 3 && s.LevelId == 1).Score);
				Assert.StartsWith("T,", play.Server.StepScores.Single(s => s.GameId == 3 && s.LevelId == 1).Steps);
			}
		}
	}

	/// <summary>Taps each shape button of the answer box under root as many times as its digit, then Submit.</summary>
	static void Count(List<string> lines, string root, string counts)
	{
		for (int shape = 0; shape < Shapes.Length; shape++)
		{
			// A digit character minus '0' gives its tap count, so "2150" taps Circle twice, Square
			// once, Rectangle five times and Triangle not at all. Each shape can take at most 9
			// taps this way.
			lines.AddRange(Enumerable.Repeat("tap " + root + "Answerbox/" + Shapes[shape], counts[shape] - '0'));
		}
		lines.Add("tap " + root + "Answerbox/Submit");
	}

	/// <summary>Shappy's tutorial: bird right, car wrong, hut and robot right.</summary>
	static List<string> ShappyTutorial(Play play)
	{
		List<string> lines = SignIn(play);
		lines.AddRange(new[] { "tap UIController.OnPlayShappyPressed", "wait 18" });
		// Four answers in the seeded order (bird, car, hut, robot), where 1000 is the wrong count
		// for the car.
		foreach (string counts in new[] { "1111", "1000", "0011", "2150" })
		{
			Count(lines, Shappy + "Tutorial/", counts);
			lines.Add("wait 5");
		}
		return lines;
	}

	/// <summary>A 60 s Shappy level: the answers given, then one circle a round.</summary>
	static void ShappyLevel(List<string> lines, params string[] answers)
	{
		lines.AddRange(new[] { "tap ShappyGame.OnContinuePressed", "wait 4" });
		for (int round = 0; round < 14; round++)
		{
			// Rounds past the given answers send one circle.
			Count(lines, Shappy + "Game/", round < answers.Length ? answers[round] : "1000");
			lines.Add("wait 4");
		}
		// Unlike RecallLevel, each Shappy level ends by pressing the results screen's Continue and
		// waiting.
		lines.AddRange(new[] { "tap LevelEnd/Main/Continue", "wait 5" });
	}

	[Fact]
	public void ShappyTutorialCountsEachPictureAndHandsOverAfterThreeRightAnswers()
	{
		using (Play play = new Play())
		{
			string output = play.Run("--seed 1", ShappyTutorial(play).ToArray());
			Assert.Contains("Indicator: Count the number of shapes\nof all type in this image", output);
			Assert.Contains("Indicator: Enter the number of shapes", output);
			Assert.Contains("Indicator: Lets try some shapes!", output);
			Assert.Contains("Indicator: Incorrect! Lets try again!", output);
			Assert.Contains("Indicator: Great Job!", output);
			Assert.Contains("OverlayText: Level 1", output);
		}
	}

	[Fact]
	public void ShappyScoresEachRightCountThroughFourLevelsToTheResults()
	{
		using (Play play = new Play())
		{
			List<string> lines = ShappyTutorial(play);
			ShappyLevel(lines, "0101", "1020", "0021", "1101", "0021");
			string circle = "tap " + Shappy + "Game/Answerbox/Circle/";
			// IndexOf finds level 1's Continue, and the taps go in just after its wait. Minus at 0
			// must stay at 0 and never print -1; then Plus, Plus and Minus take the count to 1, 2
			// and back to 1.
			lines.InsertRange(lines.IndexOf("tap ShappyGame.OnContinuePressed") + 2, new[] { circle + "Minus", circle + "Plus", circle + "Plus", circle + "Minus" });
			ShappyLevel(lines, "2141", "2321", "3113", "2141");
			ShappyLevel(lines, "0384", "3272", "5343", "1374");
			ShappyLevel(lines, "8574", "1000", "4596", "4596");
			string output = play.Run("--seed 1", lines.ToArray());
			Assert.DoesNotContain("Value: -1", output);
			Assert.Contains("Value: 2\n> " + circle + "Minus\nValue: 1", output);
			// Each level ends while the next pictures show: the answer submitted before them is not scored again.
			Assert.Contains("Level: Level 1\nCorrect: 18\nIncorrect: 19\nScore: 36", output);
			Assert.Contains("OverlayText: Level 2", output);
			Assert.Contains("Level: Level 4\n", output);
			Assert.Contains("Correct: 69\nIncorrect: 133\nAverage: Avg Correct Response: ", output);
			lock (play.Server.Sync)
			{
				Assert.Equal(new[] { 1, 2, 3, 4 }, play.Server.Scores.Where(s => s.GameId == 4).Select(s => s.LevelId));
				Assert.Equal(36, play.Server.Scores.First(s => s.GameId == 4).Score);
			}
		}
	}

	[Fact]
	public void EachAnswerAddsAStepAndTheLevelScoreCountsTheRightOnes()
	{
		using (Play play = new Play())
		{
			List<string> lines = ShappyTutorial(play);
			ShappyLevel(lines, "0101", "1020", "0021", "1101", "0021");
			string output = play.Run("--seed 1", lines.ToArray());
			lock (play.Server.Sync)
			{
				string steps = play.Server.StepScores.Single(s => s.GameId == 4 && s.LevelId == 1).Steps;
				// The step string is also printed on a line of its own, and its first answer is
				// wrong.
				Assert.Contains("\n" + steps + "\n", output);
				Assert.StartsWith("F,", steps);
				// Every step is a T or an F with a number, and steps are joined by "$#$".
				Assert.All(steps.Split("$#$"), step => Assert.Matches(@"^[TF],\d+$", step));
				int right = steps.Split("$#$").Count(step => step.StartsWith("T,"));
				Assert.Contains("Level: Level 1\nCorrect: " + right + "\n", output);
				// Each right step is worth 2 points; for example, 18 right gives the 36 seen in
				// the four-level test.
				Assert.Equal(2 * right, play.Server.Scores.Single(s => s.GameId == 4).Score);
			}
		}
	}

	[Fact]
	public void RightWrongLevelUpTickAndMessageSoundsPlay()
	{
		using (Play play = new Play())
		{
			List<string> lines = ShappyTutorial(play);
			// Every round answers 0000, so level 1 scores too low to clear and ends with the
			// message checked last.
			ShappyLevel(lines, Enumerable.Repeat("0000", 14).ToArray());
			string output = play.Run("--seed 1", lines.ToArray());
			// Each sound line comes right after the overlay line that follows its indicator.
			Assert.Contains("Indicator: Lets try some shapes!\nShowing Overlay\nSound: Correct", output);
			Assert.Contains("Indicator: Incorrect! Lets try again!\nShowing Overlay\nSound: Wrong", output);
			Assert.Contains("Indicator: Great Job!\nShowing Overlay\nSound: LevelUp", output);
			Assert.Contains("Sound: ClockTick", output);
			Assert.Contains("Message: Well tried! But you need to score atleast 10 to clear this level\nSound: Message", output);
		}
	}
}
