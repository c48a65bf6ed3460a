/*
 * Runs a guided arrow-button tutorial and then a short scored drill, using NGUI tweens and labels.
 * Startx fades the overlay in, and one second later InitializeTutorial starts a fixed chain: Up,
 * Down, Left, Right. At each step the code raises one button's depth, moves the hand toward it,
 * shows its name, and adds a one-shot onPress delegate. Each press handler clears its delegate and
 * starts a 0.6 s coroutine that sets up the next step. After Right, UpdateCallbacks sends all
 * presses to OnAnyButtonPressed, and UpdateText shows random directions. The canTap flag lets each
 * prompt be scored only once.
 */
using UnityEngine;
using System.Collections;

public class WhichWayTutorial : MonoBehaviour
{

    public UILabel Indicator;
    public UILabel CenterLabel;
   /// <summary>
   /// Set to true only when the scored drill is completed; nothing in this class resets it.
   /// </summary>
   public static bool tutJustEnded = false;

    /// <summary>
    /// OnAnyButtonPressed compares the sender's GameObject name with the label text, so these
    /// objects must be named exactly "Up", "Down", "Left" and "Right".
    /// </summary>
    public UIEventTrigger Up, Down, Right, Left;
    public TweenAlpha OverlayAlpha,designAlpha;

    public GameObject Hand;
    /// <summary>
    /// Start and end points of the hand's TweenPosition, chosen per direction by MoveHand.
    /// </summary>
    public Vector3 TopHandPosition_below, TopHandPosition_up, BottomHandPosition_below, BottomHandPosition_up;
    public Vector3 LeftHandPosition_below, LeftHandPosition_up, RightHandPosition_below, RightHandPosition_up;
    public Vector3 LeftPoint, RightPoint, TopPoint, BottomPoint, CenterPoint;


    /// <summary>
    /// The first prompt appears 1 s after the 0.7 s overlay fade starts, so the fade has finished
    /// by then; both counters restart from zero here.
    /// </summary>
    public void Startx()
    {
        OverlayAlpha.from = 0f;
        OverlayAlpha.to = 1f;
        OverlayAlpha.duration = 0.7f;
        OverlayAlpha.ResetToBeginning();
        OverlayAlpha.Play();
        ShowOverlay("Tutorial");
        Invoke("InitializeTutorial", 1f);
        CenterLabel.text = string.Empty;
        correctCount = 0; incorrectCount = 0;
        UIController.IsPlayingGame = true;
        // Any exception thrown by the tracking call is swallowed, so the tutorial still starts if
        // it fails.
        try{
        UIController.instance.GoogleTracking.LogEvent("Game","Start Playing","Which Way Tutorial", 1L);
        }catch(System.Exception){
        }

    }

    void InitializeTutorial()
    {

        MoveHand("Up");
        // Depth 6 draws the active button above widgets with lower depth; the next step drops it
        // back to 3 when it raises the next button.
        Up.GetComponent<UIWidget>().depth = 6;
    
        ShowOverlay("Press Up Arrow");

        StartCoroutine(ChangeCentertext("Up"));

        Up.onPress.Add(new EventDelegate(() =>
            {
              
                OnUpPressed();
           

            }));      
     
    }

    public void OnUpPressed()
    {
        // Clearing first makes the handler fire once, so a double press does not start two OnUp
        // coroutines.
        Up.onPress.Clear();
        StartCenterLabelAnimation();
        StartCoroutine(OnUp());
        CenterLabel.color = Color.green;
    }

    IEnumerator OnUp()
    {
            yield return new WaitForSeconds(0.6f);
            UIController.IsPlayingGame = true;
            AudioHandler.instance.PlayAudio (AudioHandler.instance.Correct);
            ShowOverlay("Press Down Arrow");
            Up.GetComponent<UIWidget>().depth = 3;
            Down.GetComponent<UIWidget>().depth = 6;
            MoveHand("Down");

            StartCoroutine(ChangeCentertext("Down"));

            Up.onPress.Clear();

            Down.onPress.Add(new EventDelegate(() =>
                {

                    OnDownPressed();


                }));

    }

    public void OnDownPressed()
    {
        Down.onPress.Clear();
        StartCenterLabelAnimation();
        StartCoroutine(OnDown());
        CenterLabel.color = Color.green;

    }

    IEnumerator OnDown()
    {
            yield return new WaitForSeconds(0.6f);
            AudioHandler.instance.PlayAudio (AudioHandler.instance.Correct);
            ShowOverlay("Press Left Arrow");
            MoveHand("Left");
            Down.GetComponent<UIWidget>().depth = 3;
            Left.GetComponent<UIWidget>().depth = 6;

            StartCoroutine(ChangeCentertext("Left"));

            Down.onPress.Clear();

            Left.onPress.Add(new EventDelegate(() =>
                {

                    OnLeftPressed();


                }));

    }

    public void OnLeftPressed()
    {
        Left.onPress.Clear();
        StartCenterLabelAnimation();
        StartCoroutine(OnLeft());
        CenterLabel.color = Color.green;

    }

