/*
 * Runs a two-phase letter-memory tutorial as a chain of timed Invoke callbacks. Letters appear in
 * the reference labels and are hidden after a delay. The player then types them into the input
 * boxes on an on-screen keyboard and presses submit. In the first phase a mistake replays the same
 * flow, and a fully correct answer switches isSampleGame on. In the second phase each round counts
 * towards correctAns or incorrectAns and new distinct letters follow until targetCorrectAnswer
 * rounds are right, which hands back to GameController and sets tutorialJustOver; five wrong
 * rounds instead schedule GameController's ExitGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TotalRecallTutorial : MonoBehaviour
{
    /// <summary>
    /// Static flag set once the tutorial is completed, readable without a reference to this
    /// component.
    /// </summary>
    public static bool tutorialJustOver = false;
    public UILabel Indicator;
    public Box[] InputBoxes;
    public TweenAlpha TextObject;
    public TweenAlpha OverlayAlpha;
    public TweenAlpha designAlpha;
    public TweenAlpha Keyboard;

    /// <summary>
    /// False during the first, replayed round; true once that round is passed and counted rounds
    /// begin.
    /// </summary>
    private bool isSampleGame = false;
    private bool runOnce = false;
    private int correctAns = 0;
    private int incorrectAns = 0;
    /// <summary>
    /// Number of correct second-phase rounds needed to finish.
    /// </summary>
    private int targetCorrectAnswer = 3;
    private bool hasToVerifyResult = false;
    private bool isSubmitPressed = false;
    private bool isHidingText = false;

    /// <summary>
    /// Start Routine and Generate Text.
    /// </summary>
    public void Startx()
    {
        // A zero-length tween to 0 hides the keyboard at once. The text is made transparent, the
        // overlay fades in over 0.7 s, and EnableTextObject runs after twice that, 1.4 s.
        this.Keyboard.gameObject.SetActive(false);
        this.Keyboard.from = 0f;
        this.Keyboard.to = 0f;
        this.Keyboard.duration = 0f;
        Keyboard.ResetToBeginning();
        Keyboard.Play();
        TextObject.GetComponent<UIWidget>().alpha = 0f;
        OverlayAlpha.from = 0f;
        OverlayAlpha.to = 1f;
        OverlayAlpha.duration = 0.7f;
        OverlayAlpha.ResetToBeginning();
        OverlayAlpha.Play();

        ShowOverlay("Tutorial");
        isSampleGame = false;
        correctAns = 0;
        incorrectAns = 0;
        Invoke("EnableTextObject", 2 * OverlayAlpha.duration);

        // Tracking failures are swallowed so they cannot stop the tutorial.
        try
        {
            UIController.instance.GoogleTracking.LogEvent("Game", "Start Playing", "Total Recall Tutorial", 1);
        }
        catch (System.Exception)
        {

        }
    }



    /// <summary>
    /// Resets the target and generates new text.
    /// </summary>
    public void OnResetPressed()
    {
        // Clears the answers and draws new letters, which may repeat here. The pending HideText is
        // cancelled first, so only the new 5 s timer fires.
        SetKeyboard(false);
        foreach (Box tmpBox in InputBoxes)
        {
            tmpBox.mInput.UpdateValueWithoutEvent(string.Empty);
            tmpBox.mInput.OnDeselect();
        }

        foreach (Box tmpBox in InputBoxes)
        {
            tmpBox.ReferenceLabel.text = ((char)UnityEngine.Random.Range((int)'A', (int)'Z' + 1)).ToString();
            TweenScale scale = tmpBox.ReferenceLabel.GetComponent<TweenScale>();
            scale.from = Vector3.zero;
            scale.to = Vector3.one;
            scale.ResetToBeginning();
            scale.Play();
        }

        CancelInvoke("HideText");
        Invoke("HideText", 5);
    }

    private void EnableTextObject()
    {
        // The inputs cannot be tapped while the letters are on screen; SelectTextbox turns them
        // back on.
        SetColliders(false);
        Indicator.text = string.Empty;
        TextObject.from = 0;
        TextObject.to = 1;
        TextObject.ResetToBeginning();
        TextObject.Play();
        Invoke("EnableTextAndInstruction", TextObject.duration); 
    }

    private void EnableTextAndInstruction() {
		
        // First-phase letters are drawn independently, so the same letter can appear more than
        // once.
        foreach (Box tmpBox in InputBoxes)
        {
            tmpBox.ReferenceLabel.text = ((char)UnityEngine.Random.Range((int)'A', (int)'Z' + 1)).ToString();
            TweenScale scale = tmpBox.ReferenceLabel.GetComponent<TweenScale>();
            scale.from = Vector3.zero;
            scale.to = Vector3.one;
            scale.ResetToBeginning();
            scale.Play();
        }
        ShowOverlay("Now, memorize the text below");
        Invoke("HideText", 5f);     
    }

    /// <summary>
    /// Callback. Hides the generated text.
    /// </summary>
    private void HideText()
    {
        foreach (Box tmpBox in InputBoxes)
        {
            TweenScale scale = tmpBox.ReferenceLabel.GetComponent<TweenScale>();
            scale.from = Vector3.one;
            scale.to = Vector3.zero;
            scale.ResetToBeginning();
            scale.Play();
        }
        Indicator.text = string.Empty;
        // The 0.7 s delay lets the scale-out finish before typing starts.
        Invoke("SelectTextbox", 0.7f);
    }

    /// <summary>
    /// Callback. Select the first Textbox for typing.
    /// </summary>
    private void SelectTextbox()
    {
        SetColliders(true);
        InputBoxes[0].mInput.OnSelected();
        // Setting the keyboard to be visible.
        SetKeyboard(true);
        // Only the first phase shows the typing instruction.
        if(!isSampleGame)
        {
            ShowOverlay("Now, enter the text and\npress submit");
        }
       
    }

    /// <summary>
    /// Disabling the Keyboard.
    /// </summary>
    private void DisableKeyboard() {
        Keyboard.gameObject.SetActive (false);
    }

    /// <summary>
    /// Animates and Sets the In/Out of the keyboard
    /// </summary>
    private void SetKeyboard(bool IsVisible) {
        // Showing clears isSubmitPressed, so one submit is accepted each time the keyboard
        // appears. Hiding fades out over 0.2 s and deactivates the object by Invoke once the fade
        // ends.
        if (IsVisible) {
            isSubmitPressed = false;
            Keyboard.gameObject.SetActive(IsVisible);
        }
        if (!IsVisible) {
            Keyboard.from = 1f;
            Keyboard.to = 0f;
            Keyboard.duration = 0.2f;
            Keyboard.ResetToBeginning ();
            Keyboard.Play ();
            Invoke ("DisableKeyboard", 0.2f);
        } else {
            Keyboard.from = 0f;
            Keyboard.to = 1f;
            Keyboard.duration = 0.2f;
            Keyboard.ResetToBeginning ();
            Keyboard.Play ();
        }
    }
    /// <summary>
    /// Event Trigger whenever there is change in text.
    /// </summary>
    /// <param name="mInput">UIInput</param>
    /// <param name="text">New Value</param>
    public void OnTextEntered(CustomInput mInput, string text)
    {
        // Uppercasing lets typed letters compare equal to the uppercase reference labels.
        mInput.value = text.ToUpper();
        OnTextSubmitted(mInput);

    }

    /// <summary>
    /// Event Trigger ehenever there is submit
    /// </summary>
    public void OnTextSubmitted(CustomInput mInput)
    {
        // Finds which box changed. From the last box, typing ends and every input is disabled;
        // otherwise focus moves to the next box. An input not in InputBoxes leaves index at -1, so
        // focus goes to box 0.
        int index = -1;
        for (int i = 0; i < InputBoxes.Length; i++)
        {
            if (InputBoxes[i].mInput == mInput)
            {
                index = i;
                break;
            }
        }
        // OnTextSubmitted is triggered via OnChange by setting the .value in the code.
        if (index == InputBoxes.Length - 1)
        {
			mInput.OnDeselect ();
			mInput.DisableAllInputs (mInput);
        }
        else
        {
            InputBoxes[index + 1].mInput.OnSelected();
        }
    }

    public void OnSubmitPressed()
    {
        // Repeat presses are ignored until SetKeyboard(true) clears the flag.
        if (isSubmitPressed)
        {
            return;
        }

        isSubmitPressed = true;
        VerifyResult();
    }

    private void DisableTextObject()
    {
        Indicator.text = string.Empty;
        TextObject.from = 1;
        TextObject.to = 0;
        TextObject.ResetToBeginning();
        TextObject.Play();

        // Waits for the fade-out, then resets the boxes and restarts from EnableTextObject 1.4 s
        // later.
        Invoke("ShowTryAgainInstruction", TextObject.duration); 
    }

    private void ShowTryAgainInstruction() {
        ShowOverlay("Lets try again!");
        foreach (Box tmpBox in InputBoxes)
        {
            tmpBox.mInput.UpdateValueWithoutEvent(string.Empty);
            tmpBox.InputLabel.color = Color.white;
            tmpBox.mInput.OnDeselect();
        }
        Invoke("EnableTextObject", 2*OverlayAlpha.duration);       
	}
    /// <summary>
    /// Verify answer if submit is pressed
    /// </summary>
    private void VerifyResult()
    {
        // First phase: any mismatch colours wrong boxes red and right ones green, then the round
        // replays through DisableTextObject after 0.7 s. A fully correct answer fades the design
        // out, switches to the second phase and shows the sample image 2.7 s later.
        if (!isSampleGame)
        {
            string message = string.Empty;
            List<UILabel> wronglist = new List<UILabel>();
            List<UILabel> correctlist = new List<UILabel>();
            foreach (Box tmpBox in InputBoxes)
            {
                if (tmpBox.mInput.value != tmpBox.ReferenceLabel.text)
                {
                    message = "Please try again!";
                    AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
                    wronglist.Add(tmpBox.mInput.GetComponent<UILabel>());
                    SetKeyboard(false);
                }
                else {
                    correctlist.Add(tmpBox.mInput.GetComponent<UILabel>());
                }
            }
            if (wronglist.Count != 0)
            {
                foreach (UILabel lbl in wronglist)
                {
                    lbl.color = Color.red;
                }
                foreach (UILabel lbl in correctlist)
                {
                    lbl.color = Color.green;
                }
                ShowOverlay("Wrong!");
                Invoke("DisableTextObject", 0.7f);
               
            }
            else
            {
                hasToVerifyResult = false;
                SetKeyboard(false);
                AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);
                message = "Great Job! \nLets try some letters!";
                ShowOverlay(message);
                Invoke("DisableOverlay", 2f);
                designAlpha.from = 1f;
                designAlpha.to = 0f;
                designAlpha.ResetToBeginning();
                designAlpha.Play();
                Invoke("ShowSampleImage", 2f + OverlayAlpha.duration);
                isSampleGame = true;
                SetKeyboard(false);
                foreach (Box tmpBox in InputBoxes)
                {
                    tmpBox.mInput.UpdateValueWithoutEvent(string.Empty);
                    tmpBox.mInput.OnDeselect();
                }
            }
        }
        else
        {
            // Second phase: a round counts as correct only if every box matches. Either way,
            // HideInputText clears the inputs 0.5 s later.
            bool allRight = true;
            List<int> wrongBoxes = new List<int>();
            List<int> correctBoxes = new List<int>();
            int i = 0;
            foreach (Box tmpBox in InputBoxes)
            {
                if (tmpBox.mInput.value != tmpBox.ReferenceLabel.text)
                {
                    allRight = false;
                    wrongBoxes.Add(i);
                }
                else
                {
                    correctBoxes.Add(i);
                }
                i++;
            }
            if(allRight)
            {
                foreach(Box tmpBox in InputBoxes)
                {
                    tmpBox.InputLabel.color = Color.green;
                }
                correctAns++;
                SetKeyboard(false);
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
            }
            else
            {
                incorrectAns++;
                foreach(int index in wrongBoxes)
                {
                    InputBoxes[index].InputLabel.color = Color.red;
                }
                foreach(int index in correctBoxes)
                {
                    InputBoxes[index].InputLabel.color = Color.green;
                }
                SetKeyboard(false);
                AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
            }
            Invoke("HideInputText", 0.5f);
        }
    }
    private void HideInputText()
    {
        isHidingText = true;
        foreach (Box tmpBox in InputBoxes)
        {
            tmpBox.mInput.UpdateValueWithoutEvent(string.Empty);
            tmpBox.InputLabel.color = Color.white;
            tmpBox.mInput.OnDeselect();
        }
        // Below the target a new set follows after 1 s. Reaching it, for example on the third
        // correct round, fades the overlay in and ends the tutorial.
        if(correctAns < targetCorrectAnswer)
        {
            if(isSampleGame)
            {
                Invoke("ShowText", 1f);
            }
        }
        else
        {
            OverlayAlpha.from = 0f;
            OverlayAlpha.to = 1f;
            OverlayAlpha.duration = 0.7f;
            OverlayAlpha.ResetToBeginning();
            OverlayAlpha.Play();
            ShowOverlay("Great Job! Lets Begin!");
            AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);
            GameController.instance.DisableTotalRecallTutorial();
            tutorialJustOver = true;

            try
            {
                UIController.instance.GoogleTracking.LogEvent("Game", "End Playing", "Total Recall Tutorial", 1);
            }
            catch (System.Exception)
            {

            }
        }

		// Checked after every counted round. At five wrong rounds the tutorial is hidden, pending
		// Invokes are cancelled, the counters are reset and GameController exits 3 s later.
		if (incorrectAns == 5) {
			this.GetComponent<UIWidget>().alpha = 0;
			SetKeyboard (false);
			gameObject.SetActive(false);
			Keyboard.gameObject.SetActive (false);
			Keyboard.GetComponent<UIWidget> ().alpha = 0;
			TextObject.GetComponent<UIWidget> ().alpha = 0;
			CancelInvoke ();
			GameController.instance.Invoke("ExitGame",3f);
			incorrectAns = 0;
			correctAns = 0;
			Keyboard.to = 0;
			PopupManager.inst.ShowMessageOnly("5 correct answers required to complete the tutorial.\n\nTry again!", true);
		}
    }

    /// <summary>
    /// A sample reference image for kids.
    /// </summary>
    void ShowSampleImage()
    {
        designAlpha.from = 0f;
        designAlpha.to = 1f;
        designAlpha.ResetToBeginning();
        designAlpha.Play();
        // ShowText waits until the image has faded in.
        Invoke("ShowText", designAlpha.duration);
    }

    /// <summary>
    /// Shows a new set of distinct random letters.
    /// </summary>
    void ShowText()
    {
        runOnce = false;
        SetColliders(false);
        List<int> intList = new List<int>();
        // Each chosen letter is removed from the A-to-Z pool, so the letters in one set are
        // distinct; with three boxes there are 26 × 25 × 24 possible sets.
        for(int i = (int)'A'; i < (int)'Z' + 1; i++)
        {
            intList.Add(i);
        }
        
        foreach (Box tmpBox in InputBoxes)
        {
            int idx = UnityEngine.Random.Range(0, intList.Count);
            tmpBox.ReferenceLabel.text = ((char)intList[idx]).ToString();
            intList.Remove(intList[idx]);
            TweenScale scale = tmpBox.ReferenceLabel.GetComponent<TweenScale>();
            scale.from = Vector3.zero;
            scale.to = Vector3.one;
            scale.ResetToBeginning();
            scale.Play();
        }
        if(InputBoxes[0].ReferenceLabel.text == InputBoxes[1].ReferenceLabel.text && InputBoxes[1].ReferenceLabel.text == InputBoxes[2].ReferenceLabel.text)
        {
            InputBoxes[0].ReferenceLabel.text = ((char)UnityEngine.Random.Range((int)'A', (int)'Z' + 1)).ToString();
        }
        Invoke("HideText", 2f);
    }

    private void ShowOverlay(string message)
    {
        Indicator.text = message;
        Debug.Log("Showing Overlay");
    }
   
    private void DisableOverlay()
    {
        OverlayAlpha.from = 1f;
        OverlayAlpha.to = 0f;
        OverlayAlpha.ResetToBeginning();
        OverlayAlpha.Play();
    }

    /// <summary>
    /// Eanble/disable the text boxes.
    /// </summary>
    /// <param name="isVisible"></param>
    private void SetColliders(bool isVisible)
    {
        // Toggles each input's BoxCollider, which decides whether the box can be tapped.
        foreach (Box tmpBox in InputBoxes)
        {
            tmpBox.mInput.GetComponent<BoxCollider>().enabled = isVisible;
        }
    }
}
