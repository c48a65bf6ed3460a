/*
 * Runs a timed letter-memory game: each round shows distinct random letters in a row of boxes,
 * hides them after two seconds, and the player types them back on an on-screen keyboard and
 * submits. Control moves through delayed Invoke calls by method name: Startx shows a level
 * overlay, OnContinuePressed leads to ShowLevel, then ShowText, HideText and SelectTextbox, and a
 * submit runs VerifyResult and HideInputText, which calls ShowText again for the next round.
 * Update counts the session timer and calls HandleGameEnd when it expires; HandleGameEnd scores
 * any unsubmitted round, decides whether the level is cleared, reports scores through ServiceCall
 * and hands off to UpdateLevel's end-of-level popups. Scores and per-step times are kept both per
 * level and for the whole game, so a restarted level can be removed from the totals. Update also
 * watches for idle play, pausing with a popup and then restarting the level or exiting, and
 * CancelInvoke is used throughout to stop any pending scheduled step.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TotalRecallGame : MonoBehaviour
{
	/// <summary>
	/// Numbering starts at 1, so (int)currentLevel - 1 indexes TextObjects and the GameAverage row;
	/// END follows FOUR and is reached when a cleared level four is incremented.
	/// </summary>
	public enum Level
	{
		ONE = 1,
		TWO,
		THREE,
		FOUR,
		END
	}

	#region Global Variables
	public TweenAlpha OverlayInGameAlpha;
	public UILabel OverlayText;
	public TweenAlpha OverlayAlpha;

	/// <summary>
	/// Set once the session timer expires; ShowText, HideText, SelectTextbox and SetKeyboard return
	/// early while it is true, which stops the round chain.
	/// </summary>
	private bool IsGameFinished = false;
	/// <summary>
	/// True from ShowText until ResetElements or OnContinuePressed; it gates both the session timer
	/// and the inactivity popup.
	/// </summary>
	private bool IsGameStarted = false;

	public UILabel TimerLabel;
	/// <summary>
	/// Seconds elapsed in the current level's session; reset to 0 in OnContinuePressed.
	/// </summary>
	private float counterTimer = 0;

	public float GameSessionTime = 60;
	public Level currentLevel;
	/// <summary>
	/// One container per level, indexed by level - 1; each child must carry a Box component.
	/// </summary>
	public GameObject[] TextObjects;
	private GameObject currLevelObj;
	private List<Box> levelBoxes = new List<Box>(); 

	private int correctAns = 0;
	private int targetCorrectAnswer = 5;

	/// <summary>
	/// Grows by scaled frame time in Update and is reset only after a fully correct round, so a
	/// step recorded after wrong rounds carries the time of those rounds as well.
	/// </summary>
	private float mTime;

	public TweenAlpha Keyboard;

	int currentGameID;

	public UILabel scoreLabel;

	/// <summary>
	/// Game-wide step times, summed in PerformGameOver; the _level lists below hold the same
	/// entries for the current level only, so RestartLevel can remove them from the tail of these.
	/// </summary>
	private List<float> stepTimeCorrect = new List<float>();
	private List<float> stepTimeInCorrect = new List<float>();

	/// <summary>
	/// currentScore is the total across levels, currentLevelScore the score for this level, and
	/// incorrectScore counts wrong letters across the game.
	/// </summary>
	private int currentScore;
	private int currentLevelScore;

	private int incorrectScore;

	private List<float> stepTimeCorrect_level = new List<float>();
	private List<float> stepTimeInCorrect_level = new List<float>();

	/// <summary>
	/// Step-data session id from the server, passed to AddScore and AddStepScore and cleared in
	/// PerformGameOver.
	/// </summary>
	private string UniqueID = string.Empty;

	public UILabel LEVELLABEL;

	public float InactivityThreshold = 15f;
	private float InactivityTimer = 0f;

	public float DeactivateThreshold = 10f;
	private float DeactivateTimer = 0f;

	/// <summary>
	/// Counts idle timeouts that restarted the level; Update exits the game on the third.
	/// </summary>
	private int inactiveCount = 0;

	public int MinimumScoreToClear = 10;

	private bool HasClearedTheLevel = false;

	/// <summary>
	/// True between OnTextEntered and OnTextSubmitted.
	/// </summary>
	public static bool isEnteringText = false;

	#endregion

	/// <summary>
	/// Resets game-wide scores and step times, shows the level overlay, opens a server step-data
	/// session (immediately when online, after the connection popup otherwise) and binds the score
	/// and level labels. When the tutorial has just ended, currentLevel keeps its existing value
	/// and levelToLoad is not applied.
	/// </summary>
	public void Startx(int levelToLoad = 1)
	{
		UIController.IsPlayingGame = true;

		CancelInvoke("PlayTickSound");

		currentScore = 0;
		currentLevelScore = 0;
		incorrectScore = 0;

		inactiveCount = 0;
		stepTimeCorrect.Clear();
		stepTimeInCorrect.Clear();

		if (TotalRecallTutorial.tutorialJustOver)
		{
			OverlayAlpha.from = OverlayAlpha.GetComponent<UIWidget>().alpha;
			OverlayAlpha.to = 0;
			OverlayAlpha.ResetToBeginning();
			OverlayAlpha.Play();

			// The level overlay appears only after the tutorial overlay has finished fading out.
			Invoke("ShowFirstInstruction", OverlayAlpha.duration);
			TotalRecallTutorial.tutorialJustOver = false;
		}
		else
		{
			currentLevel = (Level)levelToLoad;
			ShowFirstInstruction();
		}

		currentGameID = 3;
		GameController.instance.currentGameID = currentGameID;

		if (ServiceCall.instance.checkConnection())
		{
			ServiceCall.CreateStepData(currentGameID, (result) =>
				{
					Debug.Log(result);
					// Quote characters are stripped from the returned text before it is kept as
					// the session id.
					UniqueID = result.Replace("\"", string.Empty);
					ServiceCall.currUniqueId = UniqueID;
				}
			);
		}
		else
		{
			System.Action Callback = () => 
			{
				ServiceCall.CreateStepData(currentGameID, (result) =>
					{
					Debug.Log(result);
						UniqueID = result.Replace("\"", string.Empty);
						ServiceCall.currUniqueId = UniqueID;
					}
				);
			};
			
			// Offline, the session is only created once CheckExplicitCall confirms the connection.
			CheckExplicitCall(Callback);
		}

		// Both labels are looked up by hierarchy path on each start, replacing any inspector
		// assignment.
		scoreLabel = transform.FindChild("Design/Right/TimeImage/Score/Label").GetComponent<UILabel>();
		if(scoreLabel == null)
		{
			Debug.LogError("Scorelabel not referenced");
		}
		scoreLabel.text = currentLevelScore.ToString();

		LEVELLABEL = transform.FindChild("Design/Right/TimeImage/Left/LevelNumber").GetComponent<UILabel>();
		if(LEVELLABEL == null)
		{
			Debug.LogError ("Level label not referenced");
		}
		LEVELLABEL.text = "Level "+((int)currentLevel).ToString();

		try
		{
			// Analytics errors are swallowed so they cannot interrupt the start of the game.
			UIController.instance.GoogleTracking.LogEvent("Game", "Start Playing", "Total Recall", (long)currentLevel);
		}
		catch(Exception)
		{
		}

		stepTimeCorrect_level.Clear();
		stepTimeInCorrect_level.Clear();

		scoreLabel.text = "0";
	}

	/// <summary>
	/// Fades the keyboard in or out over 0.1 seconds. Showing it also clears isSubmitPressed, which
	/// allows a single submit for the new round; hiding defers deactivation by the same 0.1 seconds
	/// so the fade can finish first.
	/// </summary>
	void SetKeyboard(bool IsVisible)
	{
		if (IsGameFinished)
		{
			return;
		}

		if (IsVisible)
		{
			isSubmitPressed = false;
			Keyboard.gameObject.SetActive(IsVisible);
		}
		if (!IsVisible)
		{
			Keyboard.from = 1f;
			Keyboard.to = 0f;
			Keyboard.duration = 0.1f;
			Keyboard.ResetToBeginning();
			Keyboard.Play();

			Invoke("DisableKeyboard", 0.1f);
		}
		else
		{
			Keyboard.from = 0f;
			Keyboard.to = 1f;
			Keyboard.duration = 0.1f;
			Keyboard.ResetToBeginning();
			Keyboard.Play();
		}
	}

	void DisableKeyboard()
	{
		Keyboard.gameObject.SetActive(false);
	}

	#region Update
	void Update()
	{
		// Scaled time stops while timeScale is 0, so this value freezes above the threshold during
		// the inactivity popup.
		InactivityTimer += Time.deltaTime;
		// The popup fires only while unpaused, during an active round and with more than 15
		// seconds left; with GameSessionTime 60 it cannot open once counterTimer reaches 45.
		if (InactivityTimer > InactivityThreshold && Time.timeScale >= 1f && counterTimer < (GameSessionTime - 15f) && IsGameStarted)
		{
			Debug.Log ("Alpha:: "+OverlayInGameAlpha.GetComponent<UIWidget>().alpha );
			// A fully visible level overlay means the player is on the level intro, so idling
			// there only resets the timer.
			if( OverlayInGameAlpha.GetComponent<UIWidget>().alpha >= 1f )
			{
				InactivityTimer = 0f;
				return;
			}
			PopupManager.inst.ShowPopupWithOptions ("Inactivity Detected, Resume Now?", () => 
				{
					InactivityTimer = 0;
					DeactivateTimer = 0;
					Time.timeScale = 1;
				}, () => 
				{
					// The No choice abandons the game with scores cleared.
					CancelInvoke();
					InactivityTimer = 0;
					ResetElements();
					currentScore = 0;
					currentLevelScore = 0;
					Time.timeScale = 1;
					GameController.instance.ExitGame();
					DeactivateTimer = 0;
				}
			);
			// Pausing here makes later frames fail the timeScale test above and fall into the
			// branch below, where the unanswered popup is counted.
			DeactivateTimer = 0;
			Time.timeScale = 0;
			return;
		}
		else if (InactivityTimer > InactivityThreshold)
		{
			// unscaledDeltaTime is used because deltaTime is zero while timeScale is 0, so this keeps
			// counting during the pause.
			DeactivateTimer += Time.unscaledDeltaTime;
			if(DeactivateTimer >= DeactivateThreshold && Time.timeScale == 0)
			{
				// inactiveCount goes 0 to 1 and 1 to 2 with a level restart each time; at 2 the
				// game exits, so the third unanswered popup ends play.
				if(inactiveCount == 2)
				{
					CancelInvoke();
					InactivityTimer = 0;
					DeactivateTimer = 0;
					ResetElements();
					currentScore = 0;
					currentLevelScore = 0;
					Time.timeScale = 1;
					GameController.instance.ExitGame();
					PopupManager.inst.OnmNoPressed();
				}
				else
				{
					CancelInvoke();
					InactivityTimer = 0;
					DeactivateTimer = 0;
					PopupManager.inst.OnNoPressed = null;
					RestartLevel();
					inactiveCount ++;
					Time.timeScale = 1;
				}
			}
		}

		// Step time runs on scaled time, so it does not advance while paused.
		mTime += Time.deltaTime;

		if (IsGameStarted && counterTimer < GameSessionTime)
		{
			counterTimer += Time.deltaTime;

			// True whenever the fractional part is non-zero, so the label is rewritten on almost
			// every frame.
			if (counterTimer > (int)(counterTimer))
			{
				// With GameSessionTime 60: counterTimer 12.4 gives 48 and "00:48", 55.3 gives 5
				// and "00:05", and 0.3 gives 60, replaced below by "01:00".
				int timeleft = (int)GameSessionTime - (int)counterTimer;
				if(timeleft > 9)
				{
					TimerLabel.text = "00:"+timeleft.ToString();
				}
				else
				{
					TimerLabel.text = "00:0"+timeleft.ToString();
				}
					
				if(timeleft >= 60f)
				{
					TimerLabel.text = "01:00";
				}
			}
		}
		else if (!IsGameFinished && counterTimer >= GameSessionTime)
		{
			// Setting the flag first makes this branch run only once per level.
			IsGameFinished = true;
			HandleGameEnd();
		}
	}
	#endregion

	void ShowFirstInstruction()
	{
		ShowOverlay("Level " + ((int)currentLevel).ToString());
	}

	/// <summary>
	/// Fades the level caption overlay in over 0.7 seconds; DisableOverlay fades it out using the
	/// tween's current duration.
	/// </summary>
	void ShowOverlay(string Message)
	{
		OverlayText.text = Message;
						
		OverlayInGameAlpha.from = 0;
		OverlayInGameAlpha.to = 1;
		OverlayInGameAlpha.duration = 0.7f;
		OverlayInGameAlpha.ResetToBeginning();
		OverlayInGameAlpha.Play();
	}

	void DisableOverlay()
	{
		OverlayInGameAlpha.from = 1;
		OverlayInGameAlpha.to = 0;
		OverlayInGameAlpha.ResetToBeginning();
		OverlayInGameAlpha.Play();
	}

	/// <summary>
	/// Activates and fades in this level's box container, starts the first round when the fade
	/// ends, and schedules the clock tick so it plays 5 seconds before the session ends, since
	/// counterTimer starts counting at ShowText.
	/// </summary>
	void ShowLevel()
	{
		// Clearing this lets the next Continue press through its guard.
		isContinuePressed = false;
		TextObjects[(int)currentLevel - 1].SetActive(true);
		currLevelObj = TextObjects[(int)currentLevel - 1];

		TweenAlpha TA = TextObjects[(int)currentLevel - 1].GetComponent<TweenAlpha>();
		TA.from = 0f;
		TA.to = 1f;
		TA.ResetToBeginning();
		TA.Play();

		Invoke("ShowText", TA.duration);
		Invoke("PlayTickSound", TA.duration + GameSessionTime - 5f);
	}

	/// <summary>
	/// Starts a round: gathers the Box of each child in order, blocks taps on the inputs, gives
	/// each box a different random letter, scales the letters in and schedules HideText after 2
	/// seconds.
	/// </summary>
	void ShowText()
	{
		if (IsGameFinished)
		{
			return;
		}

		IsGameStarted = true;
		InactivityTimer = 0;

		levelBoxes.Clear();
		for(int i = 0;i < currLevelObj.transform.childCount; i ++)
		{
			levelBoxes.Add(currLevelObj.transform.GetChild(i).GetComponent<Box>());
		}
		SetColliders(false);
		List<int> randValues = new List<int>();
		// The pool holds the 26 character codes from A to Z, so a level can have at most 26 boxes.
		for(int i='A'; i<='Z'; i ++)
		{
			randValues.Add(i);
		}

		foreach(Box b in levelBoxes)
		{
			int random = UnityEngine.Random.Range(0,randValues.Count);
			b.ReferenceLabel.text=((char)randValues[random]).ToString();
			// The drawn code is removed so no two boxes share a letter.
			randValues.Remove(randValues[random]);

			TweenScale TS = b.ReferenceLabel.GetComponent<TweenScale>();
			TS.from = Vector3.zero;
			TS.to = Vector3.one;
			TS.ResetToBeginning();
			TS.Play();
		}
		// Allows OnTextSubmitted to move focus again after the hiding pause.
		isHidingText = false;
		Invoke("HideText", 2f);
	}

	void HideText()
	{
		if (IsGameFinished)
		{
			return;
		}

		foreach(Box b in levelBoxes)
		{
			TweenScale TS = b.ReferenceLabel.GetComponent<TweenScale>();
			TS.from = Vector3.one;
			TS.to = Vector3.zero;
			TS.ResetToBeginning();
			TS.Play();
		}
		// Input opens 0.7 seconds after the letters start shrinking.
		Invoke("SelectTextbox", 0.7f);
	}

	/// <summary>
	/// Enables the inputs, focuses the first box and shows the keyboard.
	/// </summary>
	void SelectTextbox()
	{
		if (IsGameFinished)
		{
			return;
		}

		SetColliders(true);
		levelBoxes[0].mInput.OnSelected();
		SetKeyboard(true);
	}

	public void OnTextEntered(CustomInput mInput, string text)
	{
		isEnteringText = true;
		InactivityTimer = 0;
		// Uppercasing makes typed letters match the uppercase reference letters.
		mInput.value = text.ToUpper();
		OnTextSubmitted(mInput);
	}

	/// <summary>
	/// Moves focus to the next box, or on the last box drops focus and disables the inputs. An
	/// input not found in levelBoxes leaves caretIndex at -1, so box 0 is focused. Ignored while
	/// HideInputText is clearing the boxes.
	/// </summary>
	public void OnTextSubmitted(CustomInput mInput)
	{
		if (!isHidingText)
		{
			isEnteringText = false;
			int caretIndex = -1;
			for(int i = 0; i<levelBoxes.Count; i ++)
			{
				if(levelBoxes[i].mInput == mInput)
				{
					caretIndex = i;
					break;
				}
			}
			if(caretIndex == levelBoxes.Count-1)
			{
				mInput.IsFocused = false;
				mInput.DisableAllInputs(mInput);
			}
			else
			{
				levelBoxes[caretIndex + 1].mInput.OnSelected();
			}
		}
	}

	private bool isSubmitPressed = false;

	private bool isHidingText = false;

	public void OnSubmitPressed()
	{
		InactivityTimer = 0;
		// In the last 0.2 seconds submits are ignored, which leaves isSubmitPressed false so
		// HandleGameEnd scores the round instead.
		if (counterTimer >= (GameSessionTime - 0.2f))
		{
			return;
		}

		if (isSubmitPressed)
		{
			return;
		}
		
		isSubmitPressed = true;

		VerifyResult();
	}

	/// <summary>
	/// Compares each typed letter with its reference. A fully correct round marks every box green,
	/// resets mTime and adds the box count to both scores; otherwise wrong boxes turn red and only
	/// correct letters score, e.g. 5 boxes with 2 wrong add 3 to the scores and 2 to
	/// incorrectScore. One step entry is recorded per box, all with the same mTime. Then it hides
	/// the keyboard and starts the next round one second later.
	/// </summary>
	void VerifyResult()
	{
		bool result = true;
		List<int> incorrect = new List<int>();
		List<int> correct = new List<int>();

		int counter = 0;
		foreach(Box b in levelBoxes)
		{
			if(b.mInput.value != b.ReferenceLabel.text)
			{
				result = false; 
				incorrect.Add(counter);
			}
			else
			{
				correct.Add(counter);
			}
			b.mInput.InputCaret.gameObject.SetActive(false);
			counter++;
		}

		if(result)
		{
			foreach(Box b in levelBoxes)
			{
				b.InputLabel.color = Color.green;
				ServiceCall.AddStepData(true,mTime);
				stepTimeCorrect_level.Add(mTime);
				stepTimeCorrect.Add(mTime);
			}
			mTime=0;
			AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
			correctAns++;

			currentScore += levelBoxes.Count;
			currentLevelScore += levelBoxes.Count;
		}
		else
		{
			foreach(int i in incorrect)
			{
				levelBoxes[i].InputLabel.color = Color.red;
				ServiceCall.AddStepData(false,mTime);
				stepTimeInCorrect.Add(mTime);
				stepTimeInCorrect_level.Add(mTime);
			}
			foreach(int i in correct)
			{
				levelBoxes[i].InputLabel.color = Color.green;
				ServiceCall.AddStepData(true,mTime);
				stepTimeCorrect.Add(mTime);
				stepTimeCorrect_level.Add(mTime);
			}

			currentScore += (levelBoxes.Count - incorrect.Count);
			currentLevelScore += (levelBoxes.Count - incorrect.Count);
			incorrectScore += incorrect.Count;

			AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
		}

		scoreLabel.text = currentLevelScore.ToString();

		SetKeyboard(false);
		Invoke("HideInputText", 1f);
	}

	/// <summary>
	/// Scores the unsubmitted round when time runs out, with the same rules as VerifyResult but
	/// without hiding the keyboard or starting another round.
	/// </summary>
	void VerifyResultExplicitly()
	{
		bool result = true;
		List<int> incorrect = new List<int>();
		List<int> correct = new List<int>();

		int counter = 0;
		bool hasInput = false;
		foreach(Box b in levelBoxes)
		{
			if(b.mInput.value!=string.Empty)
			{
				hasInput = true;
				break;
			}
		}
		// An untouched round is skipped only if under 6 seconds have passed: mTime 4 with all
		// boxes empty records nothing, while mTime 8 counts every empty box as wrong.
		if(!hasInput && mTime < 6f)
		{
			return;
		}
		foreach(Box b in levelBoxes)
		{
			if(b.mInput.value != b.ReferenceLabel.text)
			{
				result = false; 
				incorrect.Add(counter);
			}
			else
			{
				correct.Add(counter);
			}
			b.mInput.InputCaret.gameObject.SetActive(false);
			counter++;
		}

		if(result)
		{
			foreach(Box b in levelBoxes)
			{
				b.InputLabel.color = Color.green;
				ServiceCall.AddStepData(true,mTime);
				stepTimeCorrect_level.Add(mTime);
				stepTimeCorrect.Add(mTime);
			}
			mTime=0;
			AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
			correctAns++;

			currentScore += levelBoxes.Count;
			currentLevelScore += levelBoxes.Count;
		}
		else
		{
			foreach(int i in incorrect)
			{
				levelBoxes[i].InputLabel.color = Color.red;
				stepTimeInCorrect.Add(mTime);
				stepTimeInCorrect_level.Add(mTime);
				ServiceCall.AddStepData(false,mTime);
			}
			foreach(int i in correct)
			{
				levelBoxes[i].InputLabel.color = Color.green;
				ServiceCall.AddStepData(true,mTime);
				stepTimeCorrect.Add(mTime);
				stepTimeCorrect_level.Add(mTime);
			}

			currentScore += (levelBoxes.Count - incorrect.Count);
			currentLevelScore += (levelBoxes.Count - incorrect.Count);
			incorrectScore += incorrect.Count;

			AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
		}
		scoreLabel.text = currentLevelScore.ToString();
	}

	/// <summary>
	/// Sets isHidingText so submit events from the clearing are ignored, empties the boxes without
	/// raising input events and schedules the next round after 0.5 seconds.
	/// </summary>
	void HideInputText()
	{
		isHidingText = true;
		foreach(Box b in levelBoxes)
		{
			b.mInput.UpdateValueWithoutEvent(string.Empty);
			b.InputLabel.color = Color.white;
			b.mInput.OnDeselect();
		}
		Invoke("ShowText", 0.5f);
	}

	/// <summary>
	/// Clears the boxes like HideInputText but schedules no new round.
	/// </summary>
	void HideInputTextExplicitly()
	{
		foreach(Box b in levelBoxes)
		{
			b.mInput.UpdateValueWithoutEvent(string.Empty);
			b.InputLabel.color = Color.white;
			b.mInput.OnDeselect();
		}
	}

	/// <summary>
	/// Stops all scheduled steps, resets timers, UI and the correct-answer count, restores normal
	/// time and leaves the game.
	/// </summary>
	void EndGame()
	{
		CancelInvoke();
		InactivityTimer = 0;
		DeactivateTimer = 0;
		ResetElements();
		OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0;
		scoreLabel.text = "0";
		correctAns = 0;
		Time.timeScale = 1;
		GameController.instance.ExitGame();
	}

	/// <summary>
	/// Asks the player to check the connection, then re-checks it: success restores timeScale and
	/// runs Callback; failure offers Retry or Exit, and a failed retry shows a message and leaves
	/// the game with the same teardown as Exit.
	/// </summary>
	void CheckExplicitCall(System.Action Callback)
	{
		PopupManager.inst.ShowPopupWithSingleOption("Please check your internet connection! Press ok when done", () =>
			{
				ServiceCall.instance.checkConnection((result0) =>
					{
						if(result0)
						{
							Time.timeScale = 1;
							if(Callback!=null)
							{
								Callback();
							}
						}
						else
						{
							PopupManager.inst.ShowPopupWithOptionsWithCustomButtons("Internet connection required.","Retry", "Exit", () =>
								{
									ServiceCall.instance.checkConnection((result1) =>
										{
											if(result1)
											{
												Time.timeScale = 1;
												if(Callback!=null)
												{
													Callback();
												}
											}
											else
											{
												PopupManager.inst.ShowMessageOnly("Internet connection could not be established. Exiting..",true);
												PopupManager.inst.OnYesPressed = null;
												PopupManager.inst.OnNoPressed = null;
												CancelInvoke();
												InactivityTimer = 0;
												DeactivateTimer = 0;
												ResetElements();
												OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0;
												scoreLabel.text = "0";
												correctAns = 0;
												Time.timeScale = 1;
												GameController.instance.ExitGame();
											}
										}
									);
								},() =>
								{
									CancelInvoke();
									InactivityTimer = 0;
									DeactivateTimer = 0;
									ResetElements();
									OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0;
									scoreLabel.text = "0";
									correctAns = 0;
									Time.timeScale = 1;
									GameController.instance.ExitGame();
								}
							);
						}
					}
				);
			}
		);
	}

	/// <summary>
	/// Runs 0.5 seconds after a level ends. Offline, it uses the same popup flow as
	/// CheckExplicitCall but flushes pending server calls on success; online, it flushes pending
	/// calls if any exist. The step-data clear below runs as soon as the first check returns,
	/// without waiting for any popup answers.
	/// </summary>
	void CheckSyncronization()
	{
		ServiceCall.instance.checkConnection((result) =>
			{
				if(!result)
				{
					PopupManager.inst.ShowPopupWithSingleOption("Please check your internet connection! Press ok when done", () =>
						{
							ServiceCall.instance.checkConnection((result0) =>
								{
									if(result0)
									{
										Time.timeScale = 1;
										ServiceCall.instance.ExecutePendingCallsExplicitly();
										
									}
									else
									{
										PopupManager.inst.ShowPopupWithOptionsWithCustomButtons("Internet connection required. Game data will be lost!","Retry", "Exit", () =>
											{
												ServiceCall.instance.checkConnection((result1) =>
													{
														if(result1)
														{
															Time.timeScale = 1;
															ServiceCall.instance.ExecutePendingCallsExplicitly();
														}
														else
														{
															PopupManager.inst.ShowMessageOnly("Game data lost. Exiting..",true);
															PopupManager.inst.OnYesPressed = null;
															PopupManager.inst.OnNoPressed = null;
															CancelInvoke();
															InactivityTimer = 0;
															DeactivateTimer = 0;
															ResetElements();
															OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0;
															scoreLabel.text = "0";
															correctAns = 0;
															Time.timeScale = 1;
															GameController.instance.ExitGame();
														}
													}
												);
											},() =>
											{
												CancelInvoke();
												InactivityTimer = 0;
												DeactivateTimer = 0;
												ResetElements();
												OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0;
												scoreLabel.text = "0";
												correctAns = 0;
												Time.timeScale = 1;
												GameController.instance.ExitGame();
											}
										);
									}
								}
							);
						}
					);
				}
				else if(ServiceCall.instance.HasPendingCalls())
				{
					ServiceCall.instance.ExecutePendingCallsExplicitly();	
				}
				if(ServiceCall.instance.HasStepData())
				{
					ServiceCall.ClearStepData();
				}
			}
		);
	}

	private void HandleGameEnd()
	{
		CancelInvoke();
		// This must come before the clear check so the unfinished round counts toward
		// currentLevelScore. A round already submitted has been scored.
		if(!isSubmitPressed)
		{
			VerifyResultExplicitly();
		}

		// A level is cleared when the level score reaches MinimumScoreToClear, e.g. 10 or more
		// with the default.
		if(currentLevelScore >= MinimumScoreToClear)
		{
			HasClearedTheLevel = true;
		}
		else
		{
			HasClearedTheLevel = false;
		}

		if(HasClearedTheLevel)
		{
			// Clearing level four unlocks level four itself, since no fifth level exists.
			LevelManager.instance.UnlockLevel(currentGameID, currentLevel != Level.FOUR ? (int)currentLevel+1 : (int)currentLevel);
		}
		inactiveCount = 0;

		UIController.IsPlayingGame = false;
		TweenAlpha TA = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
		TA.from = 1;
		TA.to = 0;
		TA.ResetToBeginning();
		TA.Play();

		int levelNumber = 0;

		Debug.Log(currentLevel);
		// UpdateLevel reads currentLevelScore, so it must run before the score is zeroed below.
		UpdateLevel();
		levelNumber = (int)currentLevel;
		int realScore=0;
		int correctScore=0;
		correctScore = ServiceCall.GetCorrectStepDataScore();
		Debug.LogError("Correct clicks: "+correctScore);

		// Correct answers above the level average count double: average 12 and 15 correct gives 12
		// + 3 * 2 = 18, while 10 correct stays 10.
		if(correctScore > GameController.GameAverage[(int)Games.TOTAL_RECALL][(int)currentLevel - 1])
		{
			int extra = correctScore - GameController.GameAverage[(int)Games.TOTAL_RECALL][(int)currentLevel - 1];
			realScore = GameController.GameAverage[(int)Games.TOTAL_RECALL][(int)currentLevel - 1] + (extra * 2);
		}
		else
		{
			realScore = correctScore;
		}
		Debug.Log(currentLevel);

		// Scores and step data go to the server only for a cleared level.
		if(HasClearedTheLevel)
		{
			ServiceCall.AddScore(currentGameID, levelNumber, realScore, UniqueID, (result) =>
				{
					Debug.Log(result);
					stepTimeCorrect_level.Clear();
					stepTimeInCorrect_level.Clear();
					if( result.Contains ("An error has occurred") || result.Contains ("exceptionMessage") || result.Contains ("GameAlreadyRegisteredException") )
					{
						Debug.Log("error occured while adding score!!");
					}
					else
					{
						Debug.Log("registered successfully");
					}
				}
			);

			try
			{
				Debug.LogError(levelNumber);
				ServiceCall.AddStepScore(currentGameID, levelNumber, UniqueID, (result1) =>
					{
						Debug.Log(result1);
						ServiceCall.ClearStepData();
					}
				);
			}
			catch(Exception e)
			{
				Debug.LogError(e.Message);
			}
		}
		currentLevelScore = 0;
		// Delayed so the score calls above can be queued before the connection and pending-call
		// check.
		Invoke("CheckSyncronization", 0.5f);
	}

	/// <summary>
	/// Restarts the current level after an idle timeout: stops scheduled steps, removes this
	/// level's points from the total, shows the level overlay again and removes this level's step
	/// times from the game-wide lists.
	/// </summary>
	private void RestartLevel()
	{
		CancelInvoke();
		ResetElements();
		string LevelCaption = string.Empty;
		currentScore = currentScore - currentLevelScore;
		currentLevelScore = 0;

		if(currentLevel == Level.ONE)
		{
			LevelCaption = "Level 1";
		}
		else if(currentLevel == Level.TWO)
		{
			LevelCaption = "Level 2";
		}
		else if(currentLevel == Level.THREE)
		{
			LevelCaption = "Level 3";
		}
		else if(currentLevel == Level.FOUR)
		{
			LevelCaption = "Level 4";
		}
		LEVELLABEL.text = LevelCaption;
		ShowOverlay(LevelCaption);
		PopupManager.inst.OnmNoPressed();

		for(int i = 0; i < stepTimeCorrect_level.Count; i ++)
		{
			// Each removal shortens the list while i grows by one, so the index stays fixed at the
			// first of this level's entries: with 12 entries and 4 from this level, index 8 is
			// removed four times.
			int index = stepTimeCorrect.Count - stepTimeCorrect_level.Count + i;
			try
			{
				stepTimeCorrect.RemoveAt(index);
			}
			catch(Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		for(int i = 0; i < stepTimeInCorrect_level.Count; i ++)
		{
			int index = stepTimeInCorrect.Count - stepTimeInCorrect_level.Count + i;
			try
			{
				stepTimeInCorrect.RemoveAt(index);
			}
			catch(Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		stepTimeCorrect_level.Clear();
		stepTimeInCorrect_level.Clear();

		scoreLabel.text = currentLevelScore.ToString();
	}

	/// <summary>
	/// Fades out the timer panel, level container and keyboard, stops the round flags, clears
	/// server step data and empties the boxes; currLevelObj is null before the first level has been
	/// shown.
	/// </summary>
	private void ResetElements()
	{
		TweenAlpha TA = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
		TA.from = TimerLabel.transform.parent.GetComponent<UIWidget>().alpha;
		TA.to = 0;
		TA.ResetToBeginning();
		TA.Play();

		UIController.IsPlayingGame = false;
		IsGameStarted = false;

		ServiceCall.ClearStepData();

		if (currLevelObj != null)
		{
			TweenAlpha TA1 = currLevelObj.GetComponent<TweenAlpha>();
			TA1.from = 1f;
			TA1.to = 0f;
			TA1.ResetToBeginning();
			TA1.Play();
		}

		Keyboard.from = Keyboard.GetComponent<UIWidget>().alpha;
		Keyboard.to = 0;
		Keyboard.ResetToBeginning();
		Keyboard.Play();

		foreach(Box b in levelBoxes)
		{
			b.mInput.UpdateValueWithoutEvent(string.Empty);
			b.InputLabel.color = Color.white;
			b.mInput.OnDeselect();
		}
	}

	/// <summary>
	/// Draws an Exit button in the top-left corner that tears down the game and leaves it.
	/// </summary>
	private void OnGUI1()
	{
		if(GUI.Button(new Rect(0, 0, 100, 100), "Exit"))
		{
			CancelInvoke();
			ResetElements();
			GameController.instance.ExitGame();
		}
	}

	void PlayTickSound()
	{
		AudioHandler.instance.PlayAudio(AudioHandler.instance.ClockTick);
	}

	/// <summary>
	/// Ends a level on screen: computes the displayed score, fades out the boxes and keyboard, and
	/// reports through LevelEndManager. Its callback advances a cleared level, then either
	/// schedules game over after the fade or shows the next level's overlay. An uncleared level
	/// first shows a "well tried" popup, and currentLevel is not advanced, so the same level
	/// replays.
	/// </summary>
	private void UpdateLevel()
	{
		int mScore = 0;
		bool IsGreen = false;
		// The displayed bonus adds twice the excess to the level score: average 10 and score 14
		// give 14 + 4 * 2 = 22 and a green result.
		if (currentLevelScore > GameController.GameAverage[(int)Games.TOTAL_RECALL][(int)currentLevel - 1])
		{
			int extra = currentLevelScore - GameController.GameAverage[(int)Games.TOTAL_RECALL][(int)currentLevel - 1];
			mScore = currentLevelScore + (extra * 2);
			IsGreen = true;
		}
		else
		{
			mScore = currentLevelScore;
		}

		if(!HasClearedTheLevel)
		{
			foreach(Box b in levelBoxes)
			{
				b.mInput.UpdateValueWithoutEvent(string.Empty);
				b.InputLabel.color = Color.white;
				b.mInput.OnDeselect();
			}
		}
		TweenAlpha TA1 = currLevelObj.GetComponent<TweenAlpha>();
		TA1.from = 1f;
		TA1.to = 0f;
		TA1.ResetToBeginning();
		TA1.Play();

		Keyboard.from = Keyboard.GetComponent<UIWidget>().alpha;
		Keyboard.to = 0;
		Keyboard.ResetToBeginning();
		Keyboard.Play();

		foreach(Box b in levelBoxes)
		{
			TweenScale TS = b.ReferenceLabel.GetComponent<TweenScale>();
			TS.from = b.ReferenceLabel.transform.localScale;
			TS.to = Vector3.zero;
			TS.ResetToBeginning();
			TS.Play();
		}

		if(!HasClearedTheLevel)
		{
			// Copied now because HandleGameEnd zeroes currentLevelScore before the popup button
			// can be pressed.
			int cscore  = currentLevelScore;
			int icorrect =stepTimeInCorrect_level.Count;
			PopupManager.inst.ShowPopupWithSingleOption("Well tried! But you need to score atleast "+MinimumScoreToClear.ToString()+" to clear this level", ()=>{
				LevelEndManager.instance.UpdateLevelEnd(currentGameID, (int)currentLevel, cscore, icorrect, mScore, HasClearedTheLevel, IsGreen, () =>
					{
						if(HasClearedTheLevel)
						{
							currentLevel = currentLevel + 1;
						}
						Debug.Log(currentLevel);
						stepTimeCorrect_level.Clear();
						stepTimeInCorrect_level.Clear();
						ServiceCall.ClearStepData();

						if (currentLevel == Level.END)
						{
							// The delay lets the level container finish fading before the
							// game-over screen appears.
							Invoke("PerformGameOver", TA1.duration + 0.5f);

							try
							{
								UIController.instance.GoogleTracking.LogEvent("Game", "End Playing", "Total Recall", 1);
							}
							catch(Exception)
							{
							}
						}
						else
						{
							Invoke("HideInputTextExplicitly", 0.5f);
							targetCorrectAnswer ++;
							correctAns = 0;

							string LevelCaption = string.Empty;

							if(currentLevel == Level.ONE)
							{
								LevelCaption = "Level 1";
							}
							else if(currentLevel == Level.TWO)
							{
								LevelCaption = "Level 2";
							}
							else if(currentLevel == Level.THREE)
							{
								LevelCaption = "Level 3";
							}
							else if(currentLevel == Level.FOUR)
							{
								LevelCaption = "Level 4";
							}
							LEVELLABEL.text = LevelCaption;

							ShowOverlay(LevelCaption);

							AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);

							try
							{
								UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Total Recall", (int)currentLevel - 1);
							}
							catch(Exception)
							{
							}
						}
					}
				);	
			});
		}
		else
		{
			LevelEndManager.instance.UpdateLevelEnd(currentGameID, (int)currentLevel,  stepTimeCorrect_level.Count, stepTimeInCorrect_level.Count, mScore, HasClearedTheLevel, IsGreen, () =>
				{
					if(HasClearedTheLevel)
					{
						currentLevel = currentLevel + 1;
					}
					Debug.Log(currentLevel);
					if (currentLevel == Level.END)
					{
						Invoke("PerformGameOver", TA1.duration + 0.5f);

						try
						{
							UIController.instance.GoogleTracking.LogEvent("Game", "End Playing", "Total Recall", 1);
						}
						catch(Exception)
						{
						}
					}
					else
					{
						Invoke("HideInputTextExplicitly", 0.5f);
						targetCorrectAnswer ++;
						correctAns = 0;

						string LevelCaption = string.Empty;

						if(currentLevel == Level.ONE)
						{
							LevelCaption = "Level 1";
						}
						else if(currentLevel == Level.TWO)
						{
							LevelCaption = "Level 2";
						}
						else if(currentLevel == Level.THREE)
						{
							LevelCaption = "Level 3";
						}
						else if(currentLevel == Level.FOUR)
						{
							LevelCaption = "Level 4";
						}
						LEVELLABEL.text = LevelCaption;

						ShowOverlay(LevelCaption);

						AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);

						try
						{
							// currentLevel has already advanced at this point, so subtracting 1
							// logs the level just finished.
							UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Total Recall", (int)currentLevel - 1);
						}
						catch(Exception)
						{
						}
					}
				}
			);	
		}
		scoreLabel.text = "0";
	}

	private bool isContinuePressed = false;

	/// <summary>
	/// Leaves the level overlay: resets the session timer and end flags, hides the previous level's
	/// boxes, fades the overlay out and the timer panel in, and calls ShowLevel once the overlay
	/// fade ends. The guard stops repeated presses until ShowLevel clears it.
	/// </summary>
	public void OnContinuePressed()
	{
		InactivityTimer = 0;
		UIController.IsPlayingGame = true;

		if(isContinuePressed)
		{
			return;
		}

		isContinuePressed = true;

		IsGameStarted = false;
		counterTimer = 0;
		IsGameFinished = false;
		if(currLevelObj!=null)
		{
			currLevelObj.SetActive(false);
		}
		DisableOverlay();

		TweenAlpha TA = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
		TA.from = 0;
		TA.to = 1;
		TA.ResetToBeginning();
		TA.Play();

		Invoke("ShowLevel", OverlayInGameAlpha.duration);
	}

	/// <summary>
	/// Total time sums both correct and incorrect step times, but the average uses only correct
	/// steps: correct times 2 and 4 and one incorrect 5 give an average of 3 and a total of 11.
	/// With no correct steps the float division 0/0 gives NaN.
	/// </summary>
	void PerformGameOver()
	{
		float totalmTime = 0;
		float avgmTime = 0;

		for(int i = 0; i < stepTimeCorrect.Count; i ++)
		{
			totalmTime += stepTimeCorrect [i];
		}
		avgmTime = totalmTime / stepTimeCorrect.Count;
		
		for(int i = 0; i < stepTimeInCorrect.Count; i ++)
		{
			totalmTime += stepTimeInCorrect [i];
		}

		GameController.instance.ShowGameOverTotalRecall(totalmTime, currentScore, incorrectScore, avgmTime);

		UniqueID = string.Empty;
	}

	/// <summary>
	/// Turning the input colliders off blocks taps while the letters are being shown.
	/// </summary>
	private void SetColliders(bool isVisible)
	{
		foreach(Box b in levelBoxes)
		{
			b.mInput.GetComponent<BoxCollider>().enabled = isVisible;
		}
	}

	//offline data
	private void OnApplicationPause(bool Status)
	{
		// Unity passes true on pause and false on resume; resuming after 10 minutes or more, e.g.
		// 12, abandons the game.
		if(Status)
		{
			currTime = System.DateTime.UtcNow;
		}
		else
		{
			TimeSpan span = DateTime.UtcNow.Subtract(currTime);

			Debug.Log("Was offline for "+span);

			if(span.TotalMinutes >= 10)
			{
				CancelInvoke();
				ResetElements();
				GameController.instance.ExitGame();
			}
		}
	}

	/// <summary>
	/// UTC time of the last pause, compared on resume.
	/// </summary>
	DateTime currTime;
}
