/*
 * Runs a timed matching game: each round a name goes into a heading label and a sprite into a
 * frame, and the player presses one button if they match and the other if not. Startx prepares a
 * level and opens a step-data session through ServiceCall; pressing Continue runs DisableOverlay,
 * then ShowDesign, then ShowData, and each tap handler scores the answer and calls HideData, which
 * schedules the next ShowData. Update drives the level clock (GameSessionTime) and the inactivity
 * popup, and calls HandleGameEnd once when time runs out. HandleGameEnd submits scores, then
 * repeats the level, moves to the next one, or finishes through PerformGameOver. The timers,
 * step-time lists and the IsGameStarted, IsGameFinished and canTap flags are shared by all of
 * these; ResetElements, RestartLevel and the level-end callbacks reset them, usually together with
 * CancelInvoke to drop pending Invoke calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// As a MonoBehaviour it receives Update and OnApplicationPause from Unity, and its string-based
/// Invoke and CancelInvoke calls act only on this component.
/// </summary>
public class SpotMeGame : MonoBehaviour
{

    /// <summary>
    /// Numbering starts at 1, so (int)currentLevel is the shown level number and also, minus one,
    /// the column read from GameAverage; END (5) is reached only by adding 1 to FOUR after a
    /// cleared level.
    /// </summary>
    public enum Level
    {
        ONE = 1, TWO, THREE, FOUR, END
    }
    /// <summary>
    /// Slots the frame is reparented to: Startx uses slot 0 and ShowData picks a random slot each
    /// round, so the list needs at least one entry.
    /// </summary>
    public List<GameObject> FramePositions;
    public GameObject Frame;
    public GameObject designAlpha;
    public UILabel HeadingLabel;
    /// <summary>
    /// Target scales for the grow tweens in ShowData and the starting scales for the shrink tweens
    /// in HideData.
    /// </summary>
    public Vector3 LabelFullScale;
    public Vector3 FrameFullScale;
    public TweenAlpha mainAlpha;
    /// <summary>
    /// Atlas whose sprite names feed UpdateSpriteList and GetInitialCorrectSprites.
    /// </summary>
    public UIAtlas characters;
    /// <summary>
    /// Filled by GetInitialCorrectSprites and used only to build SequentialList; the names shown on
    /// screen come from targetImageList.
    /// </summary>
    public List<string> CorrectSpriteNames = new List<string>();
    /// <summary>
    /// Atlas names left over after the random picks; both lists are appended to on each pick, and
    /// currentOtherSpriteNames is refilled from OtherSpriteNames whenever ShowData finds it empty.
    /// </summary>
    public List<string> OtherSpriteNames = new List<string>();
    public List<string> currentOtherSpriteNames = new List<string>();

    /// <summary>
    /// Filled by UpdateSpriteList from fixed ranges of atlas indexes; targetImageList is pointed at
    /// one of these four lists.
    /// </summary>
    public List<string> Level1Correct;
    public List<string> Level2Correct;
    public List<string> Level3Correct;
    public List<string> Level4Correct;

    /// <summary>
    /// The pool ShowData draws both heading and frame names from; it refers to one of the
    /// LevelNCorrect lists itself, not a copy.
    /// </summary>
    private List<string> targetImageList = new List<string>();
    /// <summary>
    /// How many names GetInitialCorrectSprites picks for a level: 5, 7, 9 and 11 for levels one to
    /// four.
    /// </summary>
    private int targetCorrectImagesPerLevel = 3;

    /// <summary>
    /// Advanced by one in the level-end callbacks only when the level was cleared; RestartLevel and
    /// ShowOverlay texts are chosen from it.
    /// </summary>
    public Level currentLevel;

    /// <summary>
    /// Entries per picked name in SequentialList, so a level with 5 names builds 5 × 5 = 25
    /// entries.
    /// </summary>
    private int targetCorrectEntriesPerImage = 0;

    /// <summary>
    /// nextCorrectIndex and currentIndex form the cycle that decides which round shows a matching
    /// pair; see UpdateIndexes.
    /// </summary>
    private int nextCorrectIndex = 0;
    private int currentIndex = 0;
    private int actualIndex = 0;
    /// <summary>
    /// Counts correct answers in the current level; the code here only increments, logs and resets
    /// it.
    /// </summary>
    private int correctAnswerCount;
    private List<string> SequentialList = new List<string>();
    /// <summary>
    /// Used only by Shuffle; all other random choices go through UnityEngine.Random.
    /// </summary>
    System.Random rng = new System.Random();

    //Overlay In Game design(Level Up, Game Over) and level design handlers
    public TweenAlpha OverlayAlpha;
    public UILabel wellDone;
    /// <summary>
    /// Fades the between-level overlay that holds the Continue prompt; Update treats alpha 1 as
    /// "overlay showing" and skips the inactivity popup then.
    /// </summary>
    public TweenAlpha OverlayInGameAlpha;
    public UILabel OverlayText;
    /// <summary>
    /// Set once when the clock runs out so HandleGameEnd runs a single time; while set, taps,
    /// ShowData and HideData do nothing until a reset clears it.
    /// </summary>
    private bool IsGameFinished;
    /// <summary>
    /// Set by the first ShowData after Continue; gates both the level clock and the inactivity
    /// check in Update.
    /// </summary>
    private bool IsGameStarted;

    public UILabel TimerLabel;
    /// <summary>
    /// Seconds elapsed in the current level, compared with GameSessionTime to drive the timer label
    /// and the end of the level.
    /// </summary>
    private float counterTimer;
    public float GameSessionTime = 60f;

    /// <summary>
    /// Seconds since the current pair appeared; ShowData zeroes it and each tap stores it as the
    /// response time.
    /// </summary>
    private float mTime;
    /// <summary>
    /// True only after the frame's grow tween has finished, and false again right after an answered
    /// tap, so one pair takes one answer.
    /// </summary>
    private bool canTap;

    /// <summary>
    /// Which button was pressed last; the default value is RIGHT, which counts toward the repeat
    /// check on the very first Right press.
    /// </summary>
    private enum Tap
    {
        RIGHT,
        WRONG
    }


    public UILabel scoreLabel;
    /// <summary>
    /// Response times for the whole session, read by PerformGameOver; RestartLevel removes the
    /// entries of the aborted level from their ends.
    /// </summary>
    private List<float> stepTimeCorrect = new List<float>();
    private List<float> stepTimeInCorrect = new List<float>();

    /// <summary>
    /// Response times for the current level only; their counts decide the score label and whether
    /// the level is cleared.
    /// </summary>
    private List<float> stepTimeCorrect_level = new List<float>();
    private List<float> stepTimeInCorrect_level = new List<float>();

    /// <summary>
    /// Remembers the last heading so ShowData never shows the same name twice in a row.
    /// </summary>
    private string previousSpriteName = string.Empty;
    private string currentSpriteName = string.Empty;

    /// <summary>
    /// Set to 1 in Startx and passed to the score, unlock and level-end services as the game's id.
    /// </summary>
    private int currentGameID = 0;
    private bool firstTime = true;

    //Sync handlers
    private string UniqueID = string.Empty;

    public UILabel LEVELLABEL;

    //Inativity Trigger when child does not touch any buttons...
    public float InactivityThreshold = 15f;
    /// <summary>
    /// Scaled seconds since the last tap or shown pair; it stops growing while Time.timeScale is 0.
    /// </summary>
    private float InactivityTimer = 0.0f;
    /// <summary>
    /// Unscaled seconds the inactivity popup has been waiting for an answer.
    /// </summary>
    private float DeactivateTimer = 0.0f;
    public float DeactivateThreshold = 10f;
    /// <summary>
    /// Number of times the repeated-tap check has restarted the level; a second trip exits instead.
    /// </summary>
    private int attemptCount = 0;
    /// <summary>
    /// Number of automatic restarts after an ignored inactivity popup; once it reaches 2, the next
    /// timeout exits the game.
    /// </summary>
    private int inactiveCount = 0;

    private Tap currentTap;
    /// <summary>
    /// Length of the current run of presses on the same button; a switch of button sets it back to
    /// 0.
    /// </summary>
    private int currentTapCount;
    public int MaxConsecutiveTapCount = 15;
    /// <summary>
    /// Compared with the number of correct answers in the level, so with the default 10, ten
    /// correct answers clear it.
    /// </summary>
    public int MinimumScoreToClear = 10;
    private bool HasClearedTheLevel;

    /// <summary>
    /// Blocks repeated Continue presses; ShowData clears it again for the next overlay.
    /// </summary>
    private bool isContinuePressed;

    /// <summary>
    /// Coroutine that sets up a level from scratch: it drops a pending tick sound, clears the
    /// session step lists, fades the previous overlay out, shows the "Level N" overlay, and waits
    /// for that fade before placing the frame and building the sprite data. It then opens a
    /// step-data session online, or through CheckExplicitCall when offline, and finds the score and
    /// level labels under fixed child paths. Play itself starts only after OnContinuePressed.
    /// </summary>
    public IEnumerator Startx(int levelToLoad = 1)
    {
        CancelInvoke("PlayTickSound");

        stepTimeCorrect.Clear();
        stepTimeInCorrect.Clear();
        // Fading from the overlay's current alpha avoids a jump when it was left half visible.
        OverlayAlpha.from = OverlayAlpha.GetComponent<UIWidget>().alpha;
        OverlayAlpha.to = 0.0f;
        currentTapCount = 0;
        attemptCount = 0;
        inactiveCount = 0;
        OverlayAlpha.ResetToBeginning();
        OverlayAlpha.Play();

        currentLevel = (Level)levelToLoad;
        // ShowOverlay also sets OverlayInGameAlpha.duration to 0.7, so the wait below lasts 0.7
        // seconds.
        ShowOverlay(string.Empty, "Level " + (int)currentLevel);
        // Runs on every call, so each Startx appends another copy of the level ranges to the same
        // lists.
        UpdateSpriteList();
        firstTime = false;
        yield return new WaitForSeconds(OverlayInGameAlpha.duration);
        Frame.transform.parent = FramePositions[0].transform;
        Frame.transform.localPosition = Vector3.zero;
        // Starting at zero scale keeps the frame hidden until ShowData's grow tween.
        Frame.transform.localScale = Vector3.zero;
        CorrectSpriteNames = GetInitialCorrectSprites(5);
        correctAnswerCount = 0;
        targetCorrectImagesPerLevel = 5;
        targetCorrectEntriesPerImage = 5;

        SequentialList = UpdateSequentialList();

        // The first call moves the cycle on from its starting state, so nextCorrectIndex is set at
        // random before the first ShowData.
        UpdateIndexes();
        // Any levelToLoad outside 1–4 leaves targetImageList as it was.
        switch (levelToLoad)
        {
            case 1: targetImageList = Level1Correct; break;
            case 2: targetImageList = Level2Correct; break;
            case 3: targetImageList = Level3Correct; break;
            case 4: targetImageList = Level4Correct; break;
        }

        currentGameID = 1;
        IsGameFinished = false;
        GameController.instance.currentGameID = currentGameID;
        if (ServiceCall.instance.checkConnection())
        {
            ServiceCall.CreateStepData(currentGameID, (result) =>
            {
                Debug.Log(result);
                // The service result arrives with quote characters around it; they are removed
                // before it is stored and shared with ServiceCall.
                UniqueID = result.Replace("\"", string.Empty);
                ServiceCall.currUniqueId = UniqueID;
            });
        }
        else
        {
            // The same registration request, held back until CheckExplicitCall confirms a
            // connection.
            Action mcallBack = () =>
            {
                ServiceCall.CreateStepData(currentGameID, (result) =>
                {
                    Debug.Log(result);
                    UniqueID = result.Replace("\"", string.Empty);
                    ServiceCall.currUniqueId = UniqueID;
                });
            };

            CheckExplicitCall(mcallBack);
        }

        TimerLabel.text = "01:00";
        // FindChild returns the child at the slash-separated path under this object, so the labels
        // depend on that exact hierarchy.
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
        LEVELLABEL.text = "Level " + (int)currentLevel;
        UIController.instance.GoogleTracking.LogEvent("Game", "Start Playing", "Spot Me", (long)currentLevel);
        stepTimeCorrect_level.Clear();
        stepTimeInCorrect_level.Clear();
        scoreLabel.text = "0";
    }

    /// <summary>
    /// Appends fixed atlas index ranges to the four level lists: 0–4 (5 names), 5–11 (7), 9–16 (8)
    /// and 11–22 (12). The level 3 range shares 9–11 with level 2 and the level 4 range shares
    /// 11–16 with level 3. The atlas needs at least 23 sprites for index 22 to exist.
    /// </summary>
    private void UpdateSpriteList()
    {
        BetterList<string> totalSprites = characters.GetListOfSprites();
        for (int i = 0; i < 5; i++)
        {
            Level1Correct.Add(totalSprites[i]);
        }

        for (int i = 5; i < 12; i++)
        {
            Level2Correct.Add(totalSprites[i]);
        }

        for (int i = 9; i < 17; i++)
        {
            Level3Correct.Add(totalSprites[i]);
        }

        for (int i = 11; i < 23; i++)
        {
            Level4Correct.Add(totalSprites[i]);
        }
    }

    //Update during gameplay and game over...
    private void Update()
    {
        InactivityTimer += Time.deltaTime;
        // The popup is offered only while the game runs at normal speed, a level is in play, and
        // at least 15 seconds remain; with GameSessionTime 60 that means before counterTimer
        // reaches 45.
        if (InactivityTimer > InactivityThreshold && Time.timeScale >= 1f && counterTimer < GameSessionTime - 15f && IsGameStarted)
        {
            // While the between-level overlay is fully shown the player is expected to be reading
            // it, so the timer restarts without a popup.
            if (OverlayInGameAlpha.GetComponent<UIWidget>().alpha >= 1.0f)
            {
                InactivityTimer = 0f;
                return;
            }
            // The first action resumes and forgives earlier timeouts by zeroing inactiveCount; the
            // second resets the level and asks GameController to exit after 2 seconds.
            PopupManager.inst.ShowPopupWithOptions("Inactivity Detected, Resume Now?", () =>
            {
                InactivityTimer = 0.0f;
                DeactivateTimer = 0.0f;
                Time.timeScale = 1f;
                inactiveCount = 0;
            },
                () =>
                {
                    CancelInvoke();
                    InactivityTimer = 0.0f;
                    DeactivateTimer = 0.0f;
                    ResetElements();
                    Time.timeScale = 1f;
                    GameController.instance.Invoke("ExitGame", 2f);
                });
            DeactivateTimer = 0.0f;
            // Pausing also keeps this block from running again next frame, because its timeScale
            // test then fails; control falls through to the unscaled countdown below.
            Time.timeScale = 0.0f;
            return;
        }
        if (InactivityTimer > InactivityThreshold)
        {
            // unscaledDeltaTime is used because deltaTime is 0 while timeScale is 0, and
            // DeactivateTimer must keep advancing while the game is paused under the popup.
            DeactivateTimer += Time.unscaledDeltaTime;
            if (DeactivateTimer >= DeactivateThreshold && Time.timeScale == 0.0f)
            {
                // Trace: inactiveCount 0 restarts and becomes 1, 1 restarts and becomes 2, and at
                // 2 the game exits, so the third ignored popup ends the session.
                if (inactiveCount == 2)
                {
                    CancelInvoke();
                    InactivityTimer = 0.0f;
                    DeactivateTimer = 0.0f;
                    ResetElements();
                    Time.timeScale = 1f;
                    GameController.instance.Invoke("ExitGame", 2f);
                    PopupManager.inst.OnmNoPressed();
                }
                else
                {
                    CancelInvoke();
                    InactivityTimer = 0.0f;
                    DeactivateTimer = 0.0f;
                    PopupManager.inst.OnNoPressed = null;
                    // Invoke runs on scaled time, and timeScale is set back to 1 just below, so
                    // RestartLevel fires 2 seconds later.
                    Invoke("RestartLevel", 2f);
                    inactiveCount++;
                    Time.timeScale = 1f;
                }
            }
        }

        mTime += Time.deltaTime;
        if (IsGameStarted && counterTimer < GameSessionTime)
        {
            counterTimer += Time.deltaTime;
            // This is false only when counterTimer is an exact whole number, so the label is
            // rewritten almost every frame.
            if (counterTimer > (int)counterTimer)
            {
                // Remaining whole seconds: with GameSessionTime 60 and counterTimer 12.3, time is
                // 60 − 12 = 48 and the label reads "00:48"; at 7 it reads "00:07".
                var time = (int)GameSessionTime - (int)counterTimer;
                if (time > 9)
                {
                    TimerLabel.text = "00:" + time;
                }
                else
                {
                    TimerLabel.text = "00:0" + time;
                }

                // During the first second time is 60, which would read "00:60", so it is replaced
                // with "01:00".
                if (time >= 60)
                {
                    TimerLabel.text = "01:00";
                }
            }
        }
        else if (!IsGameFinished && counterTimer >= GameSessionTime)
        {
            IsGameFinished = true;
            HandleGameEnd();
        }

    }



    /// <summary>
    /// Moves the round counter and, once it passes the chosen index, starts a new cycle with
    /// nextCorrectIndex drawn from 0–4 (the integer Range excludes 5). Example: with
    /// nextCorrectIndex 3, rounds 0, 1 and 2 show a mismatch, round 3 a match, and the next call
    /// resets to 0 with a new draw. So a match appears once every 1 to 5 rounds.
    /// </summary>
    private void UpdateIndexes()
    {
        currentIndex++;

        if (currentIndex > nextCorrectIndex)
        {
            nextCorrectIndex = UnityEngine.Random.Range(0, 5);
            currentIndex = 0;
        }

    }

    /// <summary>
    /// Picks count distinct names at random from the atlas by removing each pick from a working
    /// copy, then appends every name not picked to both "other" lists. count must not exceed the
    /// number of atlas sprites.
    /// </summary>
    private List<string> GetInitialCorrectSprites(int count)
    {
        List<string> AllSprites = new List<string>();
        List<string> CorrectSprites = new List<string>();
        foreach (var sp in characters.GetListOfSprites())
        {
            AllSprites.Add(sp);
        }

        for (int i = 0; i < count; i++)
        {
            var spriteSelected = AllSprites[UnityEngine.Random.Range(0, AllSprites.Count)];
            AllSprites.Remove(spriteSelected);
            CorrectSprites.Add(spriteSelected);
        }

        foreach (var sp in AllSprites)
        {
            OtherSpriteNames.Add(sp);
            currentOtherSpriteNames.Add(sp);
        }

        return CorrectSprites;
    }
    /// <summary>
    /// Refills the working "other" list from the full leftover list; ShowData calls it when the
    /// working list is empty.
    /// </summary>
    private void UpdateImageList()
    {
        foreach (var sp in OtherSpriteNames)
        {
            currentOtherSpriteNames.Add(sp);
        }
    }

    /// <summary>
    /// Builds a list with each correct sprite repeated, then shuffles it. The repeat counter is
    /// compared with a hard-coded 5, not targetCorrectEntriesPerImage. Example: with 3 sprites and
    /// targetCorrectEntriesPerImage 5, the list has 15 entries, five of each. If the per-image
    /// count were not 5, index would drift out of step with the length.
    /// </summary>
    private List<string> UpdateSequentialList()
    {
        // With 5 names and 5 entries per name this is 25.
        var length = CorrectSpriteNames.Count * targetCorrectEntriesPerImage;
        List<string> list = new List<string>();
        int currentCount = 0;
        int index = 0;
        for (int i = 0; i < length; i++)
        {
            list.Add(CorrectSpriteNames[index]);
            currentCount++;
            if (currentCount == 5)
            {
                currentCount = 0;
                index = index + 1;
            }
        }


        // Shuffle reorders the list in place and returns the same instance.
        return Shuffle(list);
    }

    /// <summary>
    /// Fisher–Yates shuffle: walking n down from the end, each position swaps with a random index
    /// from 0 to n inclusive (Next excludes its upper bound). Example with three entries: position
    /// 2 swaps with any of 0–2, then position 1 with 0 or 1, and the loop stops at n = 1. Lists of
    /// 0 or 1 entries are returned unchanged.
    /// </summary>
    private List<string> Shuffle(List<string> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            string value = list[k];
            list[k] = list[n];
            list[n] = value;
        }

        return list;
    }

    /// <summary>
    /// Scheduled by ShowDesign so the tick plays about five seconds before the level clock runs
    /// out.
    /// </summary>
    private void PlayTickSound()
    {
        AudioHandler.instance.PlayAudio(AudioHandler.instance.ClockTick);
        Debug.LogError("TICKTICK CALLED!!!!!!!!");
    }

    /// <summary>
    /// Shows the next pair. On a match round the heading and the frame get the same newly drawn
    /// name; otherwise the heading gets a new name and the frame an independent draw from
    /// targetImageList, which can still match by chance. The tap handlers compare the actual names,
    /// so such a chance match is scored as a match. The method then grows both widgets, moves the
    /// frame to a random slot, zeroes mTime and enables taps once the frame tween ends.
    /// </summary>
    private void ShowData()
    {
        if (IsGameFinished)
        {
            return;
        }
        // The first call after Continue starts the level clock in Update.
        IsGameStarted = true;
        InactivityTimer = 0f;
        isContinuePressed = false;

        if (shouldShowCorrectImage())
        {
            string spriteToShow = previousSpriteName;

            // Ends only once a name other than the previous one is drawn, so targetImageList needs
            // at least one such name.
            while (spriteToShow == previousSpriteName)
            {
                spriteToShow = targetImageList[UnityEngine.Random.Range(0, targetImageList.Count)];
            }

            HeadingLabel.text = spriteToShow;
            Frame.GetComponentInChildren<UISprite>().spriteName = HeadingLabel.text;

            previousSpriteName = HeadingLabel.text;
        }
        else
        {
            string spriteToShow = previousSpriteName;
            while (spriteToShow == previousSpriteName)
            {
                spriteToShow = targetImageList[UnityEngine.Random.Range(0, targetImageList.Count)];
            }

            HeadingLabel.text = spriteToShow;
            previousSpriteName = HeadingLabel.text;

            if (currentOtherSpriteNames.Count == 0)
            {
                UpdateImageList();
            }
            Frame.GetComponentInChildren<UISprite>().spriteName = targetImageList[UnityEngine.Random.Range(0, targetImageList.Count)];
        }
        // Restarting the tween from zero makes the heading grow in the same way every round.
        TweenScale headingScale = HeadingLabel.GetComponent<TweenScale>();
        headingScale.from = Vector3.zero;
        headingScale.to = LabelFullScale;
        headingScale.ResetToBeginning();
        headingScale.Play();
        Frame.GetComponentInChildren<UISprite>().MakePixelPerfect();
        Frame.transform.parent = FramePositions[UnityEngine.Random.Range(0, FramePositions.Count)].transform;
        Frame.transform.localPosition = Vector3.zero;
        TweenScale frameScale = Frame.GetComponent<TweenScale>();
        frameScale.from = Vector3.zero;
        frameScale.to = FrameFullScale;
        frameScale.ResetToBeginning();
        frameScale.Play();
        mTime = 0f;

        // Taps are refused until the frame has reached full size.
        Invoke("EnableButtonTap", frameScale.duration);
    }

    private void EnableButtonTap()
    {
        canTap = true;
    }

    /// <summary>
    /// Shrinks the heading and frame and brings the next pair in half a second later; it does
    /// nothing once the level has finished.
    /// </summary>
    private void HideData()
    {
        if (IsGameFinished)
        {
            return;
        }
        TweenScale headingScale = HeadingLabel.GetComponent<TweenScale>();
        headingScale.from = LabelFullScale;
        headingScale.to = Vector3.zero;
        headingScale.ResetToBeginning();
        headingScale.Play();
        TweenScale frameScale = Frame.GetComponent<TweenScale>();
        frameScale.from = FrameFullScale;
        frameScale.to = Vector3.zero;
        frameScale.ResetToBeginning();
        frameScale.Play();

        Invoke("ShowData", 0.5f);
    }

    /// <summary>
    /// Reached through Invoke after the repeated-tap check trips a second time; it drops pending
    /// invokes, resets the play area, restores normal speed, exits at once and dismisses the popup.
    /// </summary>
    private void EndGame()
    {
        CancelInvoke();
        InactivityTimer = 0f;
        DeactivateTimer = 0f;
        ResetElements();
        Time.timeScale = 1f;
        GameController.instance.ExitGame();
        PopupManager.inst.OnmNoPressed();
    }

    /// <summary>
    /// Handles the "they match" button. After the guards (last 0.2 seconds, finished level, taps
    /// not enabled) it updates the same-button run, scores by comparing the frame sprite with the
    /// heading text, stores mTime in both step lists and reports it to ServiceCall, then moves on
    /// with HideData and UpdateIndexes.
    /// </summary>
    public void OnRightPressed()
    {
        InactivityTimer = 0f;
        // Any press counts as activity, even one the guards below reject.
        if (counterTimer >= GameSessionTime - 0.2f)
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
        if (currentTap == Tap.RIGHT)
        {
            currentTapCount++;
        }
        else
        {
            currentTapCount = 0;
        }

        // With the default 15, the check trips on the press that takes the run to 16. It returns
        // without answering the pair, and canTap stays true.
        if (currentTapCount > MaxConsecutiveTapCount)
        {
            if (attemptCount == 0)
            {
                PopupManager.inst.ShowMessageOnly("Consecutive single taps detected!\nRestarting level..");
                Invoke("RestartLevel", 2f);
                PopupManager.inst.OnNoPressed = null;
                attemptCount++;
            }
            else
            {
                PopupManager.inst.ShowMessageOnly("Consecutive single taps detected!\nExiting now..");
                Invoke("EndGame", 2f);
            }
            return;
        }

        currentTap = Tap.RIGHT;
        // A correct "match" answer also removes the first SequentialList entry; the "no match"
        // handler below leaves that list unchanged.
        if (Frame.GetComponentInChildren<UISprite>().spriteName == HeadingLabel.text)
        {
            stepTimeCorrect.Add(mTime);
            stepTimeCorrect_level.Add(mTime);
            // The score shown is the number of correct answers in this level.
            scoreLabel.text = stepTimeCorrect_level.Count.ToString();
            ServiceCall.AddStepData(true, mTime);
            SequentialList.RemoveAt(0);
            AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
            correctAnswerCount++;
        }
        else
        {
            stepTimeInCorrect.Add(mTime);
            stepTimeInCorrect_level.Add(mTime);
            ServiceCall.AddStepData(false, mTime);
            AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
        }

        HideData();
        UpdateIndexes();
        canTap = false;
    }

    /// <summary>
    /// Handles the "they differ" button with the same guards, repeat check and bookkeeping as
    /// OnRightPressed; here an answer is correct when the frame sprite and the heading text differ.
    /// </summary>
    public void OnWrongPressed()
    {
        InactivityTimer = 0f;
        if (counterTimer >= GameSessionTime - 0.2f)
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

        if (currentTap == Tap.WRONG)
        {
            currentTapCount++;
        }
        else
        {
            // A switch from the other button starts the run at 0, so more presses in a row are
            // needed here than from the RIGHT default on a first Right press.
            currentTapCount = 0;
        }

        if (currentTapCount > MaxConsecutiveTapCount)
        {
            if (attemptCount == 0)
            {
                PopupManager.inst.ShowMessageOnly("Consecutive single taps detected!\nRestarting level..");
                Invoke("RestartLevel", 2f);
                PopupManager.inst.OnNoPressed = null;
                attemptCount++;
            }
            else
            {
                PopupManager.inst.ShowMessageOnly("Consecutive single taps detected!\nExiting now..");
                Invoke("EndGame", 2f);
            }
            return;
        }

        currentTap = Tap.WRONG;
        if (Frame.GetComponentInChildren<UISprite>().spriteName != HeadingLabel.text)
        {
            stepTimeCorrect.Add(mTime);
            stepTimeCorrect_level.Add(mTime);
            scoreLabel.text = stepTimeCorrect_level.Count.ToString();
            ServiceCall.AddStepData(true, mTime);
            AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
            correctAnswerCount++;
            Debug.LogError(correctAnswerCount + " Target: " + ((targetCorrectEntriesPerImage * targetCorrectImagesPerLevel).ToString()));
        }
        else
        {
            stepTimeInCorrect.Add(mTime);
            stepTimeInCorrect_level.Add(mTime);
            ServiceCall.AddStepData(false, mTime);
            AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
        }

        HideData();
        UpdateIndexes();
        canTap = false;
    }

    /// <summary>
    /// Resets the play area, clears the overlay, score label and answer count, restores normal
    /// speed and exits through GameController.
    /// </summary>
    private void EndGamee()
    {
        CancelInvoke();
        InactivityTimer = 0f;
        DeactivateTimer = 0f;
        ResetElements();
        OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0f;
        scoreLabel.text = "0";
        correctAnswerCount = 0;
        Time.timeScale = 1f;
        GameController.instance.ExitGame();
    }

    /// <summary>
    /// Shows a connection popup and, once it is confirmed, checks the connection; on success it
    /// resumes normal speed and runs Callback (which may be null). On failure a Retry/Exit popup
    /// allows one more check, and a second failure or Exit resets the game state and exits. So the
    /// connection is checked at most twice before leaving.
    /// </summary>
    private void CheckExplicitCall(Action Callback)
    {
        //show popup with single option if no connectivity
        //once user has clicked ok, check connection , else show 
        //this retry once more.. also if connection est, perform 
        //desired callback (mandatory request), callback can be null

        PopupManager.inst.ShowPopupWithSingleOption("Please check your internet connection! Press ok when done", () =>
        {
            ServiceCall.instance.checkConnection((result0) =>
            {
                if (result0)
                {
                    Time.timeScale = 1f;
                    if (Callback != null)
                    {
                        Callback();
                    }

                }
                else
                {
                    PopupManager.inst.ShowPopupWithOptionsWithCustomButtons("Internet connection required.", "Retry", "Exit", () =>
                    {
                        ServiceCall.instance.checkConnection((result1) =>
                        {
                            if (result1)
                            {
                                Time.timeScale = 1f;
                                if (Callback != null)
                                {
                                    Callback();
                                }
                            }
                            else
                            {
                                PopupManager.inst.ShowMessageOnly("Internet connection could not be established. Exiting..", true);
                                // Clearing both popup handlers keeps the message popup's buttons
                                // from running earlier actions.
                                PopupManager.inst.OnYesPressed = null;
                                PopupManager.inst.OnNoPressed = null;
                                CancelInvoke();
                                InactivityTimer = 0f;
                                DeactivateTimer = 0f;
                                ResetElements();
                                OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0f;
                                scoreLabel.text = "0";
                                correctAnswerCount = 0;
                                Time.timeScale = 1f;
                                GameController.instance.ExitGame();
                            }
                        });

                    }, () =>
                    {
                        CancelInvoke();
                        InactivityTimer = 0f;
                        DeactivateTimer = 0f;
                        ResetElements();
                        OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0f;
                        scoreLabel.text = "0";
                        correctAnswerCount = 0;
                        Time.timeScale = 1f;
                        GameController.instance.ExitGame();
                    });
                }
            });
        });
    }

    /// <summary>
    /// Flushes ServiceCall's queued requests: when offline it walks the same OK, Retry/Exit popup
    /// chain as CheckExplicitCall but runs the pending calls on success, and when online it runs
    /// them only if some are queued.
    /// </summary>
    private void CheckSyncronization()
    {
        ServiceCall.instance.checkConnection((result) =>
        {
            Debug.Log("Connection callback result : " + result);
            if (!result)
            {
                PopupManager.inst.ShowPopupWithSingleOption("Please check your internet connection! Press ok when done", () =>
                {
                    ServiceCall.instance.checkConnection((result0) =>
                    {
                        if (result0)
                        {
                            //internet available
                            ServiceCall.instance.ExecutePendingCallsExplicitly();
                        }
                        else
                        {
                            PopupManager.inst.ShowPopupWithOptionsWithCustomButtons("Internet connection required. Game data will be lost!", "Retry", "Exit", () =>
                            {
                                ServiceCall.instance.checkConnection((result1) =>
                                {
                                    if (result1)
                                    {
                                        Time.timeScale = 1f;
                                        ServiceCall.instance.ExecutePendingCallsExplicitly();
                                    }
                                    else
                                    {
                                        PopupManager.inst.ShowMessageOnly("Game data lost. Exiting..", true);
                                        CancelInvoke();
                                        InactivityTimer = 0f;
                                        DeactivateTimer = 0f;
                                        ResetElements();
                                        OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0f;
                                        scoreLabel.text = "0";
                                        correctAnswerCount = 0;
                                        Time.timeScale = 1f;
                                        GameController.instance.ExitGame();
                                    }
                                });

                            }, () =>
                            {
                                PopupManager.inst.ShowMessageOnly("Game data lost. Exiting..", true);
                                CancelInvoke();
                                InactivityTimer = 0f;
                                DeactivateTimer = 0f;
                                ResetElements();
                                OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0f;
                                scoreLabel.text = "0";
                                correctAnswerCount = 0;
                                Time.timeScale = 1f;
                                GameController.instance.ExitGame();
                            });
                        }
                    });
                });
            }
            else
            {
                if (ServiceCall.instance.HasPendingCalls())
                {
                    ServiceCall.instance.ExecutePendingCallsExplicitly();
                }
            }

            // Reached in both the online and the offline case, after the branch above has been
            // entered.
            if (ServiceCall.instance.HasStepData())
            {
                ServiceCall.ClearStepData();
            }
        });
    }

    /// <summary>
    /// Ends a level once its clock runs out. It decides whether the level is cleared, unlocks the
    /// next level, turns the correct-step count into a score, submits step data and score only when
    /// cleared, hides the play area, and finally hands the result to LevelEndManager. Its callback
    /// either starts the next level's setup, repeats the current level, or finishes the game when
    /// the level becomes END.
    /// </summary>
    private void HandleGameEnd()
    {
        canTap = false;
        int mScore = 0;
        bool IsGreen = false;
        int correcttaps = 0;
        Debug.LogError(stepTimeCorrect_level.Count + "::::::::" + MinimumScoreToClear);
        try
        {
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
                // Level four unlocks itself again, since there is no fifth level to unlock.
                LevelManager.instance.UnlockLevel(currentGameID, (currentLevel == Level.FOUR) ? (int)currentLevel : (int)currentLevel + 1);
            }

            correcttaps = ServiceCall.GetCorrectStepDataScore();
            Debug.LogError("Correct clicks: " + correcttaps);
            // Above-average results count double beyond the average: with an average of 12 and 15
            // correct steps, diff is 3 and mScore is 12 + 3 × 2 = 18, marked green. At or below
            // the average, the score is the raw count.
            if (correcttaps > GameController.GameAverage[0][(int)currentLevel - 1])
            {
                int diff = correcttaps - GameController.GameAverage[0][(int)currentLevel - 1];
                mScore = GameController.GameAverage[0][(int)currentLevel - 1] + (diff * 2);
                IsGreen = true;
            }
            else
            {
                mScore = correcttaps;
            }
        }
        catch (Exception)
        {
            // Any failure while scoring, such as a GameAverage lookup out of range, shows a
            // message, resets play and exits after 3 seconds without reaching the level-end flow.
            PopupManager.inst.ShowMessageOnly("Something went wrong while submitting the scores! Please try again", true);
            CancelInvoke();
            InactivityTimer = 0f;
            DeactivateTimer = 0f;
            ResetElements();
            Time.timeScale = 1f;
            GameController.instance.Invoke("ExitGame", 3f);
            correctAnswerCount = 0;
            scoreLabel.text = "0";
            return;
        }

        UIController.IsPlayingGame = false;
        if (HasClearedTheLevel)
        {
            try
            {
                try
                {
                    // step level score
                    Debug.LogError("x1");
                    // Sends the step results under UniqueID, the session id from Startx, and
                    // clears the local step data when the response arrives.
                    ServiceCall.AddStepScore(currentGameID, (int)currentLevel, UniqueID, (result1) =>
                    {

                        Debug.Log(result1);
                        ServiceCall.ClearStepData();
                        Debug.Log("Add Step Callback");
                    });
                }
                catch (Exception e1)
                {
                    Debug.LogError(e1.Message);
                }
                // score
                ServiceCall.AddScore(currentGameID, (int)currentLevel, mScore, UniqueID, (result) =>
                {
                    Debug.Log(result);
                    Debug.Log("Add Score Callback");
                    stepTimeCorrect_level.Clear();
                    stepTimeInCorrect_level.Clear();

                    // These substrings in the response only decide which message is logged;
                    // nothing is retried.
                    if (result.Contains("An error has occurred") || result.Contains("exceptionMessage") || result.Contains("GameAlreadyRegisteredException"))
                    {
                        Debug.Log("error occured while adding score!!");

                    }
                    else
                    {
                        Debug.Log("registered successfully");
                    }
                });

            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
        else
        {
            //score and step update not required..
        }

        TweenScale headingScale = HeadingLabel.GetComponent<TweenScale>();
        // The shrink starts from the current scale, so widgets caught mid-tween do not jump.
        headingScale.from = HeadingLabel.transform.localScale;
        headingScale.to = Vector3.zero;
        headingScale.ResetToBeginning();
        headingScale.Play();
        TweenScale frameScale = Frame.GetComponent<TweenScale>();
        frameScale.from = Frame.transform.localScale;
        frameScale.to = Vector3.zero;
        frameScale.ResetToBeginning();
        frameScale.Play();

        TweenAlpha timerAlpha = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
        timerAlpha.from = 1f;
        timerAlpha.to = 0f;
        timerAlpha.ResetToBeginning();
        timerAlpha.Play();

        HideDesign();

        if (!HasClearedTheLevel)
        {
            //show popup, reset scores and submit
            int cscore = stepTimeCorrect_level.Count;
            int icorrect = stepTimeInCorrect_level.Count;
            PopupManager.inst.ShowPopupWithSingleOption("Well tried! But you need to score atleast " + MinimumScoreToClear + " to clear this level", () =>
            {
                // HasClearedTheLevel is false on this path, so currentLevel stays the same and the
                // setup below prepares the same level again behind the overlay.
                LevelEndManager.instance.UpdateLevelEnd(currentGameID, (int)currentLevel, cscore, icorrect, mScore, HasClearedTheLevel, IsGreen, () =>
                {
                    Debug.LogError("x2");
                    stepTimeCorrect_level.Clear();
                    stepTimeInCorrect_level.Clear();
                    ServiceCall.ClearStepData();
                    if (HasClearedTheLevel)
                    {
                        currentLevel = currentLevel + 1;
                    }

                    IsGameStarted = false;
                    counterTimer = 0f;
                    IsGameFinished = false;
                    correctAnswerCount = 0;
                    attemptCount = 0;
                    inactiveCount = 0;
                    CancelInvoke();
                    // Only possible here if currentLevel was already END before the callback ran,
                    // since this path never advances the level.
                    if (currentLevel == Level.END)
                    {
                        PerformGameOver();
                        try
                        {
                            UIController.instance.GoogleTracking.LogEvent("Game", "End Playing", "Spot Me", 1);
                        }
                        catch (Exception)
                        { }

                        Invoke("CheckSyncronization", 0.5f);
                        return;
                    }
                    else
                    {
                        // Level one has no case here, so on a level-one retry
                        // targetCorrectImagesPerLevel keeps its last value.
                        if (currentLevel == Level.TWO)
                        {
                            targetCorrectImagesPerLevel = 7;
                        }
                        else if (currentLevel == Level.THREE)
                        {
                            targetCorrectImagesPerLevel = 9;
                        }
                        else if (currentLevel == Level.FOUR)
                        {
                            targetCorrectImagesPerLevel = 11;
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

                        AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);
                        CorrectSpriteNames = GetInitialCorrectSprites(targetCorrectImagesPerLevel);
                        targetCorrectEntriesPerImage = 5;
                        SequentialList = UpdateSequentialList();
                        // This message is replaced right after by the second ShowOverlay call with
                        // the level name, and both restart the same fade.
                        ShowOverlay(string.Empty, "Great Job!\nLet's move to next level");
                        UpdateIndexes();

                        string nextLevel = string.Empty;
                        if (currentLevel == Level.ONE)
                        {
                            nextLevel = "Level 1";
                            targetImageList = Level1Correct;
                        }
                        else if (currentLevel == Level.TWO)
                        {
                            nextLevel = "Level 2";
                            targetImageList = Level2Correct;
                        }
                        else if (currentLevel == Level.THREE)
                        {
                            nextLevel = "Level 3";
                            targetImageList = Level3Correct;
                        }
                        else if (currentLevel == Level.FOUR)
                        {
                            nextLevel = "Level 4";
                            targetImageList = Level4Correct;
                        }

                        ShowOverlay(string.Empty, nextLevel);
                        // Reported as currentLevel − 1, the level number before the increment.
                        UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Spot Me", (long)currentLevel - 1);
                        Invoke("CheckSyncronization", 0.5f);
                        scoreLabel.text = "0";
                    }
                });
            });
        }
        else
        {
            // Cleared levels skip the popup and go straight to LevelEndManager with the live list
            // counts.
            IsGameStarted = false;
            LevelEndManager.instance.UpdateLevelEnd(currentGameID, (int)currentLevel, stepTimeCorrect_level.Count, stepTimeInCorrect_level.Count,
                                                    mScore, HasClearedTheLevel, IsGreen, () =>
                                                    {
                                                        Debug.LogError("x2");
                                                        if (HasClearedTheLevel)
                                                        {
                                                            // A cleared level four becomes END here and takes
                                                            // the game-over branch.
                                                            currentLevel = currentLevel + 1;
                                                        }

                                                        IsGameStarted = false;
                                                        counterTimer = 0f;
                                                        IsGameFinished = false;
                                                        correctAnswerCount = 0;
                                                        attemptCount = 0;
                                                        inactiveCount = 0;
                                                        CancelInvoke();
                                                        if (currentLevel == Level.END)
                                                        {
                                                            PerformGameOver();
                                                            try
                                                            {
                                                                UIController.instance.GoogleTracking.LogEvent("Game", "End Playing", "Spot Me", 1);
                                                            }
                                                            catch (Exception)
                                                            { }

                                                            Invoke("CheckSyncronization", 0.5f);

                                                            return;
                                                        }

                                                        if (currentLevel == Level.TWO)
                                                        {
                                                            targetCorrectImagesPerLevel = 7;
                                                        }
                                                        else if (currentLevel == Level.THREE)
                                                        {
                                                            targetCorrectImagesPerLevel = 9;
                                                        }
                                                        else if (currentLevel == Level.FOUR)
                                                        {
                                                            targetCorrectImagesPerLevel = 11;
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

                                                        AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);
                                                        // New correct names are picked for the next level;
                                                        // the leftover names are appended to both "other"
                                                        // lists again.
                                                        CorrectSpriteNames = GetInitialCorrectSprites(targetCorrectImagesPerLevel);
                                                        targetCorrectEntriesPerImage = 5;
                                                        SequentialList = UpdateSequentialList();
                                                        ShowOverlay(string.Empty, "Great Job!\nLet's move to next level");
                                                        UpdateIndexes();

                                                        string nextLevel = string.Empty;
                                                        if (currentLevel == Level.ONE)
                                                        {
                                                            nextLevel = "Level 1";
                                                            targetImageList = Level1Correct;
                                                        }
                                                        else if (currentLevel == Level.TWO)
                                                        {
                                                            nextLevel = "Level 2";
                                                            targetImageList = Level2Correct;
                                                        }
                                                        else if (currentLevel == Level.THREE)
                                                        {
                                                            nextLevel = "Level 3";
                                                            targetImageList = Level3Correct;
                                                        }
                                                        else if (currentLevel == Level.FOUR)
                                                        {
                                                            nextLevel = "Level 4";
                                                            targetImageList = Level4Correct;
                                                        }

                                                        ShowOverlay(string.Empty, nextLevel);
                                                        // currentLevel was already advanced, so minus one
                                                        // gives the level just completed.
                                                        UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Spot Me", (long)currentLevel - 1);
                                                        Invoke("CheckSyncronization", 0.5f);
                                                        scoreLabel.text = "0";
                                                    });
        }

    }

    /// <summary>
    /// Stops the level and hides the play area: it clears the running flags and clock, shrinks the
    /// heading and frame from their current scales, fades the timer from its current alpha and
    /// fades the design out. It leaves Time.timeScale and pending invokes to the caller, which is
    /// why most callers pair it with CancelInvoke and a timeScale reset.
    /// </summary>
    private void ResetElements()
    {
        IsGameStarted = false;
        counterTimer = 0;
        IsGameFinished = false;
        correctAnswerCount = 0;
        TweenScale headingScale = HeadingLabel.GetComponent<TweenScale>();
        headingScale.from = HeadingLabel.transform.localScale;
        headingScale.to = Vector3.zero;
        headingScale.ResetToBeginning();
        headingScale.Play();
        TweenScale frameScale = Frame.GetComponent<TweenScale>();
        frameScale.from = Frame.transform.localScale;
        frameScale.to = Vector3.zero;
        frameScale.ResetToBeginning();
        frameScale.Play();

        TweenAlpha timerAlpha = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
        timerAlpha.from = timerAlpha.GetComponent<UIWidget>().alpha;
        timerAlpha.to = 0f;
        timerAlpha.ResetToBeginning();
        timerAlpha.Play();

        HideDesign();

        UIController.IsPlayingGame = false;
    }

    /// <summary>
    /// Draws a 100 × 100 "Exit" button at the top-left of the screen; pressing it stops pending
    /// invokes, resets the play area and calls RestartLevel 0.7 seconds later.
    /// </summary>
    private void OnGUI1()
    {
        if (GUI.Button(new Rect(0, 0, 100, 100), "Exit"))
        {
            CancelInvoke();
            ResetElements();
            Invoke("RestartLevel", 0.7f);
        }
    }

    /// <summary>
    /// Replays the current level without changing its picked names: it restores the per-level
    /// target count, labels and image pool, shows the "Level N" overlay, resets play and step data,
    /// and removes this level's response times from the session lists. The player then presses
    /// Continue to start again.
    /// </summary>
    private void RestartLevel()
    {
        if (currentLevel == Level.ONE)
        {
            targetCorrectImagesPerLevel = 5;
        }
        else if (currentLevel == Level.TWO)
        {
            targetCorrectImagesPerLevel = 7;
        }
        else if (currentLevel == Level.THREE)
        {
            targetCorrectImagesPerLevel = 9;
        }
        else if (currentLevel == Level.FOUR)
        {
            targetCorrectImagesPerLevel = 11;
        }

        if (currentLevel == Level.ONE)
        {
            LEVELLABEL.text = "Level 1";
        }
        else if (currentLevel == Level.TWO)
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

        string nextLevel = string.Empty;
        if (currentLevel == Level.ONE)
        {
            nextLevel = "Level 1";
            targetImageList = Level1Correct;
        }
        else if (currentLevel == Level.TWO)
        {
            nextLevel = "Level 2";
            targetImageList = Level2Correct;
        }
        else if (currentLevel == Level.THREE)
        {
            nextLevel = "Level 3";
            targetImageList = Level3Correct;
        }
        else if (currentLevel == Level.FOUR)
        {
            nextLevel = "Level 4";
            targetImageList = Level4Correct;
        }

        ShowOverlay(string.Empty, nextLevel);

        CancelInvoke();
        InactivityTimer = 0f;
        DeactivateTimer = 0f;
        ResetElements();
        Time.timeScale = 1f;
        currentTapCount = 0;
        // Dismisses any popup still open, such as the inactivity or repeated-tap message.
        PopupManager.inst.OnmNoPressed();
        ServiceCall.ClearStepData();

        for (int i = 0; i < stepTimeCorrect_level.Count; i++)
        {
            // The index stays fixed because Count drops by one as i rises by one: with 12 session
            // times and 4 level times, i = 0 removes index 12 − 4 + 0 = 8, then 11 − 4 + 1 = 8, 10
            // − 4 + 2 = 8 and 9 − 4 + 3 = 8, which removes the last four entries.
            var index = stepTimeCorrect.Count - stepTimeCorrect_level.Count + i;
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
            var index = stepTimeInCorrect.Count - stepTimeInCorrect_level.Count + i;
            try
            {
                stepTimeInCorrect.RemoveAt(index);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        stepTimeCorrect_level.Clear();
        stepTimeInCorrect_level.Clear();
        scoreLabel.text = stepTimeCorrect_level.Count.ToString();
    }

    /// <summary>
    /// Sets the overlay texts and fades it in over a fixed 0.7 seconds; callers that wait on
    /// OverlayInGameAlpha.duration therefore wait 0.7 seconds.
    /// </summary>
    private void ShowOverlay(string headingText, string Message)
    {
        wellDone.text = headingText;
        OverlayText.text = Message;
        OverlayInGameAlpha.from = 0f;
        OverlayInGameAlpha.to = 1f;
        OverlayInGameAlpha.duration = 0.7f;
        OverlayInGameAlpha.ResetToBeginning();
        OverlayInGameAlpha.Play();
    }

    /// <summary>
    /// Fades the overlay out and shows the play area once the fade is done.
    /// </summary>
    private void DisableOverlay()
    {
        OverlayInGameAlpha.from = 1f;
        OverlayInGameAlpha.to = 0f;
        OverlayInGameAlpha.ResetToBeginning();
        OverlayInGameAlpha.Play();
        Invoke("ShowDesign", OverlayInGameAlpha.duration);
    }

    /// <summary>
    /// Fades the play area and timer in, then starts the first round after the design fade. The
    /// tick sound is scheduled for designTween.duration + GameSessionTime − 5, that is 55 seconds
    /// after the design fade with the default 60, about five seconds before the clock, which starts
    /// at that first round, runs out.
    /// </summary>
    private void ShowDesign()
    {
        TweenAlpha designTween = designAlpha.GetComponent<TweenAlpha>();
        designTween.from = 0f;
        designTween.to = 1f;
        designTween.ResetToBeginning();
        designTween.Play();

        TweenAlpha timerAlpha = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
        timerAlpha.from = 0f;
        timerAlpha.to = 1f;
        timerAlpha.ResetToBeginning();
        timerAlpha.Play();

        Frame.GetComponentInChildren<TweenScale>().Play();
        HeadingLabel.GetComponent<TweenScale>().Play();
        Invoke("ShowData", designTween.duration);
        Invoke("PlayTickSound", designTween.duration + GameSessionTime - 5f);
    }

    private void HideDesign()
    {
        TweenAlpha designTween = designAlpha.GetComponent<TweenAlpha>();
        designTween.from = designTween.GetComponent<UIWidget>().alpha;
        designTween.to = 0f;
        designTween.ResetToBeginning();
        designTween.Play();
    }

    /// <summary>
    /// Starts a level from the overlay's Continue button; the flag makes only the first press count
    /// until ShowData clears it.
    /// </summary>
    public void OnContinuePressed()
    {
        if (isContinuePressed)
        {
            return;
        }
        isContinuePressed = true;
        DisableOverlay();
        InactivityTimer = 0f;
        UIController.IsPlayingGame = true;
    }

    /// <summary>
    /// Sums the session times for the game-over screen: the average uses only correct times,
    /// computed before the wrong-answer times are added to the total. Example: correct 1, 2, 3 and
    /// wrong 4 give average 6 / 3 = 2 and total 10. UniqueID is cleared afterwards so a new session
    /// must register again.
    /// </summary>
    private void PerformGameOver()
    {
        float totalTime = 0f;
        float averageTime = 0f;
        for (int i = 0; i < stepTimeCorrect.Count; i++)
        {
            totalTime += stepTimeCorrect[i];
        }
        averageTime = totalTime / stepTimeCorrect.Count;
        for (int i = 0; i < stepTimeInCorrect.Count; i++)
        {
            totalTime += stepTimeInCorrect[i];
        }
        GameController.instance.ShowGameOverSpotMe(totalTime, stepTimeCorrect.Count, stepTimeInCorrect.Count, averageTime);
        UniqueID = string.Empty;
    }

    /// <summary>
    /// True on the round where the counter reaches the index UpdateIndexes chose for the match.
    /// </summary>
    private bool shouldShowCorrectImage()
    {
        if (currentIndex == nextCorrectIndex)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// UTC time at which the app was sent to the background.
    /// </summary>
    private DateTime currTime;
    /// <summary>
    /// Status is true when the app is paused and false when it resumes; after a pause of 10 minutes
    /// or more (for example 12), play is reset and the game exits.
    /// </summary>
    private void OnApplicationPause(bool Status)
    {
        if (Status)
        {
            currTime = System.DateTime.UtcNow;
        }
        else
        {
            TimeSpan span = System.DateTime.UtcNow.Subtract(currTime);
            Debug.Log("Was offline for " + span);
            if (span.TotalMinutes >= 10)
            {
                CancelInvoke();
                ResetElements();
                GameController.instance.ExitGame();
            }
        }
    }
}
