/*
 * Runs a timed direction-reaction minigame on NGUI widgets: a word (Up, Down, Left or Right)
 * appears in the centre, and the player must press the button that the current level's rule maps
 * it to. Startx opens a level and shows an instruction overlay, which OnContinue1Pressed,
 * ShowSecondOverlay and OnContinuePressed step through. DisableOverlay then schedules UpdateText,
 * which shows each prompt and starts the clock. OnAnyButtonPressed judges a tap, records its
 * response time locally and through ServiceCall, and schedules the next prompt. Update runs the
 * countdown and inactivity checks and calls HandleGameEnd when time runs out; that method scores
 * the round, unlocks the next level when the minimum is met, and shows the next overlay or the
 * game-over screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WhichWayGame : MonoBehaviour
{
    /// <summary>
    /// Levels are numbered from 1, so (int)currentLevel is the number shown to the player and sent
    /// with the score. END follows FOUR, so advancing past the last level lands on it; ShowOverlay
    /// ignores END and the level-end callbacks treat it as game over.
    /// </summary>
    public enum Level
    {
        ONE=1,
        TWO,
        THREE,
        FOUR,
        END
    }
	public UILabel CenterText;
	/// <summary>
	/// The four prompt words. They must equal the names of the four answer buttons, because
	/// OnAnyButtonPressed compares Sender.name against these strings.
	/// </summary>
	private string[] Values = new string[] { "Up", "Down", "Left", "Right" };
    private bool IsGameFinished = false;
    private bool IsGameStarted = false;
    /// <summary>
    /// Length of one round in seconds. The tick sound is scheduled five seconds before its end, and
    /// the inactivity popup is suppressed in its last 15 seconds.
    /// </summary>
    public float GameSessionTime = 60f;
    public UILabel TimerLabel;
    /// <summary>
    /// Seconds elapsed in the current round. Update advances it only while IsGameStarted, and
    /// reaching GameSessionTime ends the round.
    /// </summary>
    private float counterTimer =0f;
    private int currentTargetCount = 16;
    /// <summary>
    /// Blocks repeated continue presses while an overlay fade or the confirmation popup is pending.
    /// ShowSecondOverlay, DisableOverlay and the popup's No answer clear it again.
    /// </summary>
    private bool isContinuePressed=false;
    /// <summary>
    /// Scale the centre label is put back to before its TweenScale replays for each new prompt.
    /// </summary>
    public Vector3 initScaleLabel;
    /// <summary>
    /// The prompt shown last. UpdateText keeps drawing until it gets a different word, so the same
    /// direction never appears twice in a row.
    /// </summary>
    private string currentValue = string.Empty;
    public TweenAlpha OverlayAlpha, OverlayInGameAlpha,OverlayIngameScreen1,OverlayIngameScreen2;
    public Level currentLevel=Level.ONE;
    private int correctCount = 0;
    /// <summary>
    /// Set by Startx to the instance being played.
    /// </summary>
    public static WhichWayGame inst;
    public UISprite OverlayUp, OverlayDown, OverlayLeft, OverlayRight;
    public UILabel OverlayUpText, OverlayDownText, OverlayLeftText, OverlayRightText,Indicator;

    /// <summary>
    /// Response times of every answer across all levels of a session, used by ShowGameOver for its
    /// totals. Only Startx and EndGame clear them fully; RestartLevel removes only the failed
    /// level's share.
    /// </summary>
    List<float> stepTimeCorrect = new List<float>();
    List<float> stepTimeInCorrect = new List<float>();
    /// <summary>
    /// The same times for the current level only. Their counts are the live score and the clear
    /// test in HandleGameEnd.
    /// </summary>
    List<float> stepTimeCorrect_level = new List<float>();
    List<float> stepTimeInCorrect_level = new List<float>();
    /// <summary>
    /// Round identifier returned by ServiceCall.CreateStepData, sent back with the score in
    /// HandleGameEnd.
    /// </summary>
    string UniqueID = string.Empty; 

    /// <summary>
    /// Seconds since the current prompt appeared. UpdateText sets it to zero, so the value recorded
    /// on a tap is that prompt's response time.
    /// </summary>
    private float mTime = 0f;
    /// <summary>
    /// Seconds without a tap, during active play, before the resume popup pauses the game.
    /// </summary>
    public float InactivityThreshold = 15f;
    /// <summary>
    /// Seconds the resume popup may stay unanswered before Update restarts the level or, on the
    /// third time, exits.
    /// </summary>
    public float DeactivateThreshold = 10f;
    /// <summary>
    /// Allowed repeats of the same button in a row. Exceeding it restarts the level the first time
    /// and exits on a second offence.
    /// </summary>
    public int MaxConsecutiveTapCount = 7;
    /// <summary>
    /// Correct answers needed in a round to clear the level and unlock the next.
    /// </summary>
    public int MinimumScoreToClear = 10;
    /// <summary>
    /// True only between UpdateText showing a prompt and the next accepted tap, so each prompt
    /// takes exactly one answer.
    /// </summary>
    private bool canTap = false;
    private int currentGameID = 0;
    public UILabel scoreLabel, LEVELLABEL;
    private float InactivityTimer = 0f;
    private float DeactivateTimer = 0f;
    public TweenAlpha designAlpha;
    /// <summary>
    /// Direction of the last button pressed, used only to detect runs of identical taps.
    /// </summary>
    enum Tap
    {
        LEFT,
        RIGHT,
        UP,
        DOWN
    }
    private Tap currentTap;
    /// <summary>
    /// Number of repeats of currentTap after its first press; pressing a different button resets it
    /// to zero.
    /// </summary>
    private int currentTapCount = 0;
    /// <summary>
    /// Times the repeated-tap rule has fired since Startx or the last round end. The first firing
    /// restarts the level; any later one exits.
    /// </summary>
    private int attemptCount = 0;
    /// <summary>
    /// Times an unanswered inactivity popup has restarted the level; Startx and HandleGameEnd reset
    /// it.
    /// </summary>
    private int inactiveCount = 0;
    private bool HasClearedTheLevel = false;
    /// <summary>
    /// Entry point for a level, with levelToLoad becoming currentLevel. It resets the session
    /// counters, shows the level overlay, and asks the server for a round identifier. When there is
    /// no connection, that request first goes through CheckExplicitCall.
    /// </summary>
    public void Startx(int levelToLoad = 1)
    {

        // Drops a tick sound still pending from a previous round so it cannot play during this
        // one.
        CancelInvoke("PlayTickSound");
        stepTimeCorrect.Clear();
        stepTimeInCorrect.Clear();
        CenterText.text = string.Empty;
        inst = this;
        currentTargetCount = 16;
        correctCount = 0;
        attemptCount = 0;
        inactiveCount = 0;
        currentLevel = (Level)levelToLoad;
        // Must come after currentLevel is set, because ShowOverlay picks its arrows and labels
        // from it.
        Initialize();

        // The identifier is shared with GameController and passed to every server call and unlock
        // in this class.
        currentGameID = 2;
        GameController.instance.currentGameID = currentGameID;
        if (ServiceCall.instance.checkConnection())
        {
            ServiceCall.CreateStepData(currentGameID,
                (result) =>
                {
                    Debug.Log(result);
                    // Quote characters are stripped from the result before it is stored here and
                    // in ServiceCall.currUniqueId.
                    UniqueID = result.Replace("\"", string.Empty);
                    ServiceCall.currUniqueId = UniqueID;
                }
            );
        }
        else
        {
            // Offline, the same request is wrapped in a callback that CheckExplicitCall runs only
            // once a later connection check succeeds.
            Action callback = () =>
            {
                ServiceCall.CreateStepData(currentGameID,
                    (result) =>
                    {
                        Debug.Log(result);
                        UniqueID = result.Replace("\"", string.Empty);
                        ServiceCall.currUniqueId = UniqueID;
                    }
                );
            };
            CheckExplicitCall(callback);
        }


        // The score and level labels are looked up by their path under this object on every start,
        // replacing whatever the inspector assigned.
        scoreLabel = transform.FindChild("Design/Right/TimeImage/Score/Label").GetComponent<UILabel>();
        if (scoreLabel == null)
        {
            Debug.LogError("Scorelabel not referenced");
        }
        LEVELLABEL = transform.FindChild("Design/Right/TimeImage/Left/LevelNumber").GetComponent<UILabel>();
        if (LEVELLABEL == null)
        {
            Debug.LogError("Level label not referenced");
        }
        LEVELLABEL.text = "Level " + ((int)currentLevel).ToString();
        stepTimeCorrect_level.Clear();
        stepTimeInCorrect_level.Clear();
        scoreLabel.text = "0";


        // Unless the tutorial has just ended, OverlayAlpha is left as it is, Indicator keeps the
        // text ShowOverlay gave it, and no start event is logged.
        if (!WhichWayTutorial.tutJustEnded)
        {
            return;
        }
        OverlayAlpha.from = OverlayAlpha.GetComponent<UIWidget>().alpha;
        OverlayAlpha.to = 0;
        OverlayAlpha.ResetToBeginning();
        OverlayAlpha.Play();

        Indicator.text = "Level " + ((int)currentLevel).ToString();
        
        try
        {
            // Analytics failures are swallowed so they cannot stop the level from starting.
            UIController.instance.GoogleTracking.LogEvent("Game", "Start Playing", "Which Way",  (long)currentLevel);
        }
        catch (Exception) { }
    }
    /// <summary>
    /// Handles three jobs each frame: the inactivity popup, the automatic restart or exit when that
    /// popup goes unanswered, and the round countdown.
    /// </summary>
    void Update()
    {
        // Because deltaTime is zero while timeScale is 0, this timer freezes while the popup
        // pauses the game. It stays above the threshold, which keeps the block further down
        // counting.
        InactivityTimer += Time.deltaTime;
        // The popup appears only during active play at normal speed and outside the final 15
        // seconds; with GameSessionTime 60, that means while counterTimer is under 45.
        if (InactivityTimer > InactivityThreshold && Time.timeScale >= 1 && counterTimer < GameSessionTime - 15 && IsGameStarted)
        {
            // A fully visible overlay means the player is reading instructions, so idle time there
            // is forgiven.
            if (OverlayInGameAlpha.GetComponent<UIWidget>().alpha >= 1)
            {
                InactivityTimer = 0;
                return;
            }

            // The first action resumes play; the second resets the round and leaves the game.
            PopupManager.inst.ShowPopupWithOptions("Inactivity Detected, Resume?",

                () =>
                {
                    InactivityTimer = 0;
                    DeactivateTimer = 0;
                    Time.timeScale = 1;
                },
                () =>
                {
                    CancelInvoke();
                    InactivityTimer = 0;
                    ResetElements();
                    Time.timeScale = 1;
                    DeactivateTimer = 0;
                    GameController.instance.ExitGame();
                });

            DeactivateTimer = 0;
            // Pausing stops the round timer and the Invoke-based prompt scheduling. It also blocks
            // this method's first block on later frames, since that block requires timeScale of at
            // least 1.
            Time.timeScale = 0;
            return;
        }

        if (InactivityTimer > InactivityThreshold)
        {
            // unscaledDeltaTime is used because deltaTime becomes zero while timeScale is 0, which
            // would stop this countdown.
            DeactivateTimer += Time.unscaledDeltaTime;
            // Acts only while still paused, meaning the popup has not been answered.
            if (DeactivateTimer >= DeactivateThreshold && Time.timeScale == 0)
            {
                // inactiveCount is 0 after Startx, so the first two timeouts restart the level and
                // the third exits the game.
                if (inactiveCount == 2)
                {
                    CancelInvoke();
                    InactivityTimer = 0;
                    DeactivateTimer = 0;
                    ResetElements();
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
                    inactiveCount++;
                    Time.timeScale = 1;
                }
            }
        }
        // Response time for the current prompt; UpdateText zeroes it.
        mTime += Time.deltaTime;

        // The timer runs only from the first prompt of a round until the round ends.
        if (IsGameStarted && counterTimer < GameSessionTime)
        {
            
            counterTimer += Time.deltaTime;
            if (counterTimer > (int)counterTimer)
            {
                // Whole seconds left, taken from the integer parts. With GameSessionTime 60 and
                // counterTimer 47.3, this is 13 and the label reads "00:13"; at counterTimer 52.8
                // it is 8 and the label reads "00:08".
                int timeLeft = (int)GameSessionTime - (int)counterTimer;
                if (timeLeft > 9)
                {
                    TimerLabel.text = "00:" + timeLeft.ToString();
                }
                else
                {
                    TimerLabel.text = "00:0" + timeLeft.ToString();
                }
                // In the first second counterTimer truncates to 0, so timeLeft is 60, and this
                // replaces "00:60" with "01:00".
                if (timeLeft >= 60)
                {
                    TimerLabel.text = "01:00";
                }
            }
        }
        else if (!IsGameFinished && counterTimer >= GameSessionTime)
        {
            // Keeps HandleGameEnd from running again on later frames until OnContinue1Pressed or
            // OnContinuePressed clears it for a new round.
            IsGameFinished = true;

            HandleGameEnd();

        }
    }
    public void Initialize()
    {
        ShowOverlay();
    }
    /// <summary>
    /// Handles the four answer buttons, identified by their GameObject names. Taps are ignored in
    /// the last 0.2 s of a round, after the round ends, until the next prompt has been shown, and
    /// when no prompt is on screen. A valid tap first updates the run of identical taps, then is
    /// judged by the current level's mapping.
    /// </summary>
    public void OnAnyButtonPressed(GameObject Sender)
    {
        // Any press counts as activity, even one that is then ignored.
        InactivityTimer = 0;
        if (counterTimer >= GameSessionTime-0.2f)
        {
            return;
        }
        if (IsGameFinished)
        {
            return;
        }
        if (!canTap)
        {
            return;
        }
        if (CenterText.text==string.Empty)
        {
            return;
        }
        // The counter rises on each press of the same button as the previous one and drops to zero
        // on a change. A sender name outside the four leaves it untouched.
        if (Sender.name == "Up")
        {
            if (currentTap == Tap.UP)
            {
                currentTapCount++;
            }
            else
            {
                currentTapCount = 0;
            }
            currentTap = Tap.UP;
        }
        else if (Sender.name == "Down")
        {
            if (currentTap == Tap.DOWN)
            {
                currentTapCount++;
            }
            else
            {
                currentTapCount = 0;
            }
            currentTap = Tap.DOWN;
        }
        else if (Sender.name == "Left")
        {
            if (currentTap == Tap.LEFT)
            {
                currentTapCount++;
            }
            else
            {
                currentTapCount = 0;
            }
            currentTap = Tap.LEFT;
        }
        else if (Sender.name == "Right")
        {
            if (currentTap == Tap.RIGHT)
            {
                currentTapCount++;
            }
            else
            {
                currentTapCount = 0;
            }
            currentTap = Tap.RIGHT;
        }
        // With MaxConsecutiveTapCount 7, this trips on the ninth identical press in a row, when
        // the counter reaches 8. The method returns before judging, so that tap is not recorded
        // and canTap stays true.
        if (currentTapCount > MaxConsecutiveTapCount)
        {
            if (attemptCount == 0)
            {
                PopupManager.inst.ShowMessageOnly("Consecutive single taps detected!\nRestarting level..");
                PopupManager.inst.OnNoPressed = null;
                // Invoke waits two seconds so the message can be read before RestartLevel or
                // EndGame runs.
                Invoke("RestartLevel", 2);
                attemptCount++;
            }
            else
            {
                PopupManager.inst.ShowMessageOnly("Consecutive single taps detected!\nExiting now..");
                Invoke("EndGame", 2);
            }
            return;
        }

        // Level one: the correct button is the word shown.
        if (currentLevel == Level.ONE)
        {
            if (Sender.name == CenterText.text)
            {
                Debug.Log("Correct Answer");
                CenterText.color = Color.green;
                correctCount++;
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
                // Each answer is recorded in three places: the all-game list, the per-level list
                // and ServiceCall step data. The score label shows the per-level correct count.
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                scoreLabel.text = stepTimeCorrect_level.Count.ToString();

                ServiceCall.AddStepData(true, (mTime));
            }

            else
            {
                Debug.Log("Incorrect Answer");
                CenterText.color = Color.red;
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, (mTime));
            }
        }
        else if (currentLevel == Level.TWO)
        {
            // Level two swaps only the vertical directions: Up needs Down, Down needs Up, while
            // Left and Right stay as shown.
            string supposedAnswer = string.Empty;
            if (CenterText.text == "Up")
            {
                supposedAnswer = "Down";
            }
            else if (CenterText.text == "Down")
            {
                supposedAnswer = "Up";
            }
            else if (CenterText.text == "Left")
            {
                supposedAnswer = "Left";
            }
            else if (CenterText.text == "Right")
            {
                supposedAnswer = "Right";
            }
            if (Sender.name == supposedAnswer)
            {
                Debug.Log("Correct Answer");
                CenterText.color = Color.green;
                correctCount++;
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                scoreLabel.text = stepTimeCorrect_level.Count.ToString();
                ServiceCall.AddStepData(true, (mTime));
            }

            else
            {
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
                Debug.Log("Incorrect Answer");
                CenterText.color = Color.red;
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, (mTime));
            }
        }
        else if (currentLevel == Level.THREE)
        {
            // Level three reverses both axes: Up needs Down, Down needs Up, Left needs Right and
            // Right needs Left.
            string supposedAnswer = string.Empty;
            if (CenterText.text == "Up")
            {
                supposedAnswer = "Down";
            }
            else if (CenterText.text == "Down")
            {
                supposedAnswer = "Up";
            }
            else if (CenterText.text == "Left")
            {
                supposedAnswer = "Right";
            }
            else if (CenterText.text == "Right")
            {
                supposedAnswer = "Left";
            }
            if (Sender.name == supposedAnswer)
            {
                Debug.Log("Correct Answer");
                CenterText.color = Color.green;
                correctCount++;
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                scoreLabel.text = stepTimeCorrect_level.Count.ToString();
                ServiceCall.AddStepData(true, (mTime));
            }

            else
            {
                Debug.Log("Incorrect Answer");
                CenterText.color = Color.red;
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, (mTime));
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
            }
        }
        else if (currentLevel == Level.FOUR)
        {
            // Level four keeps Up but rotates the others: Down needs Right, Left needs Down and
            // Right needs Left. These match the labels ShowOverlay puts on the four overlay slots.
            string supposedAnswer = string.Empty;
            if (CenterText.text == "Up")
            {
                supposedAnswer = "Up";
            }
            else if (CenterText.text == "Down")
            {
                supposedAnswer = "Right";
            }
            else if (CenterText.text == "Left")
            {
                supposedAnswer = "Down";
            }
            else if (CenterText.text == "Right")
            {
                supposedAnswer = "Left";
            }
            if (Sender.name == supposedAnswer)
            {
                Debug.Log("Correct Answer");
                CenterText.color = Color.green;
                correctCount++;
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                scoreLabel.text = stepTimeCorrect_level.Count.ToString();
                ServiceCall.AddStepData(true, (mTime));
            }

            else
            {
                Debug.Log("Incorrect Answer");
                CenterText.color = Color.red;
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, (mTime));
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
            }
        }

        // The answered prompt fades out now and the next appears after 0.7 s. canTap stays false
        // in between, so a second tap on the same prompt is dropped.
        StartCenterLabelAnimation();
        Invoke("UpdateText", 0.7f);
        canTap = false;
    }
    /// <summary>
    /// Stops the round without leaving the level. It clears the started flag, the timer, pending
    /// Invokes and the prompt, and refreshes the level label. It then fades out the centre text,
    /// timer panel and design panel, and clears the server step data.
    /// </summary>
    private void ResetElements()
    {
        IsGameStarted = false;
        counterTimer = 0;
        UIController.IsPlayingGame = false;
        CancelInvoke();
        if (currentLevel == Level.TWO)
        {
            LEVELLABEL.text = "Level 2";
        }
        else if (currentLevel == Level.THREE)
        {
            LEVELLABEL.text = "Level 3";
        }
        else if (currentLevel == Level.FOUR)
        {
            LEVELLABEL.text = "Level 4";
        }
        correctCount = 0;
        currentValue = string.Empty;
        CenterText.text = string.Empty;
        CenterText.alpha = 0f;
        TweenAlpha ta1 = CenterText.GetComponent<TweenAlpha>();
        // Each fade starts only from a visible widget, so an element that is already hidden is not
        // replayed from a stale start value.
        if (ta1.GetComponent<UIWidget>().alpha != 0)
        {
            ta1.from = ta1.GetComponent<UIWidget>().alpha;
            ta1.to = 0;
            ta1.ResetToBeginning();
            ta1.Play();
        }
        TweenAlpha ta2 = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
        if (ta2.GetComponent<UIWidget>().alpha != 0)
        {
            ta2.from = ta2.GetComponent<UIWidget>().alpha;
            ta2.to = 0;
            ta2.ResetToBeginning();
            ta2.Play();

        }
        TweenAlpha ta3 = designAlpha.GetComponent<TweenAlpha>();
        if (ta3.GetComponent<UIWidget>().alpha != 0)
        {
            ta3.from = ta3.GetComponent<UIWidget>().alpha;
            ta3.to = 0;
            ta3.ResetToBeginning();
            ta3.Play();

        }
        ServiceCall.ClearStepData();
    }
    /// <summary>
    /// Replays the current level from its overlay and drops everything that level recorded, while
    /// keeping earlier levels' times.
    /// </summary>
    private void RestartLevel()
    {
        ResetElements();
        // All four branches call ShowOverlay, which picks the arrows from currentLevel itself.
        if (currentLevel == Level.ONE)
        {
            ShowOverlay();
        }
        else if (currentLevel == Level.TWO)
        {
            ShowOverlay();
        }
        else if (currentLevel == Level.THREE)
        {
            ShowOverlay();
        }
        else if (currentLevel == Level.FOUR)
        {
            ShowOverlay();
        }
        PopupManager.inst.OnmNoPressed();

        // Without this reset, the run that triggered the restart would carry over into the new
        // attempt.
        currentTapCount = 0;

        // Removes this level's entries, which are the last ones in the all-game list. The index
        // stays fixed because each removal shortens the list: with 10 times of which 3 belong to
        // the level, the loop removes index 7 three times, leaving the first 7.
        for (int i = 0; i < stepTimeCorrect_level.Count; i++)
        {
            int index = stepTimeCorrect.Count - stepTimeCorrect_level.Count + i;
            try
            {
                stepTimeCorrect.RemoveAt(index);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        for (int i = 0; i < stepTimeInCorrect_level.Count; i++)
        {
            int index = stepTimeInCorrect.Count - stepTimeInCorrect_level.Count + i;
            try
            {
                stepTimeInCorrect.RemoveAt(index);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
        // The level lists are cleared only after both loops, because their counts drive those
        // loops.
        stepTimeCorrect_level.Clear();
        stepTimeInCorrect_level.Clear();
        scoreLabel.text = stepTimeCorrect_level.Count.ToString();
    }
    /// <summary>
    /// Leaves the game after the repeated-tap rule fires a second time, discarding all recorded
    /// times and restoring normal time.
    /// </summary>
    private void EndGame()
    {
        CancelInvoke();
        ResetElements();
        stepTimeCorrect.Clear();
        stepTimeInCorrect.Clear();
        stepTimeCorrect_level.Clear();
        stepTimeInCorrect_level.Clear();
        GameController.instance.ExitGame();
        Time.timeScale = 1;
        PopupManager.inst.OnmNoPressed();
    }
    /// <summary>
    /// Scheduled by DisableOverlay near the end of the round; every CancelInvoke in this class
    /// cancels it.
    /// </summary>
    private void PlayTickSound()
    {
        AudioHandler.instance.PlayAudio(AudioHandler.instance.ClockTick);
    }
    /// <summary>
    /// Holds Callback behind a connection prompt. After OK, the connection is tested; success
    /// restores time and runs Callback, and failure offers Retry or Exit. Retry tests once more
    /// and, on a second failure, leaves the game just as Exit does, so the player gets two chances.
    /// </summary>
    void CheckExplicitCall(Action Callback)
    {
        PopupManager.inst.ShowPopupWithSingleOption("Please check your internet connection! Press ok when done",
         () =>
        {
            ServiceCall.instance.checkConnection((result0) =>
            {
                if (result0)
                {
                    Time.timeScale = 1;
                    if (Callback != null)
                        Callback();
                }
                else
                {
                    PopupManager.inst.ShowPopupWithOptionsWithCustomButtons("Internet connection required."
                        , "Retry", "Exit",
                        () =>
                        {
                            ServiceCall.instance.checkConnection((result1) =>
                            {
                                if (result1)
                                {
                                    Time.timeScale = 1;
                                    if (Callback != null)
                                        Callback();
                                }
                                else
                                {
                                    PopupManager.inst.ShowMessageOnly("Internet connection could not be established. Exiting..", true);
                                    PopupManager.inst.OnYesPressed = null;
                                    PopupManager.inst.OnNoPressed = null;
                                    CancelInvoke();
                                    InactivityTimer = 0;
                                    DeactivateTimer = 0;
                                    ResetElements();
                                    // Set directly rather than tweened, so the overlay is gone
                                    // before ExitGame runs.
                                    OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0;
                                    scoreLabel.text = "0";
                                    correctCount = 0;
                                    Time.timeScale = 1;
                                    GameController.instance.ExitGame();
                                }
                            });
                        }, () =>
                        {
                            CancelInvoke();
                            InactivityTimer = 0;
                            DeactivateTimer = 0;
                            ResetElements();
                            OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0;
                            scoreLabel.text = "0";
                            correctCount = 0;
                            Time.timeScale = 1;
                            GameController.instance.ExitGame();
                        });
                }
            });
        });
    }
    /// <summary>
    /// Runs 0.5 s after a level-end screen closes. Online, any queued server calls are flushed.
    /// Offline, the same OK, Retry and Exit prompts as CheckExplicitCall lead either to flushing
    /// the queue or to leaving the game.
    /// </summary>
    void CheckSyncronization()
    {
        ServiceCall.instance.checkConnection((result) =>
        {
            if (!result)
            {
                PopupManager.inst.ShowPopupWithSingleOption("Please check your internet connection! Press ok when done",
        () =>
        {
            ServiceCall.instance.checkConnection((result0) =>
            {
                if (result0)
                {
                    Time.timeScale = 1;
                    ServiceCall.instance.ExecutePendingCallsExplicitly();
                }
                else
                {
                    PopupManager.inst.ShowPopupWithOptionsWithCustomButtons("Internet connection required. Game data will be lost!"
                        , "Retry", "Exit",
                        () =>
                        {
                            ServiceCall.instance.checkConnection((result1) =>
                            {
                                if (result1)
                                {
                                    Time.timeScale = 1;
                                    ServiceCall.instance.ExecutePendingCallsExplicitly();
                                }
                                else
                                {
                                    PopupManager.inst.ShowMessageOnly("Game data lost. Exiting..", true);
                                    PopupManager.inst.OnYesPressed = null;
                                    PopupManager.inst.OnNoPressed = null;
                                    CancelInvoke();
                                    InactivityTimer = 0;
                                    DeactivateTimer = 0;
                                    ResetElements();
                                    OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0;
                                    scoreLabel.text = "0";
                                    correctCount = 0;
                                    Time.timeScale = 1;
                                    GameController.instance.ExitGame();
                                }
                            });
                        }, () =>
                        {
                            PopupManager.inst.ShowMessageOnly("Game data lost. Exiting..", true);
                            CancelInvoke();
                            InactivityTimer = 0;
                            DeactivateTimer = 0;
                            ResetElements();
                            OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0;
                            scoreLabel.text = "0";
                            correctCount = 0;
                            Time.timeScale = 1;
                            GameController.instance.ExitGame();
                        });
                }
            });
        });

            }
            else
            {
                if (ServiceCall.instance.HasPendingCalls())
                    ServiceCall.instance.ExecutePendingCallsExplicitly();
            }

            // Runs as soon as the first check returns, in either branch, without waiting for any
            // popup answer.
            if (ServiceCall.instance.HasStepData())
                ServiceCall.ClearStepData();
        });
    }
    /// <summary>
    /// Closes a round when the timer expires. It resets the round counters, decides clearing from
    /// the per-level correct count, unlocks the next level, and computes the displayed score. Score
    /// and step data are submitted only for a cleared level. It then fades the play widgets and
    /// hands over to LevelEndManager, behind a "well tried" popup when the level was not cleared.
    /// </summary>
    private void HandleGameEnd()
    {
        IsGameStarted =false;
        counterTimer = 0;
         // The repeated-tap and inactivity allowances start fresh with each round.
         attemptCount=0;
         inactiveCount = 0;
        CancelInvoke();
        Debug.LogError(stepTimeCorrect_level.Count + "::::::::" + MinimumScoreToClear);
        // Clearing needs at least MinimumScoreToClear correct taps; with the default of 10, 10
        // clears and 9 does not.
        if (stepTimeCorrect_level.Count >= MinimumScoreToClear)
        {
            HasClearedTheLevel = true;
        }
        else
        {
            HasClearedTheLevel = false;

        }
        if (HasClearedTheLevel)
        {
            // Level four unlocks its own number since it is the last; the others unlock the next
            // number.
            LevelManager.instance.UnlockLevel(currentGameID, currentLevel==Level.FOUR? (int)currentLevel:(int)currentLevel+1);
        }

        UIController.IsPlayingGame = false;
        int mScore = 0;
        bool IsGreen = false;
        int correctClicks = 0;
            // The score is based on the correct steps counted by ServiceCall, not on the local
            // lists.
            correctClicks = ServiceCall.GetCorrectStepDataScore();

        Debug.LogError("Correct clicks: " + correctClicks);
        // Above the stored average for this level, every extra correct tap counts double and the
        // result is marked green: an average of 12 with 15 correct gives 12 + 3 × 2 = 18. At or
        // below the average, the score is the raw count.
        if (correctClicks > GameController.GameAverage[1][(int)currentLevel - 1])
        {
            int scoreDiff = correctClicks - GameController.GameAverage[1][(int)currentLevel - 1];
            mScore = GameController.GameAverage[1][(int)currentLevel - 1] + (scoreDiff * 2);
            IsGreen = true;
        }
        else
        {

            mScore = correctClicks;
        }
        if (HasClearedTheLevel)
        {
            try
            {
                // Only a cleared level is sent to the server. For a cleared level, the per-level
                // lists are emptied here in the AddScore result handler, not in the level-end
                // callback below.
                ServiceCall.AddScore(currentGameID, (int)currentLevel, mScore,
                                    UniqueID
                    , (result) =>
            {
                Debug.Log(result);
                stepTimeCorrect_level.Clear();
                 stepTimeInCorrect_level.Clear();
                if (result.Contains("An error has occurred") || result.Contains("exceptionMessage") || result.Contains("GameAlreadyRegisteredException"))
                {
                    Debug.Log("error occured while adding score!!");
                }
                else
                {
                    Debug.Log("registered successfully");
                }
            });
                try
                {
                    // Step scores are sent separately, and the step data is cleared when that
                    // result arrives.
                    ServiceCall.AddStepScore(
                        currentGameID
                        , (int)currentLevel
                        ,
                        UniqueID
                        ,
                        (result) =>
                        {
                            Debug.Log(result);
                            ServiceCall.ClearStepData();
                        }
                    );
                }
                catch (Exception e) { Debug.LogError(e.Message); }
            }
            catch (Exception e) { Debug.LogError(e.Message); }
        }

        // The centre text fades from its current alpha, while the timer and design panels always
        // fade from fully visible.
        TweenAlpha ta = CenterText.GetComponent<TweenAlpha>();
        ta.from = ta.GetComponent<UIWidget>().alpha;
        ta.to = 0;
        ta.ResetToBeginning();
        ta.Play();

        TweenAlpha ta2 = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
        ta2.from = 1;
        ta2.to = 0;
        ta2.ResetToBeginning();
        ta2.Play();

        TweenAlpha ta3 = designAlpha.GetComponent<TweenAlpha>();
        ta3.from = 1;
        ta3.to = 0;
        ta3.ResetToBeginning();
        ta3.Play();

        if (!HasClearedTheLevel)
        {
            // The counts are copied now, before the popup, and passed to the level-end screen once
            // the popup is closed.
            int cscore = stepTimeCorrect_level.Count;
            int icorrect = stepTimeInCorrect_level.Count;
             PopupManager.inst.ShowPopupWithSingleOption("Well tried! But you need to score atleast " + MinimumScoreToClear.ToString() + " to clear this level", () =>
             {
                 LevelEndManager.instance.UpdateLevelEnd(
                     currentGameID
                     , (int)currentLevel
                     , cscore
                     , icorrect
                     , mScore
                     , HasClearedTheLevel
                     , IsGreen, () =>
                 {

                     if (HasClearedTheLevel)
                     {
                         currentLevel = currentLevel + 1;
                     }
                     stepTimeCorrect_level.Clear();
                     stepTimeInCorrect_level.Clear();
                     ServiceCall.ClearStepData();
                     if (currentLevel == Level.TWO)
                     {
                         LEVELLABEL.text = "Level 2";
                     }
                     else if (currentLevel == Level.THREE)
                     {
                         LEVELLABEL.text = "Level 3";
                     }
                     else if (currentLevel == Level.FOUR)
                     {
                         LEVELLABEL.text = "Level 4";
                     }
                     correctCount = 0;
                     currentValue = string.Empty;
                     CenterText.text = string.Empty;
                     CenterText.alpha = 0f;
                     // An uncleared level shows its overlay again for a new attempt.
                     if (currentLevel == Level.ONE || currentLevel == Level.TWO)
                     {
                         ShowOverlay();
                         try
                         {
                             UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Which Way",  (long)currentLevel -1);
                         }
                         catch (Exception) { }
                     }
                     else if (currentLevel == Level.THREE)
                     {
                         ShowOverlay();
                         try
                         {
                             UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Which Way",  (long)currentLevel - 1);
                         }
                         catch (Exception) { }
                     }
                     else if (currentLevel == Level.FOUR)
                     {
                         ShowOverlay();
                         try
                         {
                             UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Which Way",  (long)currentLevel - 1);
                         }
                         catch (Exception) { }
                     }
                     else
                     {
                         ShowGameOver();
                         try
                         {
                             UIController.instance.GoogleTracking.LogEvent("Game", "End Playing", "Which Way", 1);
                         }
                         catch (Exception) { }
                     }
                     // Scheduled with Invoke, so a CancelInvoke in the next half second drops it,
                     // and it is delayed while timeScale is 0.
                     Invoke("CheckSyncronization", 0.5f);
                 });
    });
         }
         else
         {
             LevelEndManager.instance.UpdateLevelEnd(
                     currentGameID
                     , (int)currentLevel
                     , stepTimeCorrect_level.Count
                     , stepTimeInCorrect_level.Count
                     , mScore
                     , HasClearedTheLevel
                     , IsGreen, () =>
                     {
                         // Advancing from FOUR gives END, which the final else turns into the
                         // game-over screen.
                         if (HasClearedTheLevel)
                         {
                             currentLevel = currentLevel + 1;
                         }
                         if (currentLevel == Level.TWO)
                         {
                             LEVELLABEL.text = "Level 2";
                         }
                         else if (currentLevel == Level.THREE)
                         {
                             LEVELLABEL.text = "Level 3";
                         }
                         else if (currentLevel == Level.FOUR)
                         {
                             LEVELLABEL.text = "Level 4";
                         }
                         correctCount = 0;
                         currentValue = string.Empty;
                         CenterText.text = string.Empty;
                         CenterText.alpha = 0f;

                         // Level ONE is not listed because a cleared level always advances past
                         // it.
                         if (currentLevel == Level.TWO)
                         {
                             ShowOverlay();
                             try
                             {
                                 UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Which Way", (long)currentLevel - 1);
                             }
                             catch (Exception) { }
                         }
                         else if (currentLevel == Level.THREE)
                         {
                             ShowOverlay();
                             try
                             {
                                 UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Which Way", (long)currentLevel - 1);
                             }
                             catch (Exception) { }
                         }
                         else if (currentLevel == Level.FOUR)
                         {
                             ShowOverlay();
                             try
                             {
                                 UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Which Way", (long)currentLevel - 1);
                             }
                             catch (Exception) { }
                         }
                         else
                         {
                             ShowGameOver();
                             try
                             {
                                 UIController.instance.GoogleTracking.LogEvent("Game", "End Playing", "Which Way", 1);
                             }
                             catch (Exception) { }
                         }
                         Invoke("CheckSyncronization", 0.5f);
                     });
         }
        // The live score label is zeroed at once, while the level-end screen receives the counts
        // passed above.
        scoreLabel.text = "0";
    }
    void OnGUI1()
    {
        if (GUI.Button(new Rect(0, 0, 100, 100), "Exit"))
        {
            CancelInvoke();
            ResetElements();
            GameController.instance.ExitGame();
        }
    }
    /// <summary>
    /// Summarises the whole session. avgTime is the mean response time of correct answers only,
    /// computed before the incorrect times are added to the total. With correct times 1.0, 2.0 and
    /// 3.0 and one incorrect 4.0, avgTime is 2.0 and totalTimeTaken is 10.0.
    /// </summary>
    void ShowGameOver()
    {
        float totalTimeTaken = 0;
        float avgTime = 0;
        for (int i = 0; i < stepTimeCorrect.Count; i++)
        {
            totalTimeTaken += stepTimeCorrect[i];
        }
        avgTime = totalTimeTaken / stepTimeCorrect.Count;
        for (int i = 0; i < stepTimeInCorrect.Count; i++)
        {
            totalTimeTaken += stepTimeInCorrect[i];

        }

        UniqueID = string.Empty;
        GameController.instance.ShowGameOverWhichWay(totalTimeTaken, stepTimeCorrect.Count, stepTimeInCorrect.Count, avgTime);
    }

    /// <summary>
    /// Fades the centre prompt from full to zero after a tap, unless the round has ended.
    /// </summary>
    private void StartCenterLabelAnimation()
    {
        if (IsGameFinished)
        {
            return;
        }
        TweenAlpha ta = CenterText.GetComponent<TweenAlpha>();
        ta.from = 1;
        ta.to = 0;
        ta.ResetToBeginning();
        ta.Play();
    }
    /// <summary>
    /// Fills the four overlay slots with the arrow sprite and word each direction maps to on this
    /// level. It then fades in the first instruction screen with the second hidden and plays the
    /// level-up sound. Nothing happens for END.
    /// </summary>
    private void ShowOverlay()
    {
        if (currentLevel == Level.END)
        {
            return;
        }
        if (currentLevel == Level.ONE)
        {
            OverlayUp.spriteName = "Up_arrow";
            OverlayDown.spriteName = "Down_arrow";
            OverlayLeft.spriteName = "Left_arrow";
            OverlayRight.spriteName = "Right_arrow";
            OverlayUpText.text = "Up";
            OverlayDownText.text = "Down";
            OverlayLeftText.text = "Left";
            OverlayRightText.text = "Right";
            Indicator.text = "Level 1";
        }
        else if (currentLevel == Level.TWO)
        {
            OverlayUp.spriteName = "Down_arrow";
            OverlayDown.spriteName = "Up_arrow";
            OverlayLeft.spriteName = "Left_arrow";
            OverlayRight.spriteName = "Right_arrow";
            OverlayUpText.text = "Down";
            OverlayDownText.text = "Up";
            OverlayLeftText.text = "Left";
            OverlayRightText.text = "Right";
            Indicator.text = "Level 2";
        }
        else if (currentLevel == Level.THREE)
        {
            OverlayUp.spriteName = "Down_arrow";
            OverlayDown.spriteName = "Up_arrow";
            OverlayLeft.spriteName = "Right_arrow";
            OverlayRight.spriteName = "Left_arrow";
            OverlayUpText.text = "Down";
            OverlayDownText.text = "Up";
            OverlayLeftText.text = "Right";
            OverlayRightText.text = "Left";
            Indicator.text = "Level 3";
        }
        else if (currentLevel == Level.FOUR)
        {
            OverlayUp.spriteName = "Up_arrow";
            OverlayDown.spriteName = "Right_arrow";
            OverlayLeft.spriteName = "Down_arrow";
            OverlayRight.spriteName = "Left_arrow";
            OverlayUpText.text = "Up";
            OverlayDownText.text = "Right";
            OverlayLeftText.text = "Down";
            OverlayRightText.text = "Left";
            Indicator.text = "Level 4";
        }
        // The Up sprite's scale is read before MakePixelPerfect and written onto all four
        // afterwards, so they end at one shared scale whatever the new sprites' native sizes.
        Vector3 v = OverlayUp.transform.localScale;
        OverlayUp.MakePixelPerfect();
        OverlayDown.MakePixelPerfect();
        OverlayLeft.MakePixelPerfect();
        OverlayRight.MakePixelPerfect();
        OverlayUp.transform.localScale = v;
        OverlayLeft.transform.localScale = v;
        OverlayRight.transform.localScale = v;
        OverlayDown.transform.localScale = v;

        Debug.Log("Showing Overlay");
        // Screen two is made invisible and disabled, so the sequence always starts on screen one.
        OverlayIngameScreen2.GetComponent<UIWidget>().alpha = 0;
        OverlayIngameScreen2.gameObject.SetActive(false);
        OverlayIngameScreen1.gameObject.SetActive(true);
        OverlayIngameScreen1.from = 0;
        OverlayIngameScreen1.to = 1;

        OverlayIngameScreen1.ResetToBeginning();
        OverlayIngameScreen1.duration = 0.4f;
        OverlayIngameScreen1.Play();
        OverlayInGameAlpha.from = 0f;
        OverlayInGameAlpha.to = 1;
        OverlayInGameAlpha.duration = 0.7f;

        OverlayInGameAlpha.ResetToBeginning();
        OverlayInGameAlpha.Play();

        AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);
    }
    /// <summary>
    /// Starts play after the player confirms: it fades out the overlay, fades in the timer panel,
    /// shows the first prompt after 0.7 s and schedules the tick sound. With GameSessionTime 60,
    /// the tick is due at 0.7 + 55 = 55.7 s. The clock starts when that first prompt appears, so
    /// this is five seconds before time runs out.
    /// </summary>
    private void DisableOverlay()
    {
        OverlayInGameAlpha.from = 1;
        OverlayInGameAlpha.to = 0;
        OverlayInGameAlpha.ResetToBeginning();
        OverlayInGameAlpha.Play();
        isContinuePressed = false;
        TweenAlpha ta = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
        ta.from = 0;
        ta.to = 1;
        ta.ResetToBeginning();
        ta.Play();
        Invoke("UpdateText", 0.7f);
        Invoke("PlayTickSound", 0.7f + (GameSessionTime - 5));
    }
    /// <summary>
    /// Fades screen one out over 0.4 s and opens screen two once that fade has finished.
    /// </summary>
    public void OnContinue1Pressed()
    {
        if (isContinuePressed)
        {
            return;
        }
        // Clearing this lets UpdateText and StartCenterLabelAnimation run again in the new round.
        IsGameFinished = false;
        isContinuePressed = true;
        InactivityTimer = 0;
        OverlayIngameScreen1.from = 1;
        OverlayIngameScreen1.to = 0;
        OverlayIngameScreen1.ResetToBeginning();
        OverlayIngameScreen1.duration = 0.4f;
        OverlayIngameScreen1.Play();
        Invoke("ShowSecondOverlay", 0.4f);
    }
    private void ShowSecondOverlay()
    {
        OverlayIngameScreen1.gameObject.SetActive(false);
        OverlayIngameScreen2.gameObject.SetActive(true);
        OverlayIngameScreen2.from = 0;
        OverlayIngameScreen2.to = 1;
        OverlayIngameScreen2.ResetToBeginning();
        OverlayIngameScreen2.duration = 0.4f;
        OverlayIngameScreen2.Play();
        isContinuePressed = false;
    }
    /// <summary>
    /// Asks for confirmation. Yes starts the round and fades in the design panel; No only
    /// re-enables the button.
    /// </summary>
    public void OnContinuePressed()
    {

        if (isContinuePressed)
        {
            return;
        }
        IsGameFinished = false;
        isContinuePressed = true;
        InactivityTimer = 0;
        PopupManager.inst.ShowPopupWithOptions("Have you understood?", () =>
        {
            DisableOverlay();
            TweenAlpha ta = designAlpha.GetComponent<TweenAlpha>();
            ta.from = 0;
            ta.to = 1;
            ta.ResetToBeginning();
            ta.Play();
            UIController.IsPlayingGame = true;
        }, () =>
        {
            isContinuePressed = false;
        });

    }
    /// <summary>
    /// Shows the next prompt and opens it for one tap. The first call of a round also sets
    /// IsGameStarted, which starts the countdown in Update.
    /// </summary>
    private void UpdateText()
    {
        if (IsGameFinished)
        {
            return;
        }
        canTap = true;
        mTime = 0;
        IsGameStarted = true;
        InactivityTimer = 0;
        // Orange marks an unanswered prompt; OnAnyButtonPressed turns it green or red.
        CenterText.color = new Color32(249, 150, 31, 255);
        CenterText.alpha = 1f;
        CenterText.transform.localScale = initScaleLabel;
        Debug.Log(CenterText.transform.localScale);
        (CenterText.GetComponent<TweenScale>()).ResetToBeginning();
        (CenterText.GetComponent<TweenScale>()).Play();
        // Redraws until the word differs from the previous prompt. After ResetElements or a
        // level-end callback, both CenterText.text and currentValue are empty, so the loop runs at
        // least once.
        while (CenterText.text == currentValue)
        {
            if (currentLevel != Level.TWO)
            {
                CenterText.text = Values[UnityEngine.Random.Range(0, Values.Length)];
            }
            else
            {
                // Level two draws from a weighted table: Up and Down 3 in 10 each, Left and Right
                // 2 in 10 each, before the repeat rule removes the previous word.
                int[] Dist = new int[] { 0, 0, 0, 1, 1, 1, 2, 2, 3, 3 };
                int ind = UnityEngine.Random.Range(0, Dist.Length);
                CenterText.text = Values[Dist[ind]];
            }

        }
        currentValue = CenterText.text;
    }
    /// <summary>
    /// UTC moment the application was last paused.
    /// </summary>
    DateTime currTime;
    /// <summary>
    /// Unity calls this with true when the app is paused and false when it resumes. A pause of ten
    /// minutes or more ends the game instead of resuming it.
    /// </summary>
    void OnApplicationPause(bool Status)
    {
        if (Status)
        {
            currTime = DateTime.UtcNow;
        }
        else
        {

            TimeSpan timeDiff = DateTime.UtcNow.Subtract(currTime);
            Debug.Log("Was offline for " + timeDiff);
            if (timeDiff.TotalMinutes >= 10)
            {
                CancelInvoke();
                ResetElements();
                GameController.instance.ExitGame();
            }
        }
    }
}
