/*
 * Drives four mini-games through shared screens: welcome, an optional tutorial, level selection,
 * gameplay, results, and the top-score and report panels reached from results. Almost every screen
 * change is an NGUI TweenAlpha fade set up in place (from, to, reset, play). An onFinished
 * delegate, Invoke or coroutine then waits for that fade before the next object is activated. The
 * current game is not kept in one field: most handlers find it by testing which game's parent
 * object is active in the hierarchy, in the order SpotMe, WhichWay, TotalRecall, Shappy.
 * PlayerPrefs keys made of the game name plus "Tutorial" choose between tutorial and level
 * selection, StartGame sets that key to 1, and the post field holds the latest results' share text
 * until a navigation handler clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One scene object that other scripts reach through the static instance; it starts inactive, the
/// StartInitialSequence overloads switch it on and the exit coroutines switch it off again.
/// </summary>
public class GameController : MonoBehaviour
{

	/// <summary>
	/// Set in Awake, so it refers to whichever controller woke last.
	/// </summary>
	public static GameController instance;
	/// <summary>
	/// Serves as the welcome title for every game, not just WhichWay; StartInitialSequence(string)
	/// rewrites its text for each game.
	/// </summary>
	public UILabel WhichWayLabel;
	public UILabel BeginLabel;
	public UILabel AfterTutorialLabel;
	public Texture2D WelcomeTextureSpotMe;
	public Texture2D WelcomeTextureTotalRecall;
	public Texture2D WelcomeTextureWhichWay;
	public Texture2D WelcomeTextureShappy;
	public GameObject WelcomeBGSpotMe;
	public GameObject WelcomeBGTotalRecall;
	public GameObject WelcomeBGWhichWay;
	public GameObject WelcomeBGShappy;
	public GameObject LevelScreen;
	/// <summary>
	/// The welcome image is shared by all games; its texture is swapped per game, and welcomeBG
	/// holds the background chosen for the current game.
	/// </summary>
	public UITexture welcomeTexture;
	GameObject welcomeBG;

	string[] GameSequence = { "WhichWay", "SpotMe", "TotalRecall", "Shappy" };

	public GameObject WhichWayTutorialObject;
	public GameObject WhichWayGameObject;
	public GameObject WhichWayGameOver;
	public GameObject WhichWayParent;
	public GameObject WhichWayTopScore;
	public GameObject WhichWayReports;

	public GameObject SpotMeTutorialObject;
	public GameObject SpotMeGameObject;
	public GameObject SpotMeGameOver;
	public GameObject SpotMeParent;
	public GameObject SpotMeTopScore;
	public GameObject SpotMeReports;

	public GameObject TotalRecallTutorialObject;
	public GameObject TotalRecallGameObject;
	public GameObject TotalRecallGameOver;
	public GameObject TotalRecallParent;
	public GameObject TotalRecallTopScore;
	public GameObject TotalRecallReports;

	/// <summary>
	/// Fades played by OnBadgePressed, picked by the name of the pressed object's grandparent.
	/// </summary>
	public TweenAlpha SpotMeBD;
	public TweenAlpha WhichWayBD;
	public TweenAlpha TotalRecallBD;
	public TweenAlpha ShappyBD;

	public GameObject ShappyTutorialObject;
	public GameObject ShappyGameObject;
	public GameObject ShappyGameOver;
	public GameObject ShappyParent;
	public GameObject ShappyTopScore;
	public GameObject ShappyReports;

	public GameObject SpotMeMainMenuButton;
	public GameObject WhichWayMainMenuButton;
	public GameObject TotalRecallMainMenuButton;
	public GameObject ShappyMainMenuButton;

	// Post Screen End
	public UILabel GameEndTotalTime;
	public UILabel GameEndCorrectAns;
	public UILabel GameEndInCorrectAns;
	public UILabel GameEndAvgAns;
	public UILabel SpotMeGameEndTotalTime;
	public UILabel SpotMeGameEndCorrectAns;
	public UILabel SpotMeGameEndInCorrectAns;
	public UILabel SpotMeGameEndAvgAns;
	public UILabel TotalRecallGameEndTotalTime;
	public UILabel TotalRecallGameEndCorrectAns;
	public UILabel TotalRecallGameEndInCorrectAns;
	public UILabel TotalRecallGameEndAvgAns;
	public UILabel ShappyGameEndTotalTime;
	public UILabel ShappyGameEndCorrectAns;
	public UILabel ShappyGameEndInCorrectAns;
	public UILabel ShappyGameEndAvgAns;

	/// <summary>
	/// Share text built by the ShowGameOver methods and read by ShareOnFacebook; the navigation
	/// handlers reset it to empty so sharing does nothing once the results are left.
	/// </summary>
	string post = string.Empty;


	/// <summary>
	/// Index passed to UIController.SwitchGame by OnGameContinuePressed and raised by one after
	/// each switch; once it reaches 3, Continue goes to the game menu instead.
	/// </summary>
	public int currentGameSequence;
	/// <summary>
	/// Sent to the score services and mapped to a tracking name in OnReportsPressed: 1 SpotMe, 2
	/// WhichWay, 3 TotalRecall, 4 Shappy, the same numbers passed to LevelManager.UpdateLevels.
	/// </summary>
	public int currentGameID;

	public static List<List<int>> GameAverage = new List<List<int>>();

	bool isMainMenuButtonEnabled;

	public bool IsDummy = false;

    public GameObject[] Dashes;

	/// <summary>
	/// Registers the singleton, then hides the controller so nothing shows until a
	/// StartInitialSequence overload activates it.
	/// </summary>
	void Awake ()
	{
		instance = this;
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Runs on each activation; the SpotMe key alone decides whether three menu buttons show, and
	/// StartGame and StartSpotMeGame set it to 1. The Shappy button is not touched here.
	/// </summary>
	public void OnEnable () {
		if (PlayerPrefs.GetInt ("SpotMeTutorial") == 1) {
			SpotMeMainMenuButton.SetActive (true);
			WhichWayMainMenuButton.SetActive (true);
			TotalRecallMainMenuButton.SetActive (true);
		} else {
			SpotMeMainMenuButton.SetActive (false);
			WhichWayMainMenuButton.SetActive (false);
			TotalRecallMainMenuButton.SetActive (false);
		}
	}

	/// <summary>
	/// Always opens WhichWay: shows the welcome sequence, then fades in the WhichWay tutorial
	/// object and decides between tutorial and game by the SpotMe key, not the WhichWay one.
	/// </summary>
	public void StartInitialSequence () {
		gameObject.SetActive (true);
		WhichWayParent.SetActive (true);
		List<UILabel> List = new List<UILabel> ();
		List.Add (WhichWayLabel);
		UIController.instance.InitializeWelcomeSequence (List.ToArray (), new EventDelegate (delegate
		{
			TweenAlpha StartTween1 = WhichWayTutorialObject.GetComponent<TweenAlpha> ();
			StartTween1.from = 0;
			StartTween1.to = 1;
			StartTween1.ResetToBeginning ();
			StartTween1.Play ();
			// The delegate stays on the tween's finished list, so later plays of this tween run it
			// too unless the list is cleared, as DisableWhichWayTutorial does.
			StartTween1.AddOnFinished (new EventDelegate (() => {
				// Check if tut mode is pending or off
				if (PlayerPrefs.GetInt ("SpotMeTutorial") == 0) {
					WhichWayTutorialObject.GetComponent<WhichWayTutorial> ().enabled = true;
				} else {
					WhichWayGameObject.SetActive (true);
					StartWhichWayGame ();
				}
			}));
		}));

		
	}

	/// <summary>
	/// The pressed badge must sit two levels below an object named exactly after one of the four
	/// games; that name alone picks which fade is played from 0 to 1.
	/// </summary>
	public void OnBadgePressed (GameObject sender) {
		TweenAlpha tweenAlpha = null;
		if (sender.transform.parent.parent.name == "SpotMe") {
			tweenAlpha = SpotMeBD;
		} else if (sender.transform.parent.parent.name == "WhichWay") {
			tweenAlpha = WhichWayBD;
		} else if (sender.transform.parent.parent.name == "TotalRecall") {
			tweenAlpha = TotalRecallBD;
		} else if (sender.transform.parent.parent.name == "Shappy") {
			tweenAlpha = ShappyBD;
		}
		
		tweenAlpha.from = 0;
		tweenAlpha.to = 1;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
	}

	/// <summary>
	/// Copies the pressed label's text into a new description object made from ProfileUIManager's
	/// prefab under the sender's grandparent; each press adds another instance.
	/// </summary>
	public void OnSkillPressed (GameObject sender) {
		string text = sender.GetComponent<UILabel> ().text;
		GameObject DescriptionObj = NGUITools.AddChild (sender.transform.parent.parent.gameObject, ProfileUIManager.instance.DescriptionPrefab);
		DescriptionObj.GetComponent<ContentDescription> ().Set (text);
	}

	/// <summary>
	/// Sets up the welcome screen for the named game, then, when UIController's welcome sequence
	/// ends, opens the tutorial if the game's key is 0 or the level screen for any other value.
	/// GameName must be one of the four names, since every later lookup depends on it.
	/// </summary>
	public void StartInitialSequence (string GameName)
	{
		gameObject.SetActive (true);
		GameObject gamePlayObject = null, gamePlayObjectParent = null, gamePlayTutObject = null;

		WelcomeBGShappy.SetActive (false);
		WelcomeBGTotalRecall.SetActive (false);
		WelcomeBGWhichWay.SetActive (false);
		WelcomeBGShappy.SetActive (false);
		// Only the SpotMe branch sets white color and an outline on the shared title; the other
		// branches leave whatever the label last had.
		if (GameName == "SpotMe") {
			gamePlayObject = SpotMeGameObject;
			gamePlayObjectParent = SpotMeParent;
			gamePlayTutObject = SpotMeTutorialObject;
			WhichWayLabel.text = "Spot Me";
			welcomeTexture.mainTexture = WelcomeTextureSpotMe;
			WhichWayLabel.color = Color.white;
			welcomeBG = WelcomeBGSpotMe;
			WhichWayLabel.effectStyle = UILabel.Effect.Outline;
		} else if (GameName == "WhichWay") {
			gamePlayObject = WhichWayGameObject;
			gamePlayObjectParent = WhichWayParent;
			gamePlayTutObject = WhichWayTutorialObject;
			welcomeTexture.mainTexture = WelcomeTextureWhichWay;
			welcomeBG = WelcomeBGWhichWay;
			WhichWayLabel.text = "Which Way";
		} else if (GameName == "TotalRecall") {
			gamePlayObject = TotalRecallGameObject;
			gamePlayObjectParent = TotalRecallParent;
			gamePlayTutObject = TotalRecallTutorialObject;
			welcomeTexture.mainTexture = WelcomeTextureTotalRecall;
			welcomeBG = WelcomeBGTotalRecall;
			WhichWayLabel.text = "Total Recall";
		} else if (GameName == "Shappy") {
			gamePlayObject = ShappyGameObject;
			gamePlayObjectParent = ShappyParent;
			gamePlayTutObject = ShappyTutorialObject;
			welcomeBG = WelcomeBGShappy;
			welcomeTexture.mainTexture = WelcomeTextureShappy;
			WhichWayLabel.text = "Shappy";
		}

		// All four backgrounds are hidden before the chosen one is shown, so only the current
		// game's background stays visible.
		WelcomeBGSpotMe.SetActive (false);
		WelcomeBGTotalRecall.SetActive (false);
		WelcomeBGWhichWay.SetActive (false);
		WelcomeBGShappy.SetActive (false);
		welcomeBG.SetActive (true);

		gamePlayObjectParent.SetActive (true);
		List<UILabel> List = new List<UILabel> ();
		List.Add (WhichWayLabel);
        // PlayerPrefs.GetInt returns 0 for a missing key, so a game never started counts as having
        // its tutorial pending.
        Debug.LogError("tut result " + PlayerPrefs.GetInt(GameName + "Tutorial"));
        UIController.instance.InitializeWelcomeSequence(List.ToArray (), new EventDelegate (delegate
		{
			// Check if tut mode is pending or off
			if (PlayerPrefs.GetInt (GameName + "Tutorial") == 0) {
                Debug.LogError("starting tut");
                // Enable Respective Tutorial
                gamePlayTutObject.SetActive (true);
				TweenAlpha tut_tweenAlpha = gamePlayTutObject.GetComponent<TweenAlpha> ();
				tut_tweenAlpha.from = 0;
				tut_tweenAlpha.to = 1;
				tut_tweenAlpha.ResetToBeginning ();
				tut_tweenAlpha.Play ();
				// A finished delegate is added only while the tutorial tween has none, so repeat
				// visits do not stack callbacks; the first one added is kept.
				if (tut_tweenAlpha.onFinished.Count == 0) {
					tut_tweenAlpha.AddOnFinished (new EventDelegate (() => {
						// Checked again when the fade ends, because the delegate stays attached
						// and can run on later plays of this tween after StartGame has set the key
						// to 1.
						if (PlayerPrefs.GetInt (GameName + "Tutorial") == 0) {
							if (GameName == "SpotMe") {
								gamePlayTutObject.GetComponent<SpotMeTutorial> ().enabled = true;
								gamePlayTutObject.GetComponent<SpotMeTutorial> ().Startx ();
							} else if (GameName == "WhichWay") {
								gamePlayTutObject.GetComponent<WhichWayTutorial> ().enabled = true;
								gamePlayTutObject.GetComponent<WhichWayTutorial> ().Startx ();
							} else if (GameName == "TotalRecall") {
								gamePlayTutObject.GetComponent<TotalRecallTutorial> ().enabled = true;
								gamePlayTutObject.GetComponent<TotalRecallTutorial> ().Startx ();
							} else if (GameName == "Shappy") {
								gamePlayTutObject.GetComponent<ShappyTutorial> ().enabled = true;
								gamePlayTutObject.GetComponent<ShappyTutorial> ().Startx ();
							}
						}
					}));
				}

			} else {
				// Enable Level Selection
				gamePlayTutObject.SetActive (false);
				// Recording the game name here is what LoadLevel and UpdateGameObjects later use
				// to find the game's objects; ExitGame and ExitTutorial clear it again.
				LevelScreen.SetActive (true);
				LevelManager.instance.currentGameName = GameName;
				switch (GameName) {
				case "SpotMe":
					Debug.LogError(1);
					LevelManager.instance.UpdateLevels (1);
					break;
				case "WhichWay":
					Debug.LogError(2);
					LevelManager.instance.UpdateLevels (2);
					break;
				case "TotalRecall":
					Debug.LogError(3);
					LevelManager.instance.UpdateLevels (3);
					break;
				case "Shappy":
					Debug.LogError(4);
					LevelManager.instance.UpdateLevels (4);
					break;
				}
				// The level screen fades from transparent to opaque; LoadLevel runs the same tween
				// in reverse.
				TweenAlpha LevelSelectTween = LevelScreen.GetComponent<TweenAlpha> ();
				LevelSelectTween.from = 0;
				LevelSelectTween.to = 1;
				LevelSelectTween.ResetToBeginning ();
				LevelSelectTween.Play ();
			}
		}));

		
	}

	/// <summary>
	/// Needs LevelManager.currentGameName set by StartInitialSequence(string). Activates and starts
	/// the current game at the chosen level while the level screen fades out at the same time.
	/// </summary>
	public void LoadLevel (Level SelectedLevel)
	{
		GameObject gamePlayObjectParent = null, gamePlayObject = null;
		UpdateGameObjects (ref gamePlayObjectParent, ref gamePlayObject);
		gamePlayObject.SetActive (true);
		StartGame (LevelManager.instance.currentGameName, gamePlayObject, SelectedLevel.LevelNumber);
		TweenAlpha LevelSelectTween = LevelScreen.GetComponent<TweenAlpha> ();
		LevelSelectTween.from = 1;
		LevelSelectTween.to = 0;
		LevelSelectTween.ResetToBeginning ();
		LevelSelectTween.Play ();
	}

	/// <summary>
	/// Fills both references from LevelManager.currentGameName and leaves them as passed in when
	/// the name matches none of the four games.
	/// </summary>
	public void UpdateGameObjects (ref GameObject gamePlayObjectParent, ref GameObject gamePlayObject)
	{
		if (LevelManager.instance.currentGameName == "SpotMe") {
			gamePlayObject = SpotMeGameObject;
			gamePlayObjectParent = SpotMeParent;
		} else if (LevelManager.instance.currentGameName == "WhichWay") {
			gamePlayObject = WhichWayGameObject;
			gamePlayObjectParent = WhichWayParent;
		} else if (LevelManager.instance.currentGameName == "TotalRecall") {
			gamePlayObject = TotalRecallGameObject;
			gamePlayObjectParent = TotalRecallParent;
		} else if (LevelManager.instance.currentGameName == "Shappy") {
			gamePlayObject = ShappyGameObject;
			gamePlayObjectParent = ShappyParent;
		}
	}

	/// <summary>
	/// Clearing onFinished before the fade-out removes delegates added by the start sequences, so
	/// the fade-out cannot restart the tutorial. When the fade ends, the game object is activated
	/// and the game starts 0.7 seconds later.
	/// </summary>
	public void DisableWhichWayTutorial ()
	{
		TweenAlpha tweenAlpha = WhichWayTutorialObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.onFinished.Clear ();
		tweenAlpha.ResetToBeginning ();
		Debug.Log ("Disabling WhichWay Tutorial");
		tweenAlpha.Play ();

		tweenAlpha.AddOnFinished (new EventDelegate (() => {
            WhichWayGameObject.SetActive(true);
            this.Invoke ("StartWhichWayGame", 0.7f);
        }));

	}

	/// <summary>
	/// Waits twice the fade's duration through Invoke instead of an onFinished delegate; with a 0.5
	/// second fade the game starts 1 second after this call.
	/// </summary>
	public void DisableSpotMeTutorial ()
	{
		TweenAlpha tweenAlpha = SpotMeTutorialObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.onFinished.Clear ();
		tweenAlpha.ResetToBeginning ();
		Debug.Log ("Disabling SpotMe Tutorial");
		tweenAlpha.Play ();
		this.Invoke ("InitializeSpotMeGame", 2.0f * tweenAlpha.duration);

	}

	/// <summary>
	/// Same pattern as DisableSpotMeTutorial, ending in InitializeTotalRecallGame.
	/// </summary>
	public void DisableTotalRecallTutorial ()
	{
		TweenAlpha tweenAlpha = TotalRecallTutorialObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.onFinished.Clear ();
		tweenAlpha.ResetToBeginning ();
		Debug.Log ("Disabling SpotMe Tutorial");
		tweenAlpha.Play ();
		this.Invoke ("InitializeTotalRecallGame", 2.0f * tweenAlpha.duration);

	}

	/// <summary>
	/// Same pattern, ending in InitializeShappyGame.
	/// </summary>
	public void DisableShappyTutorial ()
	{
		TweenAlpha tweenAlpha = ShappyTutorialObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.onFinished.Clear ();
		tweenAlpha.ResetToBeginning ();
		Debug.Log ("Disabling shappy Tutorial");
		tweenAlpha.Play ();
		this.Invoke ("InitializeShappyGame", 2.0f * tweenAlpha.duration);

	}

	/// <summary>
	/// Reached through Invoke by its name string, so renaming it needs the same change in
	/// DisableTotalRecallTutorial. Swaps tutorial for gameplay and starts at level 1.
	/// </summary>
	void InitializeTotalRecallGame ()
	{
		TotalRecallTutorialObject.SetActive (false);
		TotalRecallGameObject.SetActive (true);
		StartGame ("TotalRecall", TotalRecallGameObject, 1);
	}

	/// <summary>
	/// Reached through Invoke by name from DisableSpotMeTutorial; always starts at level 1.
	/// </summary>
	void InitializeSpotMeGame ()
	{
		SpotMeTutorialObject.SetActive (false);
		SpotMeGameObject.SetActive (true);
		StartGame ("SpotMe", SpotMeGameObject, 1);
	}

	/// <summary>
	/// Reached through Invoke by name from DisableShappyTutorial; always starts at level 1.
	/// </summary>
	void InitializeShappyGame ()
	{
		ShappyTutorialObject.SetActive (false);
		ShappyGameObject.SetActive (true);
		StartGame ("Shappy", ShappyGameObject, 1);
	}

	/// <summary>
	/// Called directly by the start sequence and through Invoke by name from
	/// DisableWhichWayTutorial; always level 1.
	/// </summary>
	public void StartWhichWayGame ()
	{
        StartGame("WhichWay", WhichWayGameObject, 1);
    }

    /// <summary>
    /// Shared start path for all four games: fades the gameplay object in, marks the tutorial as
    /// done, and starts the game's script once the fade has run its duration.
    /// </summary>
    public void StartGame (string GameName, GameObject GamePlayObject, int LevelNumber) {
		TweenAlpha tweenAlpha = GamePlayObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 0;
		tweenAlpha.to = 1;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();

		// After this, the next StartInitialSequence(string) for this game goes to level selection
		// instead of the tutorial.
		PlayerPrefs.SetInt (GameName + "Tutorial", 1);

		StartCoroutine (InitiateGame (tweenAlpha.duration, GameName, GamePlayObject, LevelNumber));
	}

	/// <summary>
	/// Runs one frame-based wait equal to the fade, then enables and starts the game's component.
	/// SpotMe's Startx is a coroutine, so it is started on the SpotMeGame component itself and
	/// stops if that object is deactivated.
	/// </summary>
	IEnumerator InitiateGame (float mTime, string GameName, GameObject GamePlayObject, int LevelNumber) {
		yield return new WaitForSeconds (mTime);
		if (GameName == "WhichWay") {
			WhichWayGameObject.GetComponent<WhichWayGame> ().enabled = true;
			WhichWayGameObject.GetComponent<WhichWayGame> ().Startx (LevelNumber);
		} else if (GameName == "SpotMe") {
			SpotMeGameObject.GetComponent<SpotMeGame> ().enabled = true;
			SpotMeGameObject.GetComponent<SpotMeGame> ().StartCoroutine (SpotMeGameObject.GetComponent<SpotMeGame> ().Startx (LevelNumber));
		} else if (GameName == "TotalRecall") {
			TotalRecallGameObject.GetComponent<TotalRecallGame> ().enabled = true;
			TotalRecallGameObject.GetComponent<TotalRecallGame> ().Startx (LevelNumber);
		} else if (GameName == "Shappy") {
			ShappyGameObject.GetComponent<ShappyGame> ().enabled = true;
			ShappyGameObject.GetComponent<ShappyGame> ().Startx (LevelNumber);
		}
	}

	/// <summary>
	/// A separate SpotMe entry that sets the key and enables the SpotMeGame component after the
	/// fade without calling its Startx; its delegate stays on the tween like the others added with
	/// AddOnFinished.
	/// </summary>
	public void StartSpotMeGame ()
	{
		SpotMeGameObject.SetActive (true);
		TweenAlpha tweenAlpha = SpotMeGameObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 0;
		tweenAlpha.to = 1;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
		PlayerPrefs.SetInt ("SpotMeTutorial", 1);
		tweenAlpha.AddOnFinished (new EventDelegate (() => {
			Debug.Log ("Starting Game");
			SpotMeGameObject.GetComponent<SpotMeGame> ().enabled = true;
		}));
	}

	/// <summary>
	/// Fills the WhichWay results labels, stores the share text, fades gameplay out, and fades
	/// results in once that fade's duration has passed. The results object is activated first; its
	/// own fade starts in GameOverWhichWay.
	/// </summary>
	public void ShowGameOverWhichWay (float TotalTime, int correctAns, int incorrectAns, float avgCorrectResponseTime) {
		WhichWayGameOver.SetActive (true);
		GameEndTotalTime.text = "Time: " + StringifyTime (TotalTime);
		GameEndCorrectAns.text = correctAns.ToString ();
		GameEndInCorrectAns.text = incorrectAns.ToString ();
		// The average is printed with the float's default ToString, with no rounding.
		GameEndAvgAns.text = "Avg Correct Response: " + avgCorrectResponseTime.ToString ();

		post = "I scored " + correctAns + " in Which Way";

		TweenAlpha tweenAlpha = WhichWayGameObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
		this.Invoke ("GameOverWhichWay", tweenAlpha.duration);

	}

	/// <summary>
	/// Reached through Invoke by name from ShowGameOverWhichWay.
	/// </summary>
	void GameOverWhichWay () {
		TweenAlpha tweenAlpha = WhichWayGameOver.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 0;
		tweenAlpha.to = 1;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
	}

	/// <summary>
	/// Below one minute only whole seconds are shown, rounded up: 42.3 gives "43". Above that,
	/// the time is rounded up first: 125.3 gives 126, so "2min 6sec", and 119.7 gives "2min 0sec".
	/// </summary>
	string StringifyTime (float mTime) {
		// The test uses the raw value, so 59.5 takes this branch and shows "60" as a plain seconds
		// count.
		if (mTime < 60) {
			return Mathf.CeilToInt (mTime).ToString ();
		}

		int min = Mathf.CeilToInt (mTime) / 60;
		int sec = Mathf.CeilToInt (mTime) - min * 60;
		return min.ToString () + "min " + sec.ToString () + "sec";
	}

	/// <summary>
	/// Same sequence as ShowGameOverWhichWay, with SpotMe's labels, objects and share text.
	/// </summary>
	public void ShowGameOverSpotMe (float TotalTime, int correctAns, int incorrectAns, float avgCorrectResponseTime)
	{
		SpotMeGameOver.SetActive (true);

		SpotMeGameEndTotalTime.text = "Time: " + StringifyTime (TotalTime);
		SpotMeGameEndCorrectAns.text = correctAns.ToString ();
		SpotMeGameEndInCorrectAns.text = incorrectAns.ToString ();
		SpotMeGameEndAvgAns.text = "Avg Correct Response: " + avgCorrectResponseTime.ToString ();

		post = "I scored " + correctAns + " in Spot Me";

		TweenAlpha tweenAlpha = SpotMeGameObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
		this.Invoke ("GameOverSpotMe", tweenAlpha.duration);

	}

	/// <summary>
	/// Reached through Invoke by name from ShowGameOverSpotMe.
	/// </summary>
	void GameOverSpotMe () {
		TweenAlpha tweenAlpha = SpotMeGameOver.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 0;
		tweenAlpha.to = 1;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
	}

	/// <summary>
	/// Same sequence as ShowGameOverWhichWay, with TotalRecall's labels, objects and share text.
	/// </summary>
	public void ShowGameOverTotalRecall (float TotalTime, int correctAns, int incorrectAns, float avgCorrectResponseTime) {
		TotalRecallGameOver.SetActive (true);

		TotalRecallGameEndTotalTime.text = "Time: " + StringifyTime (TotalTime);
		TotalRecallGameEndCorrectAns.text = correctAns.ToString ();
		TotalRecallGameEndInCorrectAns.text = incorrectAns.ToString ();
		TotalRecallGameEndAvgAns.text = "Avg Correct Response: " + avgCorrectResponseTime.ToString ();

		post = "I scored " + correctAns + " in Total Recall";

		TweenAlpha tweenAlpha = TotalRecallGameObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
		this.Invoke ("GameOverTotalRecall", tweenAlpha.duration);

	}

	/// <summary>
	/// Reached through Invoke by name from ShowGameOverTotalRecall.
	/// </summary>
	void GameOverTotalRecall () {
		TweenAlpha tweenAlpha = TotalRecallGameOver.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 0;
		tweenAlpha.to = 1;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
	}

	/// <summary>
	/// Same sequence as ShowGameOverWhichWay, with Shappy's labels, objects and share text.
	/// </summary>
	public void ShowGameOverShappy (float TotalTime, int correctAns, int incorrectAns, float avgCorrectResponseTime) {
		ShappyGameOver.SetActive (true);

		ShappyGameEndTotalTime.text = "Time: " + StringifyTime (TotalTime);
		ShappyGameEndCorrectAns.text = correctAns.ToString ();
		ShappyGameEndInCorrectAns.text = incorrectAns.ToString ();
		ShappyGameEndAvgAns.text = "Avg Correct Response: " + avgCorrectResponseTime.ToString ();
		post = "I scored " + correctAns + " in Shappy";

		TweenAlpha tweenAlpha = ShappyGameObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
		this.Invoke ("GameOverShappy", tweenAlpha.duration);

	}

	/// <summary>
	/// Reached through Invoke by name from ShowGameOverShappy.
	/// </summary>
	void GameOverShappy () {
		TweenAlpha tweenAlpha = ShappyGameOver.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 0;
		tweenAlpha.to = 1;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
	}

	/// <summary>
	/// Only enables the SpotMe tutorial component; nothing is activated or faded here.
	/// </summary>
	public void EnableSpotMeTutorial ()
	{
		SpotMeTutorialObject.GetComponent<SpotMeTutorial> ().enabled = true;
	}

	/// <summary>
	/// Finds the shown results screen by its active parent and fades it out, then either moves to
	/// the next game in the sequence or falls through to the game menu.
	/// </summary>
	public void OnGameContinuePressed () {
		GameObject gameOverObject = null;
		if (SpotMeGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = SpotMeGameOver;
		} else if (WhichWayGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = WhichWayGameOver;
		} else if (TotalRecallGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = TotalRecallGameOver;
		} else if (ShappyGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = ShappyGameOver;
		}

		TweenAlpha tweenAlpha = gameOverObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();

		// Starting from 0, three presses call SwitchGame with 0, 1 and 2; the fourth reaches
		// OnGameMenuPressed.
		if (currentGameSequence < 3) {
			if (!ServiceCall.instance.checkConnection ()) {
				PopupManager.inst.ShowPopupWithoutOptions ("Please check your internet connection!");
				// Returning here skips the index increment and the clearing of the share text, so
				// the same press can be tried again after the connection returns. The fade-out just
				// started now ends where it began, so the results screen stays shown.
				tweenAlpha.to = 1;
				return;
			}
			UIController.instance.SwitchGame (currentGameSequence);
			currentGameSequence += 1;
		} else {
			// OnGameMenuPressed finds the same results screen and runs its fade-out again before
			// opening game selection.
			OnGameMenuPressed ();
		}

		post = string.Empty;
	}

	/// <summary>
	/// Fades out the shown results screen and opens game selection after one second.
	/// </summary>
	public void OnGameMenuPressed () {

		// While LevelEndManager's panel is more than 0.3 opaque, a press is ignored unless its
		// canPress is set; at 0.3 or less the press always goes through.
		if (LevelEndManager.instance.GetComponent<UIPanel> ().alpha > 0.3f) {
			if (!LevelEndManager.instance.canPress) {
				return;
			}
		}

		// The loader is switched on here; this method does not switch it off.
		LoadingIndicator.SetLoader (true);

		GameObject gameOverObject = null;
		if (SpotMeGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = SpotMeGameOver;
		} else if (WhichWayGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = WhichWayGameOver;
		} else if (TotalRecallGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = TotalRecallGameOver;
		} else if (ShappyGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = ShappyGameOver;
		}
		TweenAlpha tweenAlpha = gameOverObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();

		// Invoking OpenGameSelection on UIController after 1 second lets the results fade play
		// first.
		UIController.instance.Invoke ("OpenGameSelection", 1);
		post = string.Empty;
	}

	/// <summary>
	/// Same guard and fade as OnGameMenuPressed, but leaving Shappy's results opens the home menu,
	/// while the other games return to game selection.
	/// </summary>
	public void OnMainMenuPressed () {

		if (LevelEndManager.instance.GetComponent<UIPanel> ().alpha > 0.3f) {
			if (!LevelEndManager.instance.canPress) {
				return;
			}
		}

		LoadingIndicator.SetLoader (true);
		GameObject gameOverObject = null;
		if (SpotMeGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = SpotMeGameOver;
		} else if (WhichWayGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = WhichWayGameOver;
		} else if (TotalRecallGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = TotalRecallGameOver;
		} else if (ShappyGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = ShappyGameOver;
		}
		TweenAlpha tweenAlpha = gameOverObject.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();

		if (gameOverObject == ShappyGameOver) {
			UIController.instance.Invoke ("OpenHomeMenu", 1);
		} else {
			UIController.instance.Invoke ("OpenGameSelection", 1);
		}

		post = string.Empty;
	}

	/// <summary>
	/// Leaves from the level-end panel: finds the game whose parent is active, fades
	/// LevelEndManager out at once, then ends the game and opens game selection.
	/// </summary>
	public void OnMainMenuPressedLevel () {

		LoadingIndicator.SetLoader (true);

		GameObject gamePlayObject = null;
		// The test is on the parent, so the gameplay object itself may be inactive here.
		if (SpotMeGameObject.transform.parent.gameObject.activeInHierarchy) {
			gamePlayObject = SpotMeGameObject;
		} else if (WhichWayGameObject.transform.parent.gameObject.activeInHierarchy) {
			gamePlayObject = WhichWayGameObject;
		} else if (TotalRecallGameObject.transform.parent.gameObject.activeInHierarchy) {
			gamePlayObject = TotalRecallGameObject;
		} else if (ShappyGameObject.transform.parent.gameObject.activeInHierarchy) {
			gamePlayObject = ShappyGameObject;
		}
		TweenAlpha tweenAlpha = LevelEndManager.instance.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		// With no delay, the fade starts now and the coroutine's wait below matches its whole
		// length.
		tweenAlpha.delay = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();

		// The game object is re-activated first so that it can receive the EndGame message in
		// EndGameAfterFade after the fade.
		if (!gamePlayObject.activeInHierarchy) {
			gamePlayObject.SetActive (true);
		}

		StartCoroutine (EndGameAfterFade (gamePlayObject, tweenAlpha.duration));

	}

	/// <summary>
	/// SendMessage with DontRequireReceiver raises no error when nothing on the object has an
	/// EndGame method. The game selection opens 1 second after the message.
	/// </summary>
	IEnumerator EndGameAfterFade (GameObject gamePlayObject, float mtime) {
		yield return new WaitForSeconds (mtime);
		gamePlayObject.SendMessage ("EndGame", SendMessageOptions.DontRequireReceiver);
		UIController.instance.Invoke ("OpenGameSelection", 1);
		post = string.Empty;
	}

	/// <summary>
	/// Shares only while a results screen has set post; after any navigation handler clears it, the
	/// press does nothing.
	/// </summary>
	public void ShareOnFacebook () {
		if (post == string.Empty)
			return;
		SocialNetwork.instance.ShareOnFacebook (post);
	}

	/// <summary>
	/// Requests level percentages for currentGameID, passing "1" and "0". When the reply arrives,
	/// the callback swaps the results screen for the reports panel and fills one row per label,
	/// strongest dimension first.
	/// </summary>
	public void OnReportsPressed () {
		ServiceCall.GetLevelPercentage (currentGameID.ToString (), "1", "0", (text) => {
			GameObject gameOverObject = null;
			GameObject reportsObj = null;
			if (SpotMeGameOver.transform.parent.gameObject.activeInHierarchy) {
				gameOverObject = SpotMeGameOver;
				reportsObj = SpotMeReports;
			} else if (WhichWayGameOver.transform.parent.gameObject.activeInHierarchy) {
				gameOverObject = WhichWayGameOver;
				reportsObj = WhichWayReports;
			} else if (TotalRecallGameOver.transform.parent.gameObject.activeInHierarchy) {
				gameOverObject = TotalRecallGameOver;
				reportsObj = TotalRecallReports;
			} else if (ShappyGameOver.transform.parent.gameObject.activeInHierarchy) {
				gameOverObject = ShappyGameOver;
				reportsObj = ShappyReports;
			}

			TweenAlpha tweenAlpha = gameOverObject.GetComponent<TweenAlpha> ();
			tweenAlpha.from = 1;
			tweenAlpha.to = 0;
			tweenAlpha.ResetToBeginning ();
			tweenAlpha.Play ();

			reportsObj.SetActive (true);
			TweenAlpha reportsObjTween = reportsObj.GetComponent<TweenAlpha> ();
			reportsObjTween.from = 0;
			reportsObjTween.to = 1;
			reportsObjTween.ResetToBeginning ();
			reportsObjTween.Play ();

			// Each JSON key is turned into a display name by Dimension.GetDimension and its value
			// is scaled by 100, so "0.73" becomes 73. Two keys with the same display name make
			// Dictionary.Add throw, which ends the callback.
			JSONObject json = new JSONObject (text);

			Dictionary<string, float> dict = new Dictionary<string, float> ();
			for (int i = 0; i < json.Count; i++) {
				dict.Add (Dimension.GetDimension (json.keys [i]), float.Parse (json [i].ToString (), System.Globalization.CultureInfo.InvariantCulture) * 100);
			}
			// Sorted highest first, so the first report row gets the largest percentage.
			List<KeyValuePair<string, float>> list = dict.OrderByDescending (x => x.Value).ToList ();

			UILabel[] reportEntryScore = reportsObj.transform.FindChild ("Scores").GetComponentsInChildren<UILabel> ();
			UITexture[] reportEntryTime = reportsObj.transform.FindChild ("Time").GetComponentsInChildren<UITexture> ();
			// The loop runs once per score label, so the reply needs at least that many entries,
			// and the time panel needs as many textures.
			for (int i = 0; i < reportEntryScore.Length; i++) {
				reportEntryScore [i].text = list [i].Key;
				// Bands: above 80 gives Level5, above 60 Level4, above 40 Level3, above 20 Level2,
				// else Level1. So 73 gives Level4, exactly 80 gives Level4, and exactly 20 gives
				// Level1.
				if (list [i].Value > 80) {
					reportEntryTime [i].mainTexture = LevelEndManager.instance.Level5;
					continue;
				}
				if (list [i].Value <= 80 && list [i].Value > 60) {
					reportEntryTime [i].mainTexture = LevelEndManager.instance.Level4;
					continue;
				}
				if (list [i].Value <= 60 && list [i].Value > 40) {
					reportEntryTime [i].mainTexture = LevelEndManager.instance.Level3;
					continue;
				}
				if (list [i].Value <= 40 && list [i].Value > 20) {
					reportEntryTime [i].mainTexture = LevelEndManager.instance.Level2;
					continue;
				}
				reportEntryTime [i].mainTexture = LevelEndManager.instance.Level1;
			}
		});

		// Runs as soon as the request is sent, not when it returns. An ID outside 1 to 4 logs the
		// screen as " Report" with no game name.
		string GameName = string.Empty;
		switch (currentGameID) {
		case 1:
			GameName = "Spot Me";
			break;
		case 2:
			GameName = "Which Way";
			break;
		case 3:
			GameName = "Total Recall";
			break;
		case 4:
			GameName = "Shappy";
			break;
		}

		UIController.instance.GoogleTracking.LogScreen (GameName + " Report");
	}

	/// <summary>
	/// Requests the top scores for currentGameID and, when they arrive, replaces the results screen
	/// with the top-score panel. Up to five rows are filled, each with a score and how long ago it
	/// was made.
	/// </summary>
	public void OnTopScoresPressed () {
		ServiceCall.GetTopScore (currentGameID.ToString (), (text) => {
			GameObject gameOverObject = null;
			GameObject topScoreObj = null;
			if (SpotMeGameOver.transform.parent.gameObject.activeInHierarchy) {
				gameOverObject = SpotMeGameOver;
				topScoreObj = SpotMeTopScore;
			} else if (WhichWayGameOver.transform.parent.gameObject.activeInHierarchy) {
				gameOverObject = WhichWayGameOver;
				topScoreObj = WhichWayTopScore;
			} else if (TotalRecallGameOver.transform.parent.gameObject.activeInHierarchy) {
				gameOverObject = TotalRecallGameOver;
				topScoreObj = TotalRecallTopScore;
			} else if (ShappyGameOver.transform.parent.gameObject.activeInHierarchy) {
				gameOverObject = ShappyGameOver;
				topScoreObj = ShappyTopScore;
			}

			TweenAlpha tweenAlpha = gameOverObject.GetComponent<TweenAlpha> ();
			tweenAlpha.from = 1;
			tweenAlpha.to = 0;
			tweenAlpha.ResetToBeginning ();
			tweenAlpha.Play ();

			JSONObject json = new JSONObject (text);

			// Five slots: slots the reply does not fill keep score 0 and an empty date, and are
			// shown blank below.
			int[] scores = new int[5]; string[] dates = { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
			// The results screen is deactivated in the same frame its fade-out starts, so the
			// top-score panel replaces it at once while fading in.
			gameOverObject.SetActive (false);
			topScoreObj.SetActive (true);
			TweenAlpha score_tweenAlpha = topScoreObj.GetComponent<TweenAlpha> ();
			score_tweenAlpha.from = 0;
			score_tweenAlpha.to = 1;
			score_tweenAlpha.ResetToBeginning ();
			score_tweenAlpha.Play ();

			// Entries are copied in reply order, one per slot.
			for (int i = 0; i < json.Count; i++) {
				scores [i] = int.Parse (json [i] ["scores"].ToString ());
				dates [i] = json [i] ["createdDateTime"].str;
			}
				Transform scores_trans = topScoreObj.transform.FindChild ("Scores");
				Transform time_trans = topScoreObj.transform.FindChild ("Time");
				// Rows come from the Scores children; the Time panel is indexed the same way, so
				// both need matching child counts.
				for (int i = 0; i < scores_trans.childCount; i++) {
					string date_string = string.Empty;
					if (dates [i] != string.Empty) {
						// The date is read as year-month-day, a "T", then hour:minute:second,
						// where the seconds may be fractional and are cut down to whole seconds,
						// so 12.9 becomes 12.
						string[] tempDate = dates [i].Split(new string[] { "T" }, System.StringSplitOptions.None);
						string[] createdDate = tempDate [0].Split (new string[] { "-" }, System.StringSplitOptions.None);
						string[] createdTime = tempDate [1].Split (new string[] { ":" }, System.StringSplitOptions.None);
						
						// A value that fails to parse or to form a DateTime is only logged;
						// date_string stays empty and the score shows with no age.
						try {
							System.DateTime createdDateTime = new System.DateTime (int.Parse (createdDate [0]), int.Parse (createdDate [1]), int.Parse (createdDate[2]), int.Parse (createdTime [0]), int.Parse (createdTime [1]), (int)float.Parse (createdTime [2], System.Globalization.CultureInfo.InvariantCulture));
							System.DateTime curTime = System.DateTime.Now;

                            // Age is worked out from calendar dates of local time.
                            // Only a score from today's date reads "Today".
                            if (curTime.Date != createdDateTime.Date) {
                                // Whole calendar days, also across a year end: Jan 2 minus Dec 30
                                // gives 3.
                                int days = (curTime.Date - createdDateTime.Date).Days;
                                // Month labels need both more than 30 days and a positive
                                // month-number difference: 35 days across the next month gives "1
                                // month ago". When the month number is not higher, even after many
                                // days, the days branch is used instead, such as "40 days ago".
                                if ((curTime.Month - createdDateTime.Month) == 1 && days > 30) {
                                    date_string = (curTime.Month - createdDateTime.Month).ToString() + " month ago";
                                } else if ((curTime.Month - createdDateTime.Month) > 1 && days > 30) {
                                    date_string = (curTime.Month - createdDateTime.Month).ToString() + " months ago";

                                } else if (days == 1) {
                                    date_string = days.ToString() + " day ago";
                                } else {
                                    date_string = days.ToString() + " days ago";
                                }
                            } else {
                                date_string = "Today";
                            }
						} catch (System.Exception e) {
							Debug.Log (e.Message);
						}
					}
					// A zero score marks an empty slot and blanks both labels; otherwise the row
					// reads its rank and score, as in "1.  950".
					if (scores [i] != 0) {
						scores_trans.GetChild (i).GetComponent<UILabel> ().text = (i + 1) + ".  " + scores [i];
						time_trans.GetChild (i).GetComponent<UILabel> ().text = date_string;
					} else {
						scores_trans.GetChild (i).GetComponent<UILabel> ().text = string.Empty;
						time_trans.GetChild (i).GetComponent<UILabel> ().text = string.Empty;
					}
				}
			

		});
	}

	/// <summary>
	/// Fades the top-score panel out, then brings the results screen back once the fade's duration
	/// has passed.
	/// </summary>
	public void OnTopScoresBackPressed ()
	{
		GameObject gameOverObject = null;
		GameObject topScoreObj = null;
		if (SpotMeGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = SpotMeGameOver;
			topScoreObj = SpotMeTopScore;
		} else if (WhichWayGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = WhichWayGameOver;
			topScoreObj = WhichWayTopScore;
		} else if (TotalRecallGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = TotalRecallGameOver;
			topScoreObj = TotalRecallTopScore;
		} else if (ShappyGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = ShappyGameOver;
			topScoreObj = ShappyTopScore;
		}

		TweenAlpha tweenAlpha = topScoreObj.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();

		StartCoroutine (OpenGameOverAfterBackPressed (topScoreObj, gameOverObject, tweenAlpha.duration));
	}

	/// <summary>
	/// Same as OnTopScoresBackPressed but for the reports panel.
	/// </summary>
	public void OnReportsBackPressed ()
	{
		GameObject gameOverObject = null;
		GameObject reportsObj = null;
		if (SpotMeGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = SpotMeGameOver;
			reportsObj = SpotMeReports;
		} else if (WhichWayGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = WhichWayGameOver;
			reportsObj = WhichWayReports;
		} else if (TotalRecallGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = TotalRecallGameOver;
			reportsObj = TotalRecallReports;
		} else if (ShappyGameOver.transform.parent.gameObject.activeInHierarchy) {
			gameOverObject = ShappyGameOver;
			reportsObj = ShappyReports;
		}

		TweenAlpha tweenAlpha = reportsObj.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 1;
		tweenAlpha.to = 0;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();

		StartCoroutine (OpenGameOverAfterBackPressed (reportsObj, gameOverObject, tweenAlpha.duration));
	}

	/// <summary>
	/// Shared by both back buttons; the first parameter is whichever panel is being closed, top
	/// scores or reports.
	/// </summary>
	IEnumerator OpenGameOverAfterBackPressed (GameObject topscoreObj, GameObject gameoverObj, float mTime) {
		yield return new WaitForSeconds (mTime);
		topscoreObj.SetActive (false);
		gameoverObj.SetActive (true);

		TweenAlpha tweenAlpha = gameoverObj.GetComponent<TweenAlpha> ();
		tweenAlpha.from = 0;
		tweenAlpha.to = 1;
		tweenAlpha.ResetToBeginning ();
		tweenAlpha.Play ();
	}

	/// <summary>
	/// Ends the running game: finds it by active parent, shows the loader, hides the level screen,
	/// and after half a second returns to game selection.
	/// </summary>
	public void ExitGame ()
	{
		GameObject currParentObj = null, currObj = null;
		if (SpotMeParent.activeInHierarchy) {
			currParentObj = SpotMeParent;
			currObj = SpotMeGameObject;
		} else if (WhichWayParent.activeInHierarchy) {
			currParentObj = WhichWayParent;
			currObj = WhichWayGameObject;
		} else if (TotalRecallParent.activeInHierarchy) {
			currParentObj = TotalRecallParent;
			currObj = TotalRecallGameObject;
		} else if (ShappyParent.activeInHierarchy) {
			currParentObj = ShappyParent;
			currObj = ShappyGameObject;
		}

		LoadingIndicator.SetLoader (true);

		// Guarded because LevelManager may not exist; its game name is cleared so LoadLevel cannot
		// reuse it.
		if (LevelManager.instance != null) {
			LevelManager.instance.currentGameName = string.Empty;
			TweenAlpha LevelSelectTween = LevelScreen.GetComponent<TweenAlpha> ();
			LevelSelectTween.from = LevelScreen.GetComponent<UIPanel> ().alpha;
			LevelSelectTween.to = 0;
			// A zero duration makes the level screen vanish at once. The value stays on the tween,
			// so later level-screen fades also use it until something sets it again.
			LevelSelectTween.duration = 0;
			LevelSelectTween.ResetToBeginning ();
			LevelSelectTween.Play ();
		}
		StartCoroutine (EnableGameMenu (currParentObj, currObj));
	}

	/// <summary>
	/// Leaves a tutorial the same way ExitGame leaves a game, but targets the tutorial object,
	/// keeps the level-screen fade's own duration, and returns to the play screen.
	/// </summary>
	public void ExitTutorial ()
	{
		GameObject currParentObj = null, currObj = null;
		if (SpotMeParent.activeInHierarchy) {
			currParentObj = SpotMeParent;
			currObj = SpotMeTutorialObject;
		} else if (WhichWayParent.activeInHierarchy) {
			currParentObj = WhichWayParent;
			currObj = WhichWayTutorialObject;
		} else if (TotalRecallParent.activeInHierarchy) {
			currParentObj = TotalRecallParent;
			currObj = TotalRecallTutorialObject;
		} else if (ShappyParent.activeInHierarchy) {
			currParentObj = ShappyParent;
			currObj = ShappyTutorialObject;
		}

		LoadingIndicator.SetLoader (true);

		if (LevelManager.instance != null) {
			LevelManager.instance.currentGameName = string.Empty;
			TweenAlpha LevelSelectTween = LevelScreen.GetComponent<TweenAlpha> ();
			LevelSelectTween.from = LevelScreen.GetComponent<UIPanel> ().alpha;
			LevelSelectTween.to = 0;
			LevelSelectTween.ResetToBeginning ();
			LevelSelectTween.Play ();
		}

		StartCoroutine (EnableMainMenu (currParentObj, currObj));
	}

	/// <summary>
	/// Waits a fixed 0.5 seconds, not tied to any fade, then hides the game and opens game
	/// selection. The widget's alpha is reset to 0 only when the object has a TweenAlpha, so a
	/// later fade-in starts from transparent.
	/// </summary>
	IEnumerator EnableGameMenu (GameObject currParent, GameObject currObj)
	{
		yield return new WaitForSeconds (0.5f);
		LoadingIndicator.SetLoader (false);
		if (currObj.GetComponent<TweenAlpha> ()) {
			currObj.GetComponent<UIWidget> ().alpha = 0;
		}
		currObj.SetActive (false);
		currParent.SetActive (false);
		UIController.instance.GameSelectScreen.SetActive (true);
		var mTween = UIController.instance.GameSelectScreen.GetComponent<TweenAlpha> ();
		// Forcing a single play makes the menu fade run once, whatever style the tween had before.
		mTween.style = UITweener.Style.Once;
		mTween.from = 0;
		mTween.to = 1;
		mTween.ResetToBeginning ();
		mTween.Play ();
		// Deactivating this object stops its coroutines, so it comes last.
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Like EnableGameMenu but opens the play screen and only hides the parent, leaving the
	/// tutorial object active under it.
	/// </summary>
	IEnumerator EnableMainMenu (GameObject currParent, GameObject currObj)
	{
		yield return new WaitForSeconds (0.5f);
		LoadingIndicator.SetLoader (false);
		if (currObj.GetComponent<TweenAlpha> ()) {
			currObj.GetComponent<UIWidget> ().alpha = 0;
		}
		currParent.SetActive (false);
		UIController.instance.PlayScreen.SetActive (true);
		var mTween = UIController.instance.PlayScreen.GetComponent<TweenAlpha> ();
		mTween.style = UITweener.Style.Once;
		mTween.from = 0;
		mTween.to = 1;
		mTween.ResetToBeginning ();
		mTween.Play ();
		gameObject.SetActive (false);
	}
}