    IEnumerator OnLeft()
    {
            yield return new WaitForSeconds(0.6f);
            AudioHandler.instance.PlayAudio (AudioHandler.instance.Correct);
            ShowOverlay("Press Right Arrow");
            MoveHand("Right");
            Left.GetComponent<UIWidget>().depth = 3;
            Right.GetComponent<UIWidget>().depth = 6;

            StartCoroutine(ChangeCentertext("Right"));

            Left.onPress.Clear();

            Right.onPress.Add(new EventDelegate(() =>
                {

                    OnRightPressed();


                }));

    }

    public void OnRightPressed()
    {
        Right.onPress.Clear();
        StartCenterLabelAnimation();
        StartCoroutine(OnRight());
        CenterLabel.color = Color.green;

    }

    IEnumerator OnRight()
    {
            yield return new WaitForSeconds(0.6f);
            Right.GetComponent<UIWidget>().depth = 3;

            // The hand is hidden right away, and its alpha is also tweened to zero below.
            Hand.SetActive(false);
            ShowOverlay("Great Job! \nLets try some directions!");

            AudioHandler.instance.PlayAudio (AudioHandler.instance.LevelUp);
            // DisableOverlay runs at 2 s and fades over OverlayAlpha.duration (0.7 s from Startx).
            // ShowSampleImage at 2 + 0.7 = 2.7 s therefore starts just as that fade ends.
            Invoke("DisableOverlay", 2f);
            UpdateCallbacks();

            designAlpha.from = 1f;
            designAlpha.to = 0f;
            designAlpha.ResetToBeginning();
            designAlpha.Play();

            TweenAlpha mHand = Hand.GetComponent<TweenAlpha>();
            mHand.from = 1f;
            mHand.to = 0f;
            mHand.ResetToBeginning();
            mHand.Play();
            CenterLabel.text = string.Empty;
           
            Invoke("ShowSampleImage", 2f + OverlayAlpha.duration);

            // The key is written as 1 before the scored drill begins; five wrong answers set it
            // back to 0.
            PlayerPrefs.SetInt("WhichWayTutorial", 1);
     

    }

    void ShowSampleImage()
    {
        designAlpha.from = 0f;
        designAlpha.to = 1f;
        designAlpha.ResetToBeginning();
        designAlpha.Play();
        // UpdateText runs after the fade-in and sets canTap, so scoring starts only once the image
        // is fully shown.
        Invoke("UpdateText", designAlpha.duration);

    }

    int correctCount = 0;
    int incorrectCount = 0;
    bool canTap = false;
    public void OnAnyButtonPressed(GameObject Sender)
    {
        // canTap is false until UpdateText runs and is cleared at the end of each press. Presses
        // during the 0.7 s before the next prompt are ignored.
        if (!canTap)
            return;

        // An empty label means no prompt is showing, for example right after OnRight clears it.
        if (CenterLabel.text == string.Empty)
            return;

        // Example: the label reads "Left" and the player presses the object named "Left", so this
        // counts as correct.
        if (Sender.name == CenterLabel.text)
        {
            Debug.Log("Correct Answer");
            CenterLabel.color = Color.green;
            AudioHandler.instance.PlayAudio (AudioHandler.instance.Correct);
            correctCount++;
        }

        else
        {
            Debug.Log("Incorrect Answer");
            CenterLabel.color = Color.red;
            AudioHandler.instance.PlayAudio (AudioHandler.instance.Wrong);
            incorrectCount++;
        }

        // Counts are cumulative, not consecutive. The sequence correct, wrong, wrong, correct,
        // wrong, wrong, wrong fails on the fifth wrong answer while correctCount is 2.
        if (incorrectCount == 5)
       

        {
            GetComponent<UIWidget>().alpha = 0;
            gameObject.SetActive(false);
            PlayerPrefs.SetInt("WhichWayTutorial", 0);
            // Removes the UIButtonMessage components that UpdateCallbacks added, so presses no
            // longer reach OnAnyButtonPressed.
            Object.Destroy(Up.GetComponent<UIButtonMessage>());
            Object.Destroy(Down.GetComponent<UIButtonMessage>());
            Object.Destroy(Left.GetComponent<UIButtonMessage>());
            Object.Destroy(Right.GetComponent<UIButtonMessage>());

            GameController.instance.Invoke("ExitGame", 3f);
            incorrectCount = 0;
            correctCount = 0;
            PopupManager.inst.ShowMessageOnly("5 correct answers required to complete the tutorial." +
                                              "\n\nTry again!", true);

        }

        // Three correct answers end the drill. BeginGame and the controller's
        // DisableWhichWayTutorial are both delayed by the 0.7 s overlay fade.
        if (correctCount == 3)
        {
            OverlayAlpha.from = 0f;
            OverlayAlpha.to = 1f;
            OverlayAlpha.duration = 0.7f;
            OverlayAlpha.ResetToBeginning();
            OverlayAlpha.Play();

            AudioHandler.instance.PlayAudio (AudioHandler.instance.LevelUp);
            Invoke("BeginGame", OverlayAlpha.duration);
            GameController.instance.Invoke("DisableWhichWayTutorial", OverlayAlpha.duration);
            tutJustEnded = true;

            try{
                UIController.instance.GoogleTracking.LogEvent("Game","End Playing","Which Way Tutorial", 1L);
            }catch(System.Exception){
            }

        }

        else
        {
            // On any other answer the label fades out, and a new prompt replaces it after 0.7 s.
            StartCenterLabelAnimation();
            Invoke("UpdateText", 0.7f);

        }

        canTap = false;

    }

