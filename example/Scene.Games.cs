// The game's scene as code, the games part: GameController with the four games (each under its parent
// "SpotMe", "WhichWay", "TotalRecall", "Shappy"), their tutorials, results, top-score and report screens,
// the level select (LevelManager) and level end (LevelEndManager) screens.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scene
{
	/// <summary>The objects every game has under its parent.</summary>
	sealed class GameSet
	{
		/// <summary>
		/// Game fills these fields; each Build method then copies them into the GameController
		/// fields that carry that game's name.
		/// </summary>
		public GameObject parent, tutorial, game, design, inGameOverlay, gameOver, topScore, reports, mainMenu;
		public TweenAlpha overlay;  // the tutorial's overlay, faded out by the game when it takes over
		/// <summary>
		/// indicator is the Overlay's label and goes to the tutorial; timer is the HUD timer label
		/// and goes to the game.
		/// </summary>
		public UILabel indicator, timer;
		public UILabel[] results;   // time, correct, incorrect, average
		public TweenAlpha badgeHelp;
	}

	/// <summary>Returns the "Games", "LevelScreen" and "LevelEnd" roots.</summary>
	static GameObject[] BuildGames()
	{
		// games must be set here, before the four Build calls that write into it and before
		// BuildLevelScreen, which sets games.LevelScreen.
		GameObject root = Obj("Games", null);
		games = Add<GameController>(root);
		games.Dashes = new GameObject[0];
		games.welcomeTexture = Add<UITexture>(Obj("WelcomeTexture", root));
		games.WhichWayLabel = Label("Title", root);
		Add<TweenAlpha>(games.WhichWayLabel.gameObject);
		// One welcome background per game, each created with false, in the same order as the games
		// are built below.
		games.WelcomeBGSpotMe = Obj("WelcomeBGSpotMe", root, false);
		games.WelcomeBGWhichWay = Obj("WelcomeBGWhichWay", root, false);
		games.WelcomeBGTotalRecall = Obj("WelcomeBGTotalRecall", root, false);
		games.WelcomeBGShappy = Obj("WelcomeBGShappy", root, false);

		UIAtlas characters = Add<UIAtlas>(Obj("Characters", null));
		// Twenty-four sprite names; this one atlas is handed to both SpotMe's game and its
		// tutorial.
		characters.spriteNames = new List<string>
		{
			"Apple", "Ball", "Cat", "Dog", "Elephant", "Fish", "Grapes", "Horse", "Igloo", "Jug", "Kite", "Lion",
			"Monkey", "Nest", "Orange", "Parrot", "Queen", "Rabbit", "Sun", "Tiger", "Umbrella", "Van", "Watch", "Owl"
		};
		// The atlas has no parent and goes into assets, not under any of the returned roots.
		assets.Add(characters.gameObject);

		BuildSpotMe(root, characters);
		BuildWhichWay(root);
		BuildTotalRecall(root);
		BuildShappy(root);
		// Returns Games, then LevelScreen, then LevelEnd. LevelEnd takes root because its MainMenu
		// button is handled by GameController.
		return new[] { root, BuildLevelScreen(), BuildLevelEnd(root) };
	}

	/// <summary>
	/// Parent (inactive until its game opens) with the Overlay (and its Indicator) that the tutorial shows and
	/// the game fades out, Tutorial, Game (its InGameOverlay, and the HUD at Design/Right/TimeImage:
	/// Score/Label, Left/LevelNumber and the timer), GameOver, TopScore and Reports (with its badge help).
	/// </summary>
	static GameSet Game(string name, GameObject root)
	{
		var set = new GameSet();
		set.parent = Obj(name, root, false);
		// The Overlay is built first, with true. Its TweenAlpha is the one the tutorial shows and
		// the game fades out.
		GameObject overlay = Panel("Overlay", set.parent, true, 0f);
		set.overlay = overlay.GetComponent<TweenAlpha>();
		set.indicator = Label("Indicator", overlay);
		set.tutorial = Panel("Tutorial", set.parent, false, 0f);
		set.game = Panel("Game", set.parent, false, 0f);
		set.inGameOverlay = Panel("InGameOverlay", set.game, true, 0f);
		set.design = Panel("Design", set.game, true);
		// The Score and LevelNumber labels are not kept in the set; only Timer is.
		GameObject timeImage = Panel("TimeImage", Obj("Right", set.design), true);
		Label("Label", Obj("Score", timeImage));
		Label("LevelNumber", Obj("Left", timeImage));
		set.timer = Label("Timer", timeImage);
		set.mainMenu = Obj("MainMenuButton", set.design);
		Label("Caption", set.mainMenu, "Main menu");

		set.gameOver = Panel("GameOver", set.parent, false, 0f);
		// This order fixes results[0] to results[3] as Time, Correct, Incorrect and Average, and
		// every Build method maps them by index to its total-time, correct, incorrect and average
		// fields.
		set.results = new[] { Label("Time", set.gameOver), Label("Correct", set.gameOver), Label("Incorrect", set.gameOver), Label("Average", set.gameOver) };
		// All six buttons call GameController on root. Handler names are plain strings, so the
		// compiler does not catch a renamed method.
		OnTap(Obj("Continue", set.gameOver), root, "OnGameContinuePressed");
		OnTap(Obj("Menu", set.gameOver), root, "OnGameMenuPressed");
		OnTap(Obj("MainMenu", set.gameOver), root, "OnMainMenuPressed");
		OnTap(Obj("Reports", set.gameOver), root, "OnReportsPressed");
		OnTap(Obj("TopScores", set.gameOver), root, "OnTopScoresPressed");
		OnTap(Obj("Share", set.gameOver), root, "ShareOnFacebook");

		set.topScore = Panel("TopScore", set.parent, false, 0f);
		ScoreRows(set.topScore);
		OnTap(Obj("Back", set.topScore), root, "OnTopScoresBackPressed");

		set.reports = Panel("Reports", set.parent, false, 0f);
		GameObject skills = Obj("Scores", set.reports);
		GameObject badges = Obj("Time", set.reports);
		// Builds five pairs by index: a tappable skill label under Scores and a badge texture
		// under the object named Time.
		for (int i = 0; i < 5; i++)
		{
			OnTap(Label(i.ToString(), skills).gameObject, root, "OnSkillPressed");
			Add<UITexture>(Obj(i.ToString(), badges));
		}
		OnTap(Obj("Back", set.reports), root, "OnReportsBackPressed");
		OnTap(Obj("Help", set.reports), root, "OnBadgePressed");
		// This TweenAlpha becomes set.badgeHelp, which each Build method stores as that game's BD
		// field.
		set.badgeHelp = Panel("BadgeHelp", set.reports, true, 0f).GetComponent<TweenAlpha>();
		Label("Text", set.badgeHelp.gameObject, "What the badges mean");
		return set;
	}

	static void BuildSpotMe(GameObject root, UIAtlas characters)
	{
		GameSet set = Game("SpotMe", root);
		games.SpotMeParent = set.parent;
		games.SpotMeTutorialObject = set.tutorial;
		games.SpotMeGameObject = set.game;
		games.SpotMeGameOver = set.gameOver;
		games.SpotMeTopScore = set.topScore;
		games.SpotMeReports = set.reports;
		games.SpotMeBD = set.badgeHelp;
		games.SpotMeMainMenuButton = set.mainMenu;
		games.SpotMeGameEndTotalTime = set.results[0];
		games.SpotMeGameEndCorrectAns = set.results[1];
		games.SpotMeGameEndInCorrectAns = set.results[2];
		games.SpotMeGameEndAvgAns = set.results[3];

		// Each game and tutorial component is disabled as soon as it is added.
		SpotMeGame game = Add<SpotMeGame>(set.game);
		game.enabled = false;
		game.currentLevel = SpotMeGame.Level.ONE;
		game.characters = characters;
		// One empty list per level, four in all.
		game.Level1Correct = new List<string>();
		game.Level2Correct = new List<string>();
		game.Level3Correct = new List<string>();
		game.Level4Correct = new List<string>();
		// SpotMeGame takes the Design object itself, whereas WhichWayGame takes Design's
		// TweenAlpha.
		game.designAlpha = set.design;
		game.TimerLabel = set.timer;
		game.OverlayAlpha = set.overlay;
		game.OverlayInGameAlpha = set.inGameOverlay.GetComponent<TweenAlpha>();
		game.wellDone = Label("WellDone", set.inGameOverlay);
		game.OverlayText = Label("OverlayText", set.inGameOverlay);
		game.HeadingLabel = Label("Name", set.game);
		Add<TweenScale>(game.HeadingLabel.gameObject);
		game.LabelFullScale = Vector3.one;
		game.FrameFullScale = Vector3.one;
		GameObject positions = Obj("FramePositions", set.game);
		// Positions are in the order Left, Centre, Right, and the Frame starts under Left, at
		// index 0.
		game.FramePositions = new List<GameObject> { Obj("Left", positions), Obj("Centre", positions), Obj("Right", positions) };
		game.Frame = Obj("Frame", game.FramePositions[0]);
		Add<TweenScale>(game.Frame);
		Add<UISprite>(Obj("Picture", game.Frame));
		GameObject buttons = Obj("Buttons", set.design);
		// The game's Right and Wrong buttons sit under Design and call set.game; the tutorial has
		// its own pair, which calls set.tutorial.
		OnTap(Obj("Right", buttons), set.game, "OnRightPressed");
		OnTap(Obj("Wrong", buttons), set.game, "OnWrongPressed");

		SpotMeTutorial tutorial = Add<SpotMeTutorial>(set.tutorial);
		tutorial.enabled = false;
		tutorial.characters = characters;
		tutorial.OverlayAlpha = set.overlay;
		tutorial.Indicator = set.indicator;
		tutorial.FrameImage = Panel("Frame", set.tutorial, true);
		Add<TweenScale>(tutorial.FrameImage);
		GameObject picture = Obj("Picture", tutorial.FrameImage);
		Add<UISprite>(picture);
		Add<TweenScale>(picture);
		tutorial.frameTarget = Vector3.one;
		tutorial.targetScale = Vector3.one;
		GameObject answers = Obj("Buttons", set.tutorial);
		OnTap(Obj("Right", answers), set.tutorial, "OnRightPressed");
		OnTap(Obj("Wrong", answers), set.tutorial, "OnWrongPressed");
	}

	/// <summary>
	/// The index order Up, Down, Left, Right is what maps sprites[i], texts[i] and triggers[i] to
	/// the Up, Down, Left and Right fields, so reordering it swaps them.
	/// </summary>
	static readonly string[] Directions = { "Up", "Down", "Left", "Right" };

	static void BuildWhichWay(GameObject root)
	{
		GameSet set = Game("WhichWay", root);
		games.WhichWayParent = set.parent;
		games.WhichWayTutorialObject = set.tutorial;
		games.WhichWayGameObject = set.game;
		games.WhichWayGameOver = set.gameOver;
		games.WhichWayTopScore = set.topScore;
		games.WhichWayReports = set.reports;
		games.WhichWayBD = set.badgeHelp;
		games.WhichWayMainMenuButton = set.mainMenu;
		// WhichWay's results go into the GameController fields that have no game prefix.
		games.GameEndTotalTime = set.results[0];
		games.GameEndCorrectAns = set.results[1];
		games.GameEndInCorrectAns = set.results[2];
		games.GameEndAvgAns = set.results[3];

		WhichWayGame game = Add<WhichWayGame>(set.game);
		game.enabled = false;
		game.designAlpha = set.design.GetComponent<TweenAlpha>();
		game.TimerLabel = set.timer;
		game.CenterText = Label("Word", set.game);
		Add<TweenAlpha>(game.CenterText.gameObject).duration = 0.5f;   // faded out before the next word (0.7 s)
		Add<TweenScale>(game.CenterText.gameObject);
		game.initScaleLabel = Vector3.one;
		game.OverlayAlpha = set.overlay;
		game.OverlayInGameAlpha = set.inGameOverlay.GetComponent<TweenAlpha>();
		// A second Indicator, inside InGameOverlay, separate from set.indicator on the Overlay,
		// which the tutorial gets.
		game.Indicator = Label("Indicator", set.inGameOverlay);
		// Screen 1 shows the level's arrow mapping, screen 2 follows it.
		GameObject screen1 = Panel("Screen1", set.inGameOverlay, true, 0f);
		game.OverlayIngameScreen1 = screen1.GetComponent<TweenAlpha>();
		// Screen2 is created with false where Screen1 gets true, and the arrow sprites and texts
		// are placed only on Screen1.
		game.OverlayIngameScreen2 = Panel("Screen2", set.inGameOverlay, false, 0f).GetComponent<TweenAlpha>();
		var sprites = new UISprite[4];
		var texts = new UILabel[4];
		for (int i = 0; i < Directions.Length; i++)
		{
			sprites[i] = Add<UISprite>(Obj(Directions[i], screen1));
			texts[i] = Label(Directions[i] + "Text", screen1);
		}
		game.OverlayUp = sprites[0];
		game.OverlayDown = sprites[1];
		game.OverlayLeft = sprites[2];
		game.OverlayRight = sprites[3];
		game.OverlayUpText = texts[0];
		game.OverlayDownText = texts[1];
		game.OverlayLeftText = texts[2];
		game.OverlayRightText = texts[3];
		GameObject arrows = Obj("Arrows", set.design);
		foreach (string direction in Directions)
		{
			// All four in-game arrows share one handler.
			Button(direction, arrows, set.game, "OnAnyButtonPressed");
		}

		// The tutorial's own arrows: it adds their handlers itself as it goes.
		WhichWayTutorial tutorial = Add<WhichWayTutorial>(set.tutorial);
		tutorial.enabled = false;
		tutorial.initScaleLabel = Vector3.one;
		tutorial.OverlayAlpha = set.overlay;
		tutorial.Indicator = set.indicator;
		tutorial.CenterLabel = Label("CenterLabel", set.tutorial);
		Add<TweenAlpha>(tutorial.CenterLabel.gameObject).duration = 0.5f;
		GameObject tutorialArrows = Obj("Arrows", set.tutorial);
		var triggers = new UIEventTrigger[4];
		for (int i = 0; i < Directions.Length; i++)
		{
			// Each tutorial arrow gets a widget, a collider and an event trigger, but no tap
			// handler is set here.
			GameObject arrow = Obj(Directions[i], tutorialArrows);
			Add<UIWidget>(arrow);
			Add<BoxCollider>(arrow);
			triggers[i] = Add<UIEventTrigger>(arrow);
		}
		tutorial.Up = triggers[0];
		tutorial.Down = triggers[1];
		tutorial.Left = triggers[2];
		tutorial.Right = triggers[3];
		tutorial.Hand = Panel("Hand", set.tutorial, true, 0f);
		Add<TweenPosition>(tutorial.Hand);
	}

	static void BuildTotalRecall(GameObject root)
	{
		GameSet set = Game("TotalRecall", root);
		games.TotalRecallParent = set.parent;
		games.TotalRecallTutorialObject = set.tutorial;   // named "Tutorial": Box tells the two apart by it
		games.TotalRecallGameObject = set.game;
		games.TotalRecallGameOver = set.gameOver;
		games.TotalRecallTopScore = set.topScore;
		games.TotalRecallReports = set.reports;
		games.TotalRecallBD = set.badgeHelp;
		games.TotalRecallMainMenuButton = set.mainMenu;
		games.TotalRecallGameEndTotalTime = set.results[0];
		games.TotalRecallGameEndCorrectAns = set.results[1];
		games.TotalRecallGameEndInCorrectAns = set.results[2];
		games.TotalRecallGameEndAvgAns = set.results[3];

		// Letter rows: Game/Letters/LevelN/BoxK, so that a box's parent.parent.parent is the game.
		TotalRecallGame game = Add<TotalRecallGame>(set.game);
		game.enabled = false;
		game.currentLevel = TotalRecallGame.Level.ONE;
		game.TimerLabel = set.timer;
		game.OverlayAlpha = set.overlay;
		game.OverlayInGameAlpha = set.inGameOverlay.GetComponent<TweenAlpha>();
		game.OverlayText = Label("OverlayText", set.inGameOverlay);
		GameObject letters = Obj("Letters", set.game);
		game.TextObjects = new GameObject[4];
		// Row i holds 3 + i boxes: Level1 has 3 and Level4 has 6, 18 in all.
		for (int i = 0; i < game.TextObjects.Length; i++)
		{
			game.TextObjects[i] = Panel("Level" + (i + 1), letters, false, 0f);
			for (int k = 1; k <= 3 + i; k++)
			{
				LetterBox("Box" + k, game.TextObjects[i]);
			}
		}
		// Each keyboard has its own KeyboardController; here Submit goes to the game, and below it
		// goes to the tutorial.
		game.Keyboard = Keyboard(set.game, "OnSubmitPressed");

		// The tutorial's row: Tutorial/Letters/TextObject/BoxK.
		TotalRecallTutorial tutorial = Add<TotalRecallTutorial>(set.tutorial);
		tutorial.enabled = false;
		tutorial.OverlayAlpha = set.overlay;
		tutorial.Indicator = set.indicator;
		// The tutorial's row is created with true, while the game's four rows get false.
		GameObject row = Panel("TextObject", Obj("Letters", set.tutorial), true, 0f);
		tutorial.TextObject = row.GetComponent<TweenAlpha>();
		// The tutorial row has a fixed three boxes.
		tutorial.InputBoxes = new[] { LetterBox("Box1", row), LetterBox("Box2", row), LetterBox("Box3", row) };
		tutorial.Keyboard = Keyboard(set.tutorial, "OnSubmitPressed");
	}

	/// <summary>
	/// A letter box: Box, and a CustomInput on a label with its caret as child 0 and the letter to remember
	/// beside it; a change of its text goes to Box.OnTextChange.
	/// </summary>
	static Box LetterBox(string name, GameObject row)
	{
		GameObject o = Obj(name, row);
		UILabel typed = Add<UILabel>(o);
		Add<BoxCollider>(o);
		CustomInput input = Add<CustomInput>(o);
		// Caret is created before Letter so that it is child 0; swapping these two lines changes
		// that order.
		Add<InputCaretHandler>(Label("Caret", o, "|").gameObject);
		UILabel letter = Label("Letter", o);
		Add<TweenScale>(letter.gameObject);
		Box box = Add<Box>(o);
		box.mInput = input;
		box.InputLabel = typed;
		box.ReferenceLabel = letter;
		// OnChange is assigned rather than added to, so it replaces any delegate the input held.
		// Box has to exist first for this delegate to be made.
		input.OnChange = new EventDelegate(box.OnTextChange);
		return box;
	}

	/// <summary>The on-screen keyboard: keys A..Z (KeyboardController) and Submit (to its owner).</summary>
	static TweenAlpha Keyboard(GameObject owner, string submit)
	{
		// The letter keys send OnInputSelected to the keyboard object itself. Each key is named
		// after its letter, which is also passed as Button's last argument; only Submit goes to
		// the owner.
		GameObject keyboard = Panel("Keyboard", owner, false, 0f);
		Add<KeyboardController>(keyboard);
		for (char c = 'A'; c <= 'Z'; c++)
		{
			Button(c.ToString(), keyboard, keyboard, "OnInputSelected", c.ToString());
		}
		Button("Submit", keyboard, owner, submit);
		// Returns the keyboard's TweenAlpha, which the game and the tutorial keep as Keyboard.
		return keyboard.GetComponent<TweenAlpha>();
	}

	/// <summary>Shappy's pictures per level, named as ShappyGame.returnAnswers looks them up.</summary>
	static readonly string[][] ShappyPictures =
	{
		new[] { "badminton", "bottle", "fish", "gun", "hut", "lamp", "pencil", "ship", "spinnigtop", "tv" },
		new[] { "ballon", "bird1", "car", "chair", "duck", "fan", "key", "bin", "cooker", "light", "trolly" },
		new[] { "bulb1", "gun2", "microscope1", "ride1", "robot", "satellite", "tortoise1", "rocket", "truck", "tv1" },
		new[] { "bulb", "gun1", "microscope", "plyer", "ride", "ship2", "sofa", "tortoise", "tractor", "windmill" }
	};

	static void BuildShappy(GameObject root)
	{
		GameSet set = Game("Shappy", root);
		games.ShappyParent = set.parent;
		games.ShappyTutorialObject = set.tutorial;
		games.ShappyGameObject = set.game;
		games.ShappyGameOver = set.gameOver;
		games.ShappyTopScore = set.topScore;
		games.ShappyReports = set.reports;
		games.ShappyBD = set.badgeHelp;
		games.ShappyMainMenuButton = set.mainMenu;
		games.ShappyGameEndTotalTime = set.results[0];
		games.ShappyGameEndCorrectAns = set.results[1];
		games.ShappyGameEndInCorrectAns = set.results[2];
		games.ShappyGameEndAvgAns = set.results[3];

		ShappyGame game = Add<ShappyGame>(set.game);
		game.enabled = false;
		game.currentLevel = ShappyGame.Level.ONE;
		game.TimerLabel = set.timer;
		game.OverlayAlpha = set.overlay;
		game.OverlayInGameAlpha = set.inGameOverlay.GetComponent<TweenAlpha>();
		game.OverlayText = Label("OverlayText", set.inGameOverlay);
		// Rows 0 to 3 become Images1 to Images4. Level 2 has 11 pictures and the others have 10,
		// and the names must match the art names character for character.
		game.Images1 = Pictures(ShappyPictures[0]);
		game.Images2 = Pictures(ShappyPictures[1]);
		game.Images3 = Pictures(ShappyPictures[2]);
		game.Images4 = Pictures(ShappyPictures[3]);
		// LevelN shows N pictures a round, one per slot.
		GameObject pictures = Obj("Pictures", set.game);
		var levels = new GameObject[4];
		for (int i = 0; i < levels.Length; i++)
		{
			levels[i] = Panel("Level" + (i + 1), pictures, false, 0f);
			// LevelN holds N slots: Level1 has one and Level4 has four.
			for (int k = 1; k <= i + 1; k++)
			{
				Add<UITexture>(Obj("Slot" + k, levels[i]));
			}
		}
		game.Level1 = levels[0];
		game.Level2 = levels[1];
		game.Level3 = levels[2];
		game.Level4 = levels[3];
		GameObject answer = Panel("Answerbox", set.game, false, 0f);
		game.Answerbox = answer.GetComponent<TweenAlpha>();
		// The four counters are built the same way, and each call returns that counter's Value
		// input.
		game.circle = Counter("Circle", answer, set.game);
		game.square = Counter("Square", answer, set.game);
		game.rectangle = Counter("Rectangle", answer, set.game);
		game.triangle = Counter("Triangle", answer, set.game);
		Button("Submit", answer, set.game, "OnSubmitPressed");

		ShappyTutorial tutorial = Add<ShappyTutorial>(set.tutorial);
		tutorial.enabled = false;
		tutorial.OverlayAlpha = set.overlay;
		tutorial.Indicator = set.indicator;
		// Nine tutorial pictures, separate from the four level sets.
		tutorial.Images = Pictures(new[] { "bird", "car", "hut", "robot", "table", "tree", "truck", "lamp", "pencil" });
		GameObject picture = Obj("Picture", set.tutorial);
		// The reference picture starts with its texture at alpha 0; its TweenAlpha is what the
		// tutorial fades.
		Add<UITexture>(picture).alpha = 0f;
		tutorial.ReferenceImage = Add<TweenAlpha>(picture);
		GameObject tutorialAnswer = Panel("Answerbox", set.tutorial, false, 0f);
		tutorial.Answerbox = tutorialAnswer.GetComponent<TweenAlpha>();
		tutorial.circle = Counter("Circle", tutorialAnswer, set.tutorial);
		tutorial.square = Counter("Square", tutorialAnswer, set.tutorial);
		tutorial.rectangle = Counter("Rectangle", tutorialAnswer, set.tutorial);
		tutorial.triangle = Counter("Triangle", tutorialAnswer, set.tutorial);
		// The tutorial's Submit calls OnContinuePressed, not OnSubmitPressed.
		Button("Submit", tutorialAnswer, set.tutorial, "OnContinuePressed");
	}

	static Texture2D[] Pictures(string[] names)
	{
		// Makes one Art call per name, in order; the result has the same length, and is empty for
		// an empty list of names.
		var pictures = new Texture2D[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			pictures[i] = Art(names[i]);
		}
		return pictures;
	}

	/// <summary>
	/// A shape counter: the shape button (tagged "Shape", counts up) holding the count's input (Value) and
	/// the Plus and Minus buttons beside it, all sent to OnCalculate.
	/// </summary>
	static UIInput Counter(string name, GameObject answerbox, GameObject handler)
	{
		// The shape, Plus and Minus all send OnCalculate to the same handler; only the shape is
		// tagged Shape.
		GameObject shape = OnTap(Obj(name, answerbox), handler, "OnCalculate");
		shape.tag = "Shape";
		UIInput value = Input("Value", shape);
		Button("Plus", shape, handler, "OnCalculate");
		Button("Minus", shape, handler, "OnCalculate");
		return value;
	}

	/// <summary>"LevelScreen": LevelManager with the four level tiles (Level1..Level4), faded out.</summary>
	static GameObject BuildLevelScreen()
	{
		// LevelScreen has no parent and starts with its UIPanel at alpha 0. It writes
		// games.LevelScreen, so games must already be set.
		GameObject screen = Obj("LevelScreen", null);
		LevelManager manager = Add<LevelManager>(screen);
		Add<UIPanel>(screen).alpha = 0f;
		Add<TweenAlpha>(screen);
		games.LevelScreen = screen;
		manager.Levels = new Level[4];
		for (int i = 0; i < manager.Levels.Length; i++)
		{
			GameObject tile = Obj("Level" + (i + 1), screen);
			Add<BoxCollider>(tile);
			Level level = Add<Level>(tile);
			// Tiles are numbered 1 to 4 for indices 0 to 3, and each gets a Lock sprite and a
			// label with its number.
			level.LevelNumber = i + 1;
			level.Lock = Obj("Lock", tile);
			Add<UISprite>(level.Lock).spriteName = "Lock";
			level.LevelNo = Label("Number", tile, (i + 1).ToString(), false).gameObject;
			manager.Levels[i] = level;
		}
		// Back is handled by the LevelManager on the screen itself.
		OnTap(Obj("Back", screen), screen, "OnBackPressed");
		return screen;
	}

	/// <summary>"LevelEnd": LevelEndManager, faded out, with its main panel and skill report.</summary>
	static GameObject BuildLevelEnd(GameObject gamesRoot)
	{
		GameObject end = Obj("LevelEnd", null);
		LevelEndManager manager = Add<LevelEndManager>(end);
		Add<UIPanel>(end).alpha = 0f;
		Add<TweenAlpha>(end);
		manager.GameID = 1;

		GameObject main = Panel("Main", end, true);
		manager.mainPanel = main.GetComponent<TweenAlpha>();
		manager.GameHeading = Label("Game", main);
		manager.LevelHeading = Label("Level", main);
		manager.Correct = Label("Correct", main);
		manager.Incorrect = Label("Incorrect", main);
		manager.Score = Label("Score", main);
		// Button returns the object, and a UILabel added to it becomes ReplayContinue.
		manager.ReplayContinue = Button("Continue", main, end, "OnContinuePressed").AddComponent<UILabel>();
		OnTap(Obj("Reports", main), end, "OnReportsPressed");
		// Handler names must match exactly, case included: LevelEndManager's share handler starts
		// with a lower-case s, GameController's with an upper-case S.
		OnTap(Obj("Share", main), end, "shareOnFacebook");
		// MainMenu goes to GameController on the Games root, which is why that root is passed in.
		OnTap(Obj("MainMenu", main), gamesRoot, "OnMainMenuPressedLevel");

		GameObject report = Panel("Report", end, true, 0f);
		manager.reportPanel = report.GetComponent<TweenAlpha>();
		// Loader and Skills are created with false.
		manager.Loader = Obj("Loader", report, false);
		manager.ReportSection = Obj("Skills", report, false);
		// The three arrays must exist before SkillRows runs, because it fills them and takes the
		// row count, five, from SkillName's length.
		manager.SkillName = new UILabel[5];
		manager.SkillBadge = new UITexture[5];
		manager.Dashes = new GameObject[5];
		SkillRows(manager.ReportSection, end, manager.SkillName, manager.SkillBadge, manager.Dashes);
		OnTap(Obj("Back", report), end, "OnReportsBackPressed");
		OnTap(Obj("BadgeHelp", report), end, "openbadgedescription");
		// BadgeDescription sits on LevelEnd itself, not under Report.
		manager.badgedescription = Panel("BadgeDescription", end, true, 0f);
		Label("Text", manager.badgedescription, "What the badges mean");
		return end;
	}
}
