/*
 * Runs a timed shape-counting game over four levels. Each round shows one random image per child
 * of the active level object, then hides it, and the player enters how many circles, squares,
 * rectangles and triangles were shown. Control moves through chained Invoke calls:
 * OnContinuePressed, then ShowGame, DisableImage and EnableAnswerBox, then OnSubmitPressed, and
 * ShowNextImage starts the next round. Update counts down GameSessionTime; when it runs out,
 * HandleGameEnd scores the level, reports it to the server and hands off to UpdateLevel, which
 * moves to the next level or ends the run. Scores, step-time lists and flags are shared across
 * these steps, and every exit path uses CancelInvoke to stop pending steps.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Shapes, levels and timing live in this one component. Most transitions are string-based Invoke
/// calls, so renaming a method breaks its scheduled call without any compile error.
/// </summary>
public class ShappyGame : MonoBehaviour
{
    /// <summary>
    /// Fades the panel that shows the level message. ShowOverlay sets its duration to 0.7 s, and
    /// OnContinuePressed uses that duration as the delay before the round begins. Update reads its
    /// widget alpha to keep the inactivity popup back while the message is fully shown.
    /// </summary>
    public TweenAlpha OverlayInGameAlpha;
    public UILabel OverlayText;
    /// <summary>
    /// Faded out only in Startx, on the first start after the tutorial ends; its duration delays
    /// the first level message.
    /// </summary>
    public TweenAlpha OverlayAlpha;

    /// <summary>
    /// ONE starts at 1, so (int)currentLevel is the level number shown to the player, and
    /// (int)currentLevel - 1 indexes the per-level averages. END (5) lies past the last playable
    /// level; UpdateLevel reaches it by incrementing FOUR and then ends the run.
    /// </summary>
    public enum Level
    {
        ONE = 1,
        TWO,
        THREE,
        FOUR,
        END
    }
    /// <summary>
    /// Set from levelToLoad in Startx and advanced only by UpdateLevel after a cleared level. It
    /// selects the image pool, the active level object and the level label.
    /// </summary>
    public Level currentLevel;
    /// <summary>
    /// Counts submissions where all four counts matched. UpdateLevel and the exit paths reset it to
    /// zero.
    /// </summary>
    int correctAns = 0;
    /// <summary>
    /// Seconds per level. The countdown label in Update is formatted for values up to 60, and the
    /// tick sound is scheduled five seconds before the time runs out.
    /// </summary>
    public float GameSessionTime = 60;
    /// <summary>
    /// Set by Update when the countdown ends, and cleared again by OnContinuePressed. ShowGame,
    /// DisableImage, EnableAnswerBox, ShowNextImage and OnCalculate return early while it is set,
    /// so pending round steps stop at the end.
    /// </summary>
    bool IsGameFinished = false;
    /// <summary>
    /// True from the first ShowGame of a level until ResetElements or HandleGameEnd. Only while it
    /// is true do the countdown run and the inactivity popup appear.
    /// </summary>
    bool IsGameStarted = false;
    public UILabel TimerLabel;
    /// <summary>
    /// Seconds elapsed in the current level's session. It advances only while IsGameStarted is true
    /// and is reset to zero at level end and by ResetElements.
    /// </summary>
    float counterTimer = 0f;
    int targetCorrectAnswer = 2;
    /// <summary>
    /// These four lists hold step times: the value of mTime at the moment a shape was scored. The
    /// first two cover the whole run and feed PerformGameOver; the _level pair covers the current
    /// level only and is cleared at each level end or restart.
    /// </summary>
    List<float> stepTimeCorrect = new List<float>();
    List<float> stepTimeInCorrect = new List<float>();
    List<float> stepTimeCorrect_level = new List<float>();
    List<float> stepTimeInCorrect_level = new List<float>();
    /// <summary>
    /// Seconds since the last OnSubmitPressed, in scaled time. Each scored shape records this value
    /// as its step time.
    /// </summary>
    float mTime = 0f;

    /// <summary>
    /// The four count inputs. Their text is parsed with int.Parse on submit, so they must hold
    /// plain integers; EnableAnswerBox and Startx set them to "0".
    /// </summary>
    public UIInput square;
    public UIInput circle;
    public UIInput rectangle;
    public UIInput triangle;


    /// <summary>
    /// Reassigned in ShowGame, HandleGameEnd and ResetElements to the TweenAlpha of the current
    /// level object, so the value set in the inspector is replaced once a round starts.
    /// </summary>
    public TweenAlpha ReferenceImage;

    /// <summary>
    /// Image pools for levels one to four. A texture's name must normalise to one of the names
    /// checked in returnAnswers, or the answer lookup fails.
    /// </summary>
    public Texture2D[] Images1;
    public Texture2D[] Images2;
    public Texture2D[] Images3;
    public Texture2D[] Images4;

    /// <summary>
    /// Images of the current level not yet shown in this cycle. ShowGame removes each image it
    /// draws, and UpdateImageList refills the pool when it empties.
    /// </summary>
    List<Texture2D> currImages = new List<Texture2D>();

    public TweenAlpha Answerbox;
    Texture currentImage;

    /// <summary>
    /// The level containers. Each child of the active one holds a UITexture, and the child count
    /// decides how many images a round shows.
    /// </summary>
    public GameObject Level1;
    public GameObject Level2;
    public GameObject Level3;
    public GameObject Level4;

    /// <summary>
    /// Null until EnableLevel first runs. ResetElements checks it because it can be called before
    /// any round was shown.
    /// </summary>
    GameObject currentLevelObject = null;
    /// <summary>
    /// The textures shown in the current round, in child order. returnAnswers sums their shape
    /// tables. A texture can appear twice if the pool was refilled partway through the round, and
    /// it is then counted twice.
    /// </summary>
    List<Texture2D> currShownImages = new List<Texture2D>();

    /// <summary>
    /// Holds the expected totals for one round, summed over all shown images by returnAnswers.
    /// </summary>
    struct ShapeCount
    {
        public int circleCount;
        public int rectangleCount;
        public int squareCount;
        public int triangleCount;
    }
    /// <summary>
    /// Each of these tables gives the shape counts of one image under the keys Circle, Square,
    /// Rectangle and Triangle, the four keys returnAnswers reads. The tables are only read, never
    /// changed, so sharing them by reference across rounds is harmless.
    /// </summary>
    Dictionary<string, int> Badminton = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",0 },
        { "Rectangle",2 },
        { "Triangle",0 }
    };
    Dictionary<string, int> Bottle = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",1 },
        { "Rectangle",1 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Fish = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",1 },
        { "Rectangle",0 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Gun = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",0 },
        { "Rectangle",2 },
        { "Triangle",0 }
    };
    Dictionary<string, int> Hut = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",0 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Lamp = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",0 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Pencil = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",0 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Ship = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",0 },
        { "Rectangle",1 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Spinningtop = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",1 },
        { "Rectangle",0 },
        { "Triangle",1 }
    };
    Dictionary<string, int> tv = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",0 },
        { "Rectangle",1 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Ballon = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",0 },
        { "Rectangle",3 },
        { "Triangle",0 }
    };
    Dictionary<string, int> Bird1 = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",1 },
        { "Rectangle",1 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Car = new Dictionary<string, int>
    {
       { "Circle",2 },
        { "Square",1 },
        { "Rectangle",1 },
        { "Triangle",0 }
    };
    Dictionary<string, int> Chair = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",2 },
        { "Rectangle",1 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Duck = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",1 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Fan = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",0 },
        { "Rectangle",0 },
        { "Triangle",3 }
    };
    Dictionary<string, int> Key = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",2 },
        { "Rectangle",1 },
        { "Triangle",0 }
    };
    Dictionary<string, int> Bin = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",0 },
        { "Rectangle",3 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Cooker = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",1 },
        { "Rectangle",1 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Light = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",1 },
        { "Rectangle",1 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Trolly = new Dictionary<string, int>
    {
       { "Circle",2 },
        { "Square",1 },
        { "Rectangle",1 },
        { "Triangle",0 }
    };
    Dictionary<string, int> Bulb1 = new Dictionary<string, int>
    {
       { "Circle",2 },
        { "Square",1 },
        { "Rectangle",1 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Gun2 = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",0 },
        { "Rectangle",4 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Ride1 = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",0 },
        { "Rectangle",4 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Satellite = new Dictionary<string, int>
    {
       { "Circle",2 },
        { "Square",0 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Tortoise1 = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",1 },
        { "Rectangle",2 },
        { "Triangle",2 }
    };
    Dictionary<string, int> Robot = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",2 },
        { "Rectangle",1 },
        { "Triangle",0 }
    };
    Dictionary<string, int> Rocket = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",2 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Truck = new Dictionary<string, int>
    {
       { "Circle",3 },
        { "Square",0 },
        { "Rectangle",2 },
        { "Triangle",0 }
    };
    Dictionary<string, int> tv1 = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",2 },
        { "Rectangle",1 },
        { "Triangle",2 }
    };
    Dictionary<string, int> Microscope1 = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",1 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Bulb = new Dictionary<string, int>
    {
       { "Circle",2 },
        { "Square",1 },
        { "Rectangle",1 },
        { "Triangle",2 }
    };
    Dictionary<string, int> Gun1 = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",1 },
        { "Rectangle",2 },
        { "Triangle",2 }
    };
    Dictionary<string, int> Microscope = new Dictionary<string, int>
    {
       { "Circle",2 },
        { "Square",1 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Plyer = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",2 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Ride = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",2 },
        { "Rectangle",2 },
        { "Triangle",1 }
    };
    Dictionary<string, int> Ship2 = new Dictionary<string, int>
    {
       { "Circle",0 },
        { "Square",1 },
        { "Rectangle",3 },
        { "Triangle",2 }
    };
    Dictionary<string, int> Sofa = new Dictionary<string, int>
    {
       { "Circle",2 },
        { "Square",2 },
        { "Rectangle",2 },
        { "Triangle",0 }
    };
    Dictionary<string, int> Tortoise = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",1 },
        { "Rectangle",2 },
        { "Triangle",2 }
    };
    Dictionary<string, int> Tractor = new Dictionary<string, int>
    {
       { "Circle",3 },
        { "Square",1 },
        { "Rectangle",2 },
        { "Triangle",0 }
    };
    Dictionary<string, int> WindMill = new Dictionary<string, int>
    {
       { "Circle",1 },
        { "Square",0 },
        { "Rectangle",5 },
        { "Triangle",0 }
    };

    /// <summary>
    /// Set to 4 in Startx. It is passed to GameController, the server step-data and score calls,
    /// level unlocking and the level-end screen.
    /// </summary>
    int currentGameID;
    /// <summary>
    /// Filled from the CreateStepData response in Startx and sent with AddScore and AddStepScore.
    /// PerformGameOver clears it at the end of the run.
    /// </summary>
    string UniqueID = string.Empty;

    /// <summary>
    /// Starts a run: resets run-wide scores, step lists and inputs, picks the level, shows the
    /// level message and fills the image pool. It then registers the game ID and asks the server
    /// for a step-data ID. The round itself waits for OnContinuePressed.
    /// </summary>
    public void Startx(int levelToLoad = 1)
    {
        UIController.IsPlayingGame = true;

        // A tick sound left over from an earlier session would otherwise fire partway into this
        // one.
        CancelInvoke("PlayTickSound");
        currentScore = 0;
        currentLevelScore = 0;
        incorrectScore = 0;
        stepTimeCorrect.Clear();
        inactiveCount = 0;
        stepTimeInCorrect.Clear();

        rectangle.value = "0";
        circle.value = "0";
        triangle.value = "0";
        square.value = "0";

        // Right after the tutorial, the tutorial overlay is faded out from its current alpha, and
        // the level message waits until that fade is over. In this branch currentLevel is not set
        // from levelToLoad and keeps its current value.
        if (ShappyTutorial.tutJustEnded)
        {
            OverlayAlpha.from = OverlayAlpha.GetComponent<UIWidget>().alpha;
            OverlayAlpha.to = 0;
            OverlayAlpha.ResetToBeginning();
            OverlayAlpha.Play();
            Invoke("ShowFirstInstruction", OverlayAlpha.duration);
            ShappyTutorial.tutJustEnded = false;
        }
        else
        {
            // Casts the number straight to the enum: 1 to 4 map to ONE to FOUR. The default of 1
            // starts at the first level.
            currentLevel = (Level)levelToLoad;
            ShowFirstInstruction();
        }
        PopupManager.inst.OnNoPressed = null;
        // Must run after currentLevel is set, since it fills the pool for that level.
        UpdateImageList();
        currentGameID = 4;
        GameController.instance.currentGameID = currentGameID;

        // When a connection is available, the ID is requested at once. Otherwise the same request
        // is wrapped in a callback that CheckExplicitCall runs only once the player has confirmed
        // a working connection.
        if (ServiceCall.instance.checkConnection())
        {
            ServiceCall.CreateStepData(currentGameID, (string result) =>
            {
                Debug.Log(result);
                // The response arrives as a quoted string, so the quotes are removed before the ID
                // is stored here and in ServiceCall.currUniqueId.
                UniqueID = result.Replace("\"", string.Empty);
                ServiceCall.currUniqueId = UniqueID;
            });
        }
        else
        {
            System.Action callback = () =>
            {
                ServiceCall.CreateStepData(currentGameID, (string result) =>
                {
                    Debug.Log(result);
                    UniqueID = result.Replace("\"", string.Empty);
                    ServiceCall.currUniqueId = UniqueID;
                });
            };
            CheckExplicitCall(callback);
        }

        //Label for ScoreSheet
        scoreLabel = transform.FindChild("Design/Right/TimeImage/Score/Label").GetComponent<UILabel>();
        // These labels are found by child path at start. The check logs an error when the found
        // child carries no UILabel.
        if (scoreLabel == null)
        {
            Debug.LogError("Scorelabel not referenced");
        }
        scoreLabel.text = currentLevelScore.ToString();
        LEVELLABEL = transform.FindChild("Design/Right/TimeImage/Left/LevelNumber").GetComponent<UILabel>();
        if (LEVELLABEL == null)
        {
            Debug.LogError("Level label not referenced");
        }
        LEVELLABEL.text = "Level " + ((int)currentLevel).ToString();
        // Analytics errors are caught and ignored so they cannot stop the game from starting.
        try
        {
            UIController.instance.GoogleTracking.LogEvent("Game", "Start Playing", "Shappy", (long)currentLevel);
        }
        catch (Exception)
        { }
        // Per-level lists are cleared here as well as the run-wide ones, so a new run starts with
        // empty lists at both scopes.
        stepTimeCorrect_level.Clear();
        stepTimeInCorrect_level.Clear();
        scoreLabel.text = "0";
    }

    /// <summary>
    /// Activates the container for mLevel, deactivates the other three and records it as
    /// currentLevelObject. For END, or any other value, nothing changes and currentLevelObject
    /// keeps its previous object.
    /// </summary>
    void EnableLevel(Level mLevel)
    {
        if (mLevel == Level.ONE)
        {
            Level1.SetActive(true);
            Level2.SetActive(false);
            Level3.SetActive(false);
            Level4.SetActive(false);
            currentLevelObject = Level1;
        }
        else if (mLevel == Level.TWO)
        {
            Level2.SetActive(true);
            Level1.SetActive(false);
            Level3.SetActive(false);
            Level4.SetActive(false);
            currentLevelObject = Level2;
        }
        else if (mLevel == Level.THREE)
        {
            Level3.SetActive(true);
            Level2.SetActive(false);
            Level1.SetActive(false);
            Level4.SetActive(false);
            currentLevelObject = Level3;
        }
        else if (mLevel == Level.FOUR)
        {
            Level4.SetActive(true);
            Level2.SetActive(false);
            Level3.SetActive(false);
            Level1.SetActive(false);
            currentLevelObject = Level4;
        }
    }

    /// <summary>
    /// Rebuilds the pool from the image array of currentLevel. For END the pool is left empty,
    /// which is fine because UpdateLevel goes to game over instead of showing a round.
    /// </summary>
    void UpdateImageList()
    {
        currImages.Clear();
        if (currentLevel == Level.ONE)
        {
            for (int i = 0; i < Images1.Length; i++)
            {
                currImages.Add(Images1[i]);
            }
        }
        else if (currentLevel == Level.TWO)
        {
            for (int i = 0; i < Images2.Length; i++)
            {
                currImages.Add(Images2[i]);
            }
        }
        else if (currentLevel == Level.THREE)
        {
            for (int i = 0; i < Images3.Length; i++)
            {
                currImages.Add(Images3[i]);
            }
        }
        else if (currentLevel == Level.FOUR)
        {
            for (int i = 0; i < Images4.Length; i++)
            {
                currImages.Add(Images4[i]);
            }
        }
    }

    /// <summary>
    /// Shows "Level N" using the enum's integer value, for example "Level 3" for THREE.
    /// </summary>
    void ShowFirstInstruction()
    {
        ShowOverlay("Level " + (int)currentLevel);
    }

    /// <summary>
    /// Fades the message panel in over 0.7 s. Setting the duration here also fixes it for the later
    /// DisableOverlay fade and for the delay in OnContinuePressed.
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

    /// <summary>
    /// Fades the message panel out, reusing the duration last set by ShowOverlay.
    /// </summary>
    void DisableOverlay()
    {
        OverlayInGameAlpha.from = 1;
        OverlayInGameAlpha.to = 0;
        OverlayInGameAlpha.ResetToBeginning();
        OverlayInGameAlpha.Play();
    }

    /// <summary>
    /// Blocks repeated Continue presses until ShowGame clears the flag, so a double tap cannot
    /// schedule two rounds or two tick sounds.
    /// </summary>
    bool isContinuePressed = false;
    /// <summary>
    /// Hides the level message and starts the level. ShowGame follows after the overlay fade, and
    /// the tick sound is set for five seconds before time runs out. With duration 0.7 and
    /// GameSessionTime 60, ShowGame runs at 0.7 s and the tick at 55.7 s after the press. Because
    /// the countdown starts in ShowGame, the tick comes at 55 s on the countdown.
    /// </summary>
    public void OnContinuePressed()
    {
        InactivityTimer = 0f;
        if (isContinuePressed)
            return;
        isContinuePressed = true;
        // Clears the finish flag set when the previous level ended. Without this, ShowGame would
        // return at once and no round would start.
        IsGameFinished = false;

        DisableOverlay();

        TweenAlpha tween = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
        tween.from = 0f;
        tween.to = 1f;
        tween.ResetToBeginning();
        tween.Play();
        // A fresh level starts the consecutive-tap check from zero.
        currentTapCount = 0;
        Invoke("ShowGame", OverlayInGameAlpha.duration);
        Invoke("PlayTickSound", OverlayInGameAlpha.duration + GameSessionTime - 5);
        UIController.IsPlayingGame = true;
    }

    /// <summary>
    /// Starts one round: it activates the level container, draws a random image from the pool for
    /// each child, then fades the set in and schedules DisableImage two seconds later. It runs at
    /// level start and again after each submission through ShowNextImage; counterTimer keeps
    /// running between rounds.
    /// </summary>
    void ShowGame()
    {
        if (IsGameFinished)
            return;
        // Allows one submission for this round and starts or continues the countdown in Update.
        IsSubmitPressed = false;
        IsGameStarted = true;
        InactivityTimer = 0f;
        // Clears the green and red marks left by the previous round's scoring.
        ColorLabels(Color.white);
        Answerbox.gameObject.SetActive(false);
        EnableLevel(currentLevel);
        currShownImages.Clear();
        isContinuePressed = false;
        for (int i = 0; i < currentLevelObject.transform.childCount; i++)
        {
            UITexture tex = currentLevelObject.transform.GetChild(i).GetComponentInChildren<UITexture>();
            // Random.Range with int arguments excludes the upper bound, so the index is always
            // between 0 and Count - 1.
            Texture2D rand = currImages[UnityEngine.Random.Range(0, currImages.Count)];
            tex.mainTexture = rand;
            currShownImages.Add(rand);
            // Resizes the widget to the texture's own pixel size, so images of different sizes
            // keep their proportions.
            tex.MakePixelPerfect();
            // Removing the drawn image keeps images from repeating until every image in the pool
            // has been shown once.
            currImages.Remove(rand);
            Debug.LogError(currImages.Count + " :::" + rand.name);
            // Refills the pool as soon as it runs dry, even inside the loop. With one image left
            // and three children, the second and third draws come from a full pool, so one image
            // can be shown twice in the same round.
            if (currImages.Count == 0)
            {
                UpdateImageList();
            }
        }

        // The container's own TweenAlpha fades all its images together. DisableImage reads this
        // same reference to fade them out.
        ReferenceImage = currentLevelObject.GetComponent<TweenAlpha>();
        ReferenceImage.from = 0;
        ReferenceImage.to = 1;
        ReferenceImage.ResetToBeginning();
        ReferenceImage.Play();
        // The images stay up for two seconds from the start of the fade-in before they begin to
        // fade out.
        Invoke("DisableImage", 2f);
    }

    /// <summary>
    /// Fades the images out, then opens the answer box once that fade has finished, so the answers
    /// can no longer be compared with the pictures on screen.
    /// </summary>
    void DisableImage()
    {
        if (IsGameFinished)
            return;
        ReferenceImage.from = 1;
        ReferenceImage.to = 0;
        ReferenceImage.ResetToBeginning();
        ReferenceImage.Play();
        Invoke("EnableAnswerBox", ReferenceImage.duration);
    }

    /// <summary>
    /// Sets all four counts to "0", then activates the answer box and fades it in.
    /// </summary>
    void EnableAnswerBox()
    {
        if (IsGameFinished)
            return;
        rectangle.value = "0";
        circle.value = "0";
        triangle.value = "0";
        square.value = "0";
        Answerbox.gameObject.SetActive(true);
        Answerbox.from = 0;
        Answerbox.to = 1;
        Answerbox.ResetToBeginning();
        Answerbox.Play();
    }

    /// <summary>
    /// Set by OnSubmitPressed and cleared by ShowGame. HandleGameEnd reads it to decide whether the
    /// inputs on screen still need scoring.
    /// </summary>
    bool IsSubmitPressed = false;
    /// <summary>
    /// Scores the player's four counts against the expected totals, marks each shape green or red,
    /// updates scores and step data, and schedules the next round. It also counts rounds where
    /// every count was left at 1 and restarts the level after five such rounds in a row.
    /// </summary>
    public void OnSubmitPressed()
    {
        InactivityTimer = 0f;
        // Submits in the last 0.2 seconds are ignored. The end-of-session path scores the current
        // inputs through OnSubmitExplicitly instead.
        if (counterTimer >= GameSessionTime - 0.2f)
        {
            return;
        }
        // Ignores a second press in the same round, which would score the same answer twice.
        if (IsSubmitPressed)
            return;
        IsSubmitPressed = true;
        // Text that is not a plain integer makes int.Parse throw here, after IsSubmitPressed was
        // already set.
        int rec = int.Parse(rectangle.value);
        int cir = int.Parse(circle.value);
        int squ = int.Parse(square.value);
        int tri = int.Parse(triangle.value);

        var answers = returnAnswers();

        int circ = answers.circleCount;
        int squa = answers.squareCount;
        int recc = answers.rectangleCount;
        int trii = answers.triangleCount;

        // Any mismatch takes the incorrect branch, where each shape is judged on its own. A shape
        // counts as correct when the entry equals the expected count and is not zero, and as
        // incorrect when either side is non-zero; shapes at zero on both sides are skipped.
        // Example: expected 2,0,3,1 (circle, square, rectangle, triangle), entered 2,0,2,1. Circle
        // and triangle score, square is skipped and rectangle is wrong, so the score rises by 2
        // and incorrectScore by 1, with three AddStepData calls.
        if (cir != circ || squ != squa || rec != recc || tri != trii)
        {
            // Fades the answer box out and starts the next round one second later.
            ShowNextImage("Incorrect!");
            AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
            List<UIInput> green = new List<UIInput>();
            List<UIInput> red = new List<UIInput>();
            if (cir == circ && cir != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(circle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (cir != 0 || circ != 0)
            {
                incorrectScore++;
                red.Add(circle);
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, mTime);
            }

            if (squ == squa && squ != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(square);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (squ != 0 || squa != 0)
            {
                incorrectScore++;
                red.Add(square);
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, mTime);
            }

            if (rec == recc && rec != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(rectangle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (rec != 0 || recc != 0)
            {
                incorrectScore++;
                red.Add(rectangle);
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, mTime);
            }

            if (tri == trii && tri != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(triangle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (tri != 0 || trii != 0)
            {
                incorrectScore++;
                red.Add(triangle);
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, mTime);
            }


            // Green is applied first and red second; the two lists never share an input in this
            // branch, so the order does not matter here.
            ColorLabels(Color.green, green.ToArray());
            ColorLabels(Color.red, red.ToArray());
        }
        else
        {
            // Here all four counts match, so each shape with a non-zero count adds one point and
            // one correct step. Example: expected and entered 2,0,3,1 gives 3 points; square adds
            // nothing because its count is zero.
            correctAns++;
            ShowNextImage("Correct!");
            List<UIInput> green = new List<UIInput>();
            List<UIInput> red = new List<UIInput>();
            if (cir == circ && cir != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(circle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (cir != 0)
            {
                incorrectScore++;
                red.Add(circle);
            }

            if (squ == squa && squ != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(square);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (squ != 0)
            {
                incorrectScore++;
                red.Add(circle);
            }

            if (rec == recc && rec != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(rectangle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (rec != 0)
            {
                incorrectScore++;
                red.Add(circle);
            }

            if (tri == trii && tri != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(triangle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (tri != 0)
            {
                incorrectScore++;
                red.Add(circle);
            }


            ColorLabels(Color.green, green.ToArray());
            ColorLabels(Color.red, red.ToArray());

            AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
        }
        // The label shows the score for the current level, not for the whole run.
        scoreLabel.text = currentLevelScore.ToString();
        // A round where all four entries are exactly 1 adds to the tap count, and any other entry
        // resets it. After five such rounds in a row, a message appears and the level restarts two
        // seconds later.
        if (cir == squ && squ == rec && rec == tri && cir == 1)
        {
            currentTapCount++;
        }
        else
        {
            currentTapCount = 0;
        }
        if (currentTapCount == 5)
        {
            PopupManager.inst.ShowMessageOnly("Consecutive taps detected! Restarting level..");
            Invoke("RestartTheLevel", 2f);
        }
        // Resets the step clock, so the next step time counts from this submission.
        mTime = 0f;
    }

    /// <summary>
    /// Restarts the level after the consecutive-tap check. Incrementing inactiveCount makes this
    /// restart count toward the limit in Update, where a second automatic restart is followed by an
    /// exit on the next inactivity timeout.
    /// </summary>
    void RestartTheLevel()
    {
        CancelInvoke();
        InactivityTimer = 0f;
        DeactivateTimer = 0f;
        PopupManager.inst.OnNoPressed = null;
        RestartLevel();
        inactiveCount++;
        currentTapCount = 0;
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Scores the inputs on screen at the end of the session with the same rules as
    /// OnSubmitPressed, but it does not schedule another round and does not apply the late-press or
    /// one-press guards. HandleGameEnd calls it.
    /// </summary>
    public void OnSubmitExplicitly()
    {
        InactivityTimer = 0f;
        int rec = int.Parse(rectangle.value);
        int cir = int.Parse(circle.value);
        int squ = int.Parse(square.value);
        int tri = int.Parse(triangle.value);

        // An untouched answer box is not scored if fewer than 6 seconds have passed since the last
        // submit. After 6 seconds, all zeros are scored, so every shape with a non-zero expected
        // count becomes an incorrect step.
        if (rec == 0 && cir == 0 && squ == 0 && tri == 0 && mTime < 6f)
        {
            return;
        }
        var answers = returnAnswers();

        int circ = answers.circleCount;
        int squa = answers.squareCount;
        int recc = answers.rectangleCount;
        int trii = answers.triangleCount;

        if (cir != circ || squ != squa || rec != recc || tri != trii)
        {
            // The incorrect path here follows OnSubmitPressed step for step, only without
            // ShowNextImage, since the level is ending.
            AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
            List<UIInput> green = new List<UIInput>();
            List<UIInput> red = new List<UIInput>();
            if (cir == circ && cir != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(circle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (cir != 0 || circ != 0)
            {
                incorrectScore++;
                red.Add(circle);
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, mTime);
            }

            if (squ == squa && squ != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(square);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (squ != 0 || squa != 0)
            {
                incorrectScore++;
                red.Add(square);
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, mTime);
            }

            if (rec == recc && rec != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(rectangle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (rec != 0 || recc != 0)
            {
                incorrectScore++;
                red.Add(rectangle);
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, mTime);
            }

            if (tri == trii && tri != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(triangle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (tri != 0 || trii != 0)
            {
                incorrectScore++;
                red.Add(triangle);
                stepTimeInCorrect.Add(mTime);
                stepTimeInCorrect_level.Add(mTime);
                ServiceCall.AddStepData(false, mTime);
            }


            ColorLabels(Color.green, green.ToArray());
            ColorLabels(Color.red, red.ToArray());
        }
        else
        {
            // Everything matched: each shape with a non-zero count scores a point, as in
            // OnSubmitPressed.
            correctAns++;
            List<UIInput> green = new List<UIInput>();
            List<UIInput> red = new List<UIInput>();
            if (cir == circ && cir != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(circle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (cir != 0)
            {
                incorrectScore++;
                red.Add(circle);
            }

            if (squ == squa && squ != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(square);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (squ != 0)
            {
                incorrectScore++;
                red.Add(circle);
            }

            if (rec == recc && rec != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(rectangle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (rec != 0)
            {
                incorrectScore++;
                red.Add(circle);
            }

            if (tri == trii && tri != 0)
            {
                currentScore++;
                currentLevelScore++;
                green.Add(triangle);
                stepTimeCorrect.Add(mTime);
                stepTimeCorrect_level.Add(mTime);
                ServiceCall.AddStepData(true, mTime);
            }
            else if (tri != 0)
            {
                incorrectScore++;
                red.Add(circle);
            }


            ColorLabels(Color.green, green.ToArray());
            ColorLabels(Color.red, red.ToArray());

            AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
        }
        // Updates the label before HandleGameEnd reads currentLevelScore to decide whether the
        // level was cleared.
        scoreLabel.text = currentLevelScore.ToString();
    }

    /// <summary>
    /// Scheduled by OnContinuePressed for five seconds before time runs out; it plays the tick
    /// sound once.
    /// </summary>
    void PlayTickSound()
    {
        AudioHandler.instance.PlayAudio(AudioHandler.instance.ClockTick);
    }
    /// <summary>
    /// Tears the game down and leaves it: it cancels pending invokes, resets timers, fades out the
    /// UI, clears the overlay, score label and correct-answer count, restores timeScale and calls
    /// ExitGame.
    /// </summary>
    void EndGame()
    {
        CancelInvoke();
        InactivityTimer = 0f;
        DeactivateTimer = 0f;
        ResetElements();
        OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0f;
        scoreLabel.text = "0";
        correctAns = 0;
        Time.timeScale = 1f;
        GameController.instance.ExitGame();
    }

    /// <summary>
    /// Asks the player to restore the connection, then checks it. On success it restores timeScale
    /// and runs Callback. On failure it offers one Retry or Exit. A failed retry or a press on Exit
    /// runs the same teardown as EndGame, and a failed retry also clears the popup handlers first.
    /// </summary>
    void CheckExplicitCall(System.Action Callback)
    {
        PopupManager.inst.ShowPopupWithSingleOption("Please check your internet connection! Press ok when done", () =>
         {
             ServiceCall.instance.checkConnection((bool result0) =>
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
                           ServiceCall.instance.checkConnection((bool result1) =>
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
                                   PopupManager.inst.OnYesPressed = null;
                                   PopupManager.inst.OnNoPressed = null;
                                   CancelInvoke();
                                   InactivityTimer = 0f;
                                   DeactivateTimer = 0f;
                                   ResetElements();
                                   OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0f;
                                   scoreLabel.text = "0";
                                   correctAns = 0;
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
                           correctAns = 0;
                           Time.timeScale = 1f;
                           GameController.instance.ExitGame();
                       });
                 }
             });
         });
    }

    /// <summary>
    /// Runs half a second after each level end to flush server calls that were queued. If offline,
    /// it follows the same popup and retry sequence as CheckExplicitCall but runs
    /// ExecutePendingCallsExplicitly once a connection returns, and exits with a data-lost message
    /// otherwise. If online, it runs any queued calls at once.
    /// </summary>
    void CheckSyncronization()
    {
        ServiceCall.instance.checkConnection((bool result) =>
        {
            if (!result)
            {
                PopupManager.inst.ShowPopupWithSingleOption("Please check your internet connection! Press ok when done", () =>
                 {
                     ServiceCall.instance.checkConnection((bool result0) =>
                     {
                         if (result0)
                         {
                             Time.timeScale = 1f;
                             ServiceCall.instance.ExecutePendingCallsExplicitly();
                         }
                         else
                         {
                             PopupManager.inst.ShowPopupWithOptionsWithCustomButtons("Internet connection required. Game data will be lost!", "Retry", "Exit", () =>
                               {
                                   ServiceCall.instance.checkConnection((bool result1) =>
                                   {
                                       if (result1)
                                       {
                                           Time.timeScale = 1f;
                                           ServiceCall.instance.ExecutePendingCallsExplicitly();
                                       }
                                       else
                                       {
                                           PopupManager.inst.ShowMessageOnly("Game data lost. Exiting..", true);
                                           PopupManager.inst.OnYesPressed = null;
                                           PopupManager.inst.OnNoPressed = null;
                                           CancelInvoke();
                                           InactivityTimer = 0f;
                                           DeactivateTimer = 0f;
                                           ResetElements();
                                           OverlayInGameAlpha.GetComponent<UIWidget>().alpha = 0f;
                                           scoreLabel.text = "0";
                                           correctAns = 0;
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
                                   correctAns = 0;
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
            // This check sits after the branch in the outer callback, so it runs whichever branch
            // was taken, and remaining step data is cleared.
            if (ServiceCall.instance.HasStepData())
            {
                ServiceCall.ClearStepData();
            }
        });
    }

    /// <summary>
    /// Ends a level once the countdown reaches zero. It scores any open answer, decides whether the
    /// level was cleared, unlocks the next level and reports the score when it was, fades out the
    /// round UI, and shows the level-end screen, which then calls UpdateLevel.
    /// </summary>
    void HandleGameEnd()
    {
        // Scores the answer still on screen before the level result is decided, unless it was
        // submitted already or the answer box is not open yet.
        if (!IsSubmitPressed && Answerbox.gameObject.activeInHierarchy)
            OnSubmitExplicitly();
        // Marks play as stopped before any popup or result screen appears.
        UIController.IsPlayingGame = false;
        Debug.Log("Current Score " + currentLevelScore + " Min to clear " + MinimumScoreToClear);
        // Clearing needs at least MinimumScoreToClear correct shapes in this level; with the
        // default of 10, a score of 9 fails and 10 passes.
        if (currentLevelScore >= MinimumScoreToClear)
        {
            HasClearedTheLevel = true;
        }
        else
        {
            HasClearedTheLevel = false;
        }
        if (HasClearedTheLevel)
        {
            // Unlocks the next level, or level 4 again after FOUR, since there is no fifth level.
            LevelManager.instance.UnlockLevel(currentGameID, currentLevel != Level.FOUR ? (int)currentLevel + 1 : (int)currentLevel);
        }


        int mScore = 0;
        bool IsGreen = false;
        // The reported score starts from the server's count of correct steps. Anything above the
        // level's average counts double: with an average of 8 and 12 correct, mScore is 8 + 4 * 2
        // = 16 and IsGreen is true; with 6 correct, mScore is 6.
        int correctClicks = ServiceCall.GetCorrectStepDataScore();
        Debug.LogError("Correct clicks: " + correctClicks);
        if (correctClicks > GameController.GameAverage[3][(int)currentLevel - 1])
        {
            int extra = (correctClicks - GameController.GameAverage[3][(int)currentLevel - 1]);
            mScore = GameController.GameAverage[3][(int)currentLevel - 1] + (extra * 2);
            IsGreen = true;
        }
        else
        {
            mScore = correctClicks;
        }
        if (HasClearedTheLevel)
        {
            // The score is sent only for a cleared level. The response text is only checked for
            // the listed error strings and logged; a failure does not change any game state.
            ServiceCall.AddScore(currentGameID, (int)currentLevel, mScore, UniqueID, (string result) =>
            {
                Debug.Log(result);
                if (result.Contains("An error has occurred") || result.Contains("exceptionMessage") || result.Contains("GameAlreadyRegisteredException"))
                {
                    Debug.Log("error occured while adding score!!");
                }
                else
                {
                    Debug.Log("registered successfully");
                }
            });

            // Exceptions from starting the step-score call are caught and logged. Step data is
            // cleared only when a response arrives.
            try
            {
                ServiceCall.AddStepScore(currentGameID, (int)currentLevel, UniqueID, (string result) =>
                {
                    Debug.Log(result);
                    ServiceCall.ClearStepData();
                });
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        // Stops the pending round steps and the tick sound. The CheckSyncronization call scheduled
        // at the end of this method comes after this cancel, so it is not affected.
        CancelInvoke();
        TweenAlpha tween = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
        tween.from = 1f;
        tween.to = 0f;
        tween.ResetToBeginning();
        tween.Play();
        ReferenceImage = currentLevelObject.GetComponent<TweenAlpha>();
        ReferenceImage.from = currentLevelObject.GetComponent<UIWidget>().alpha;
        ReferenceImage.to = 0;
        ReferenceImage.ResetToBeginning();
        ReferenceImage.Play();

        Answerbox.from = Answerbox.GetComponent<UIWidget>().alpha;
        Answerbox.to = 0;
        Answerbox.ResetToBeginning();
        Answerbox.Play();

        AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);
        // Stopping the game and zeroing counterTimer keeps Update from calling this method again
        // on the next frame.
        IsGameStarted = false;
        counterTimer = 0;
        if (!HasClearedTheLevel)
        {
            // Copies the score and error count now, because the popup callback runs later, after
            // the lines below have cleared the per-level lists and set currentLevelScore to zero.
            int cscore = currentLevelScore;
            int icorrect = stepTimeInCorrect_level.Count;

            PopupManager.inst.ShowPopupWithSingleOption("Well tried! But you need to score atleast " + MinimumScoreToClear.ToString() + " to clear this level", () =>
            {
                LevelEndManager.instance.UpdateLevelEnd(currentGameID, (int)currentLevel, cscore, icorrect, mScore, HasClearedTheLevel, IsGreen, () =>
                {
                    stepTimeCorrect_level.Clear();
                    stepTimeInCorrect_level.Clear();
                    ServiceCall.ClearStepData();
                    UpdateLevel();
                });
            });
        }
        else
        {
            // The counts are evaluated as arguments here, before the clears below, so the
            // level-end screen gets this level's numbers.
            LevelEndManager.instance.UpdateLevelEnd(currentGameID, (int)currentLevel, stepTimeCorrect_level.Count, stepTimeInCorrect_level.Count, mScore, HasClearedTheLevel, IsGreen, () =>
            {
                UpdateLevel();
            });
        }
        // The per-level state is reset for the next level. In the failed case the callback clears
        // the lists again when it finally runs.
        stepTimeCorrect_level.Clear();
        stepTimeInCorrect_level.Clear();
        inactiveCount = 0;
        currentLevelScore = 0;
        Invoke("CheckSyncronization", 0.5f);
    }

    /// <summary>
    /// Restarts the current level: it cancels invokes, resets the UI, takes this level's points off
    /// the run score, removes this level's step times from the run-wide lists and shows the level
    /// message again, so play resumes through OnContinuePressed.
    /// </summary>
    void RestartLevel()
    {
        CancelInvoke();
        ResetElements();
        UIController.IsPlayingGame = false;
        PopupManager.inst.OnmNoPressed();

        string toWrite = string.Empty;
        // Removes only this level's points from the run score. For example, a run score of 15 with
        // 4 from this level drops back to 11.
        currentScore -= currentLevelScore;
        currentLevelScore = 0;
        if (currentLevel == Level.ONE)
        {
            toWrite = "Level 1";
        }
        else if (currentLevel == Level.TWO)
        {
            toWrite = "Level 2";
        }
        else if (currentLevel == Level.THREE)
        {
            toWrite = "Level 3";
        }
        else if (currentLevel == Level.FOUR)
        {
            toWrite = "Level 4";
        }
        LEVELLABEL.text = toWrite;
        ShowOverlay(toWrite);
        // This level's entries sit at the end of the run-wide list, so each pass removes at the
        // first of them while the list shrinks. With 7 entries, 3 of them from this level, the
        // indices are 7-3+0 = 4, then 6-3+1 = 4, then 5-3+2 = 4, which removes the last three
        // entries.
        for (int i = 0; i < stepTimeCorrect_level.Count; i++)
        {
            int index = (stepTimeCorrect.Count - stepTimeCorrect_level.Count) + i;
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
            int index = (stepTimeInCorrect.Count - stepTimeInCorrect_level.Count) + i;
            try
            {
                stepTimeInCorrect.RemoveAt(index);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
        // Cleared only after both loops, since each loop uses the per-level counts to find its
        // starting index.
        stepTimeCorrect_level.Clear();
        stepTimeInCorrect_level.Clear();
        scoreLabel.text = currentLevelScore.ToString();

    }

    /// <summary>
    /// Fades the timer, the level images and the answer box from their current alpha to zero, so
    /// nothing jumps if a fade was still running. It then stops the countdown and clears the server
    /// step data. The restart, end and exit paths all use it.
    /// </summary>
    void ResetElements()
    {
        TweenAlpha tween = TimerLabel.transform.parent.GetComponent<TweenAlpha>();
        tween.from = TimerLabel.transform.parent.GetComponent<UIWidget>().alpha;
        tween.to = 0f;
        tween.ResetToBeginning();
        tween.Play();
        if (currentLevelObject != null)
        {
            ReferenceImage = currentLevelObject.GetComponent<TweenAlpha>();
            ReferenceImage.from = currentLevelObject.GetComponent<UIWidget>().alpha;
            ReferenceImage.to = 0;
            ReferenceImage.ResetToBeginning();
            ReferenceImage.Play();
        }

        Answerbox.from = Answerbox.GetComponent<UIWidget>().alpha;
        Answerbox.to = 0;
        Answerbox.ResetToBeginning();
        Answerbox.Play();

        AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);
        IsGameStarted = false;
        counterTimer = 0;
        ServiceCall.ClearStepData();
    }
    /// <summary>
    /// When called during a GUI pass, this draws a 100 by 100 Exit button in the top-left corner.
    /// Clicking it cancels invokes, resets the UI and leaves the game.
    /// </summary>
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
    /// Adds up the shape tables of every image shown this round. Names are lowercased and stripped
    /// of spaces first, so a texture called "Bird 1" matches "bird1". For Car plus Fan the totals
    /// are 3 circles, 1 square, 1 rectangle and 3 triangles. With no images shown, all four totals
    /// are zero.
    /// </summary>
    ShapeCount returnAnswers()
    {
        ShapeCount shapeCount = new ShapeCount();
        for (int i = 0; i < currShownImages.Count; i++)
        {
            // A name matching none of the cases leaves this dictionary empty, and the key lookups
            // below then throw KeyNotFoundException. Every texture in the pools must therefore
            // normalise to one of the names checked here.
            Dictionary<string, int> Shape = new Dictionary<string, int>();

            if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "badminton")
            {
                Shape = Badminton;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "bottle")
            {
                Shape = Bottle;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "fish")
            {
                Shape = Fish;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "gun")
            {
                Shape = Gun;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "hut")
            {
                Shape = Hut;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "lamp")
            {
                Shape = Lamp;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "pencil")
            {
                Shape = Pencil;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "ship")
            {
                Shape = Ship;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "spinnigtop")
            {
                Shape = Spinningtop;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "tv")
            {
                Shape = tv;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "ballon")
            {
                Shape = Ballon;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "bird1")
            {
                Shape = Bird1;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "car")
            {
                Shape = Car;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "chair")
            {
                Shape = Chair;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "duck")
            {
                Shape = Duck;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "fan")
            {
                Shape = Fan;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "key")
            {
                Shape = Key;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "bin")
            {
                Shape = Bin;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "cooker")
            {
                Shape = Cooker;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "light")
            {
                Shape = Light;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "trolly")
            {
                Shape = Trolly;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "bulb1")
            {
                Shape = Bulb1;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "gun2")
            {
                Shape = Gun2;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "microscope1")
            {
                Shape = Microscope1;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "ride1")
            {
                Shape = Ride1;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "robot")
            {
                Shape = Robot;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "satellite")
            {
                Shape = Satellite;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "tortoise1")
            {
                Shape = Tortoise1;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "rocket")
            {
                Shape = Rocket;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "truck")
            {
                Shape = Truck;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "tv1")
            {
                Shape = tv1;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "bulb")
            {
                Shape = Bulb;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "gun1")
            {
                Shape = Gun1;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "microscope")
            {
                Shape = Microscope;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "plyer")
            {
                Shape = Plyer;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "ride")
            {
                Shape = Ride;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "ship2")
            {
                Shape = Ship2;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "sofa")
            {
                Shape = Sofa;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "tortoise")
            {
                Shape = Tortoise;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "tractor")
            {
                Shape = Tractor;
            }
            else if (currShownImages[i].name.ToLower().Replace(" ", string.Empty) == "windmill")
            {
                Shape = WindMill;
            }

            int mCir = Shape["Circle"];
            int mSqu = Shape["Square"];
            int mRec = Shape["Rectangle"];
            int mTri = Shape["Triangle"];

            shapeCount.circleCount += mCir;
            shapeCount.squareCount += mSqu;
            shapeCount.rectangleCount += mRec;
            shapeCount.triangleCount += mTri;
        }
        return shapeCount;
    }

    /// <summary>
    /// Fades the answer box out and starts the next round one second later, unless the level has
    /// already ended.
    /// </summary>
    void ShowNextImage(string Message)
    {
        if (IsGameFinished)
            return;
        Answerbox.from = 1;
        Answerbox.to = 0;
        Answerbox.ResetToBeginning();
        Answerbox.Play();
        Invoke("ShowGame", 1f);
    }

    /// <summary>
    /// Colours all four count labels. ShowGame calls it with white to clear the previous round's
    /// marks.
    /// </summary>
    void ColorLabels(Color mColor)
    {
        rectangle.GetComponent<UILabel>().color = mColor;
        circle.GetComponent<UILabel>().color = mColor;
        square.GetComponent<UILabel>().color = mColor;
        triangle.GetComponent<UILabel>().color = mColor;
    }

    /// <summary>
    /// Colours only the given inputs' labels; the submit methods use it to mark shapes green or
    /// red.
    /// </summary>
    void ColorLabels(Color mColor, UIInput[] mLabels)
    {
        for (int i = 0; i < mLabels.Length; i++)
        {
            mLabels[i].GetComponent<UILabel>().color = mColor;
        }
    }

    /// <summary>
    /// Runs after the level-end screen. It advances the level only if it was cleared, so a failed
    /// level is played again, then refills the pool and either ends the run at END or shows the
    /// next level's message for the next Continue press.
    /// </summary>
    void UpdateLevel()
    {
        // Deactivates the answer box once its fade-out from HandleGameEnd is over.
        Invoke("DisableAnswers", Answerbox.duration);
        // Incrementing the enum adds one to its value, so FOUR (4) becomes END (5).
        if (HasClearedTheLevel)
            currentLevel++;
        UpdateImageList();
        correctAns = 0;
        if (currentLevel == Level.END)
        {
            PerformGameOver();


            try
            {
                UIController.instance.GoogleTracking.LogEvent("Game", "End Playing", "Shappy", 1L);
            }
            catch (Exception)
            { }


        }
        else
        {
            string toWrite = string.Empty;
            if (currentLevel == Level.ONE)
            {
                toWrite = "Level 1";
            }
            else if (currentLevel == Level.TWO)
            {
                toWrite = "Level 2";
            }
            else if (currentLevel == Level.THREE)
            {
                toWrite = "Level 3";
            }
            else if (currentLevel == Level.FOUR)
            {
                toWrite = "Level 4";
            }
            LEVELLABEL.text = toWrite;
            ShowOverlay(toWrite);

            try
            {
                // Logs the level just finished after a clear: clearing level 2 sets currentLevel
                // to 3 and logs 2.
                UIController.instance.GoogleTracking.LogEvent("Game", "End Level", "Shappy", (int)currentLevel - 1);
            }
            catch (Exception)
            { }





        }
        // Resets the score label for the next level or for the game-over screen.
        scoreLabel.text = "0";
    }

    void DisableAnswers()
    {
        Answerbox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the run summary from the run-wide step lists. Correct times of 2 and 4 with one
    /// incorrect time of 3 give an average of 3 and a total of 9. The result goes to the game-over
    /// screen along with the run score and the number of incorrect steps.
    /// </summary>
    void PerformGameOver()
    {
        float totalTime = 0;
        float averageTime = 0f;
        for (int i = 0; i < stepTimeCorrect.Count; i++)
        {
            totalTime += stepTimeCorrect[i];
        }
        // With no correct steps this divides by zero; float division then gives NaN rather than
        // throwing. totalTime then goes on to also add the incorrect times, so it ends as the
        // total time of all steps.
        averageTime = totalTime / stepTimeCorrect.Count;
        for (int i = 0; i < stepTimeInCorrect.Count; i++)
        {
            totalTime += stepTimeInCorrect[i];
        }
        GameController.instance.ShowGameOverShappy(totalTime, currentScore, stepTimeInCorrect.Count, averageTime);
        // Clears the ID received in Startx; the next run gets a new one from its own
        // CreateStepData response.
        UniqueID = string.Empty;
    }

    /// <summary>
    /// HandleGameEnd compares the per-level score against this value; equal or higher clears the
    /// level.
    /// </summary>
    public int MinimumScoreToClear = 10;
    public UILabel scoreLabel;
    /// <summary>
    /// Run-wide score across levels. RestartLevel subtracts the restarted level's share, and
    /// PerformGameOver reports it.
    /// </summary>
    private int currentScore = 0;
    int currentLevelScore = 0;
    /// <summary>
    /// Counts shapes scored as incorrect across the run; only Startx resets it.
    /// </summary>
    int incorrectScore = 0;

    public UILabel LEVELLABEL;
    /// <summary>
    /// Seconds without player input before the inactivity popup appears. Every handler that takes
    /// input resets InactivityTimer to zero.
    /// </summary>
    public float InactivityThreshold = 15f;
    float InactivityTimer = 0f;
    /// <summary>
    /// Real-time seconds the inactivity popup may stay open before the game restarts the level or
    /// exits on its own.
    /// </summary>
    public float DeactivateThreshold = 10f;
    float DeactivateTimer = 0f;
    /// <summary>
    /// Automatic restarts in this level, from inactivity or repeated taps. When it reaches 2, the
    /// next timeout exits the game instead of restarting; Startx and HandleGameEnd reset it.
    /// </summary>
    int inactiveCount = 0;
    /// <summary>
    /// Consecutive submissions with every count at 1; five in a row restart the level.
    /// </summary>
    int currentTapCount = 0;
    bool WasSameHitBefore = false;
    /// <summary>
    /// Set in HandleGameEnd and read later by UpdateLevel, which runs only after the level-end
    /// screen closes.
    /// </summary>
    bool HasClearedTheLevel = false;
    /// <summary>
    /// Each frame it checks for inactivity, advances the step clock and the level countdown, and
    /// ends the level when the countdown runs out.
    /// </summary>
    void Update()
    {
        InactivityTimer += Time.deltaTime;
        // The popup appears only during play, while not paused, and not in the last 15 seconds:
        // with a 60 second session, only before 45 s have elapsed.
        if (InactivityTimer > InactivityThreshold && Time.timeScale >= 1 && counterTimer < GameSessionTime - 15f && IsGameStarted)
        {
            // While the level message is fully shown, idle time is not counted, because the player
            // is only expected to press Continue.
            if (OverlayInGameAlpha.GetComponent<UIWidget>().alpha >= 1f)
            {
                InactivityTimer = 0f;
                return;
            }
            // Resume unpauses and resets both timers. Exit zeroes both scores, resets the UI and
            // leaves the game.
            PopupManager.inst.ShowPopupWithOptions("Inactivity Detected, Resume?", () =>
             {
                 InactivityTimer = 0f;
                 DeactivateTimer = 0f;
                 Time.timeScale = 1f;
                 return;
             }, () =>
             {
                 CancelInvoke();
                 InactivityTimer = 0f;
				 currentLevelScore=0;
				 currentScore=0;
                 ResetElements();
                 Time.timeScale = 1f;
                 GameController.instance.ExitGame();
                 DeactivateTimer = 0f;
                 return;
             });
            DeactivateTimer = 0f;
            // Pausing with timeScale 0 also fails the timeScale check above on later frames, so
            // the popup is shown only once.
            Time.timeScale = 0f;
            return;
        }
        // This block also runs when the player is idle in the last 15 seconds without a popup, but
        // the action below needs timeScale 0, so the countdown only acts while the popup has the
        // game paused.
        if (InactivityTimer > InactivityThreshold)
        {
            // unscaledDeltaTime is used because deltaTime is 0 while timeScale is 0. Without it the
            // countdown would never advance while the inactivity popup is open.
            DeactivateTimer += Time.unscaledDeltaTime;
            if (DeactivateTimer >= DeactivateThreshold)
            {
                if (Time.timeScale == 0f)
                {
                    // After two automatic restarts, the third timeout exits the game. Before that,
                    // the level restarts and the count goes up.
                    if (inactiveCount == 2)
                    {
                        CancelInvoke();
                        InactivityTimer = 0f;
                        DeactivateTimer = 0f;
                        ResetElements();
                        currentLevelScore = 0;
                        currentScore = 0;
                        Time.timeScale = 1f;
                        GameController.instance.ExitGame();
                        PopupManager.inst.OnmNoPressed();

                    }
                    else
                    {
                        CancelInvoke();
                        InactivityTimer = 0f;
                        DeactivateTimer = 0f;
                        PopupManager.inst.OnNoPressed = null;
                        RestartLevel();
                        inactiveCount++;
						Time.timeScale = 1f;
                    }
                }
            }
        }   
        // Scaled time does not advance while the game is paused, so time spent in a popup does not
        // add to the next step time.
        mTime += Time.deltaTime;


        // The label shows whole seconds left. At 12.3 s elapsed, 60 - 12 = 48 gives "00:48"; at
        // 55.5 s it shows "00:04". At 0.2 s the value is 60 and is shown as "01:00".
        if ((IsGameStarted) && counterTimer < GameSessionTime)
        {
            counterTimer += Time.deltaTime;
            if (counterTimer > (int)counterTimer)
            {
                int timeLeft = (int)GameSessionTime - (int)counterTimer;
                if (timeLeft > 9)
                {
                    TimerLabel.text = "00:" + timeLeft.ToString();
                }
                else
                {
                    TimerLabel.text = "00:0" + timeLeft.ToString();
                }
                if (timeLeft > 59f)
                {
                    TimerLabel.text = "01:00";
                }
            }
        }
        else if (!IsGameFinished && counterTimer >= GameSessionTime)
        {
            // The flag is set before HandleGameEnd, so this branch cannot run again while the
            // level is ending.
            IsGameFinished = true;
            HandleGameEnd();
        }
    }

    /// <summary>
    /// Handler for the plus and minus buttons and for taps on a shape. A shape tap or a "Plus"
    /// button adds one and "Minus" takes one away, never going below zero: "0" with Minus stays 0.
    /// The new value is written to the matching input.
    /// </summary>
    public void OnCalculate(GameObject sender)
    {
        if (this.IsGameFinished == true)
        {
            return;
        }
        InactivityTimer = 0f;
        // By default the target is the first UIInput under the sender's parent, which is the
        // button's own count field. A sender tagged "Shape" carries its input underneath itself.
        UIInput toBeAffected = sender.transform.parent.GetComponentInChildren<UIInput>();
        if (sender.tag == "Shape")
        {
            toBeAffected = sender.GetComponentInChildren<UIInput>();
        }
        // Reads the number from the label's displayed text rather than from the input's value.
        int result = int.Parse(toBeAffected.GetComponent<UILabel>().text);

        if (sender.name == "Plus" || sender.tag == "Shape")
        {
            result++;
        }
        if (sender.name == "Minus")
        {
            result--;
        }

        if (result < 0)
        {
            result = 0;
        }


        toBeAffected.value = result.ToString();
    }
    DateTime currTime;
    /// <summary>
    /// Unity calls this when the app is paused and resumed. A pause of 10 minutes or more abandons
    /// the game on resume, for example 12 minutes, while 9 minutes lets play continue. UTC is used
    /// so a change of local time zone between pause and resume does not distort the span.
    /// </summary>
    void OnApplicationPause(bool Status)
    {
        if (Status)
        {
            currTime = DateTime.UtcNow;
        }
        else
        {
            TimeSpan ts = DateTime.UtcNow.Subtract(currTime);
            Debug.Log("Was offline for " + ts);
            if (ts.TotalMinutes >= 10)
            {
                CancelInvoke();
                ResetElements();
                GameController.instance.ExitGame();
            }
        }
    }
}