    void BeginGame()
    {
        ShowOverlay("Great Job! Lets begin!");
    }

    void StartCenterLabelAnimation()
    {
        TweenAlpha mAlpha = CenterLabel.GetComponent<TweenAlpha>();
        mAlpha.from = 1f;
        mAlpha.to = 0f;
        mAlpha.ResetToBeginning();
        mAlpha.Play();
    }

    public Vector3 initScaleLabel;

    void UpdateText()
    {
        canTap = true;
        // Same orange used by ChangeCentertext, which replaces the green or red set when the
        // previous answer was scored.
        CenterLabel.color = new Color32(249, 150, 31, 255);
        CenterLabel.alpha = 1f;
        // Puts the scale back to initScaleLabel before restarting the scale tween, so each prompt
        // starts at the same size.
        CenterLabel.transform.localScale = initScaleLabel;
        Debug.Log(CenterLabel.transform.localScale);
        CenterLabel.GetComponent<TweenScale>().ResetToBeginning();
        CenterLabel.GetComponent<TweenScale>().Play();
        // Draws again until the text differs from the current one, so the same direction never
        // shows twice in a row. From an empty label the first draw is always accepted.
        string final = CenterLabel.text;
        while (CenterLabel.text == final)
            CenterLabel.text = Values[Random.Range(0, Values.Length)];
    }

    /// <summary>
    /// Called once, from OnRight. It clears the step delegates and adds fresh UIButtonMessage
    /// components that route every press to OnAnyButtonPressed with the button as sender.
    /// </summary>
    void UpdateCallbacks()
    {
        Down.onPress.Clear();
        Up.onPress.Clear();
        Left.onPress.Clear();
        Right.onPress.Clear();

        UIButtonMessage downMessage = Down.gameObject.AddComponent<UIButtonMessage>();
        UIButtonMessage upMessage = Up.gameObject.AddComponent<UIButtonMessage>();
        UIButtonMessage leftMessage = Left.gameObject.AddComponent<UIButtonMessage>();
        UIButtonMessage rightMessage = Right.gameObject.AddComponent<UIButtonMessage>();

        downMessage.target = gameObject;
        upMessage.target = gameObject;
        leftMessage.target = gameObject;
        rightMessage.target = gameObject;

        downMessage.functionName = "OnAnyButtonPressed";
        upMessage.functionName = "OnAnyButtonPressed";
        leftMessage.functionName = "OnAnyButtonPressed";
        rightMessage.functionName = "OnAnyButtonPressed";

    }

    private string[] Values = { "Up", "Down", "Left", "Right" };

    IEnumerator ChangeCentertext(string mText)
    {
        // A zero wait still resumes on a later frame, so the label changes one frame after the
        // call.
        yield return new WaitForSeconds(0f);
        CenterLabel.color = new Color32(249, 150, 31, 255);
        CenterLabel.alpha = 1f;
        CenterLabel.text = mText;
        CenterLabel.GetComponent<TweenScale>().ResetToBeginning();
        CenterLabel.GetComponent<TweenScale>().Play();
    }

    void ShowOverlay(string message)
    {
        Indicator.text = message;
        Debug.Log("Showing Overlay");
    }

    void DisableOverlay()
    {
        OverlayAlpha.from = 1f;
        OverlayAlpha.to = 0f;
        OverlayAlpha.ResetToBeginning();
        OverlayAlpha.Play();

        // Clears the text only after the fade-out finishes, so the message does not vanish
        // mid-fade.
        Invoke("EmptyIndicator", OverlayAlpha.duration);
    }

    void EmptyIndicator()
    {
        Indicator.text = string.Empty;
    }

    /// <summary>
    /// Any string other than "Up", "Down" or "Left" falls through to the right-hand positions.
    /// </summary>
    void MoveHand(string direction)
    {
        Vector3 StartPosition, EndPosition;

        if (direction == "Up")
        {
            StartPosition = TopHandPosition_below;
            EndPosition = TopHandPosition_up;
        }

        else if (direction == "Down")
        {
            StartPosition = BottomHandPosition_below;
            EndPosition = BottomHandPosition_up;

        }

        else if (direction == "Left")
        {

            StartPosition = LeftHandPosition_below;
            EndPosition = LeftHandPosition_up;

        }


        else
        {

            StartPosition = RightHandPosition_below;
            EndPosition = RightHandPosition_up;

        }

        TweenPosition mPosition = Hand.GetComponent<TweenPosition>();
        mPosition.from = StartPosition;
        mPosition.to = EndPosition;
        mPosition.ResetToBeginning();
        mPosition.Play();
    }
}
