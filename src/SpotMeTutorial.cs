/*
 * Runs the tutorial as a timed chain of Invoke calls. Startx fades the overlay in.
 * InitializeTutorial, EnableUpperText, StartHandPingPongAndFrame and AskQuestion then reveal the
 * text, the owl picture, the question and the answers while a hand tween points at each. The first
 * right tap ends this intro and starts a sample game. In it, ShowData shows a random sprite with a
 * heading, and the player judges whether they match. canTap blocks taps from each answer until the
 * next round has grown in. Three correct answers finish the tutorial; five wrong ones exit it and
 * store 0 under the SpotMeTutorial preference key.
 */
using UnityEngine;

public class SpotMeTutorial : MonoBehaviour {

	public UILabel Indicator, Heading;
	public UIEventTrigger Right, Wrong;
	public TweenAlpha OverlayAlpha, designalpha;

	public GameObject Hand, UpperText, FrameImage, Question, Answers;

	public AnimationCurve IntroCurve,SampleGameCurve;
	UISprite initSprite;

	public Vector3 TextUpPosition, TextDownPosition;
	public Vector3 ImageUpPosition, ImageDownPosition;
	public Vector3 AnsUpPosition, AnsDownPosition;
	public UIAtlas characters;

	bool isPlayingSampleGame;

	public Vector3 frameTarget,targetScale;

	bool canTap = true;
	int correctCount,incorrectCount;

	/// <summary>
	/// Entry point: it resets the counts and fades the overlay from 0 to 1 over 0.7 s, and
	/// InitializeTutorial follows one second later.
	/// </summary>
	public void Startx(){

		UpperText.GetComponent<UIWidget> ().alpha = 0;
		FrameImage.GetComponent<UIWidget> ().alpha = 0;
		FrameImage.GetComponentInChildren<UISprite>().spriteName = "Owl";
		Question.GetComponent<UIWidget> ().alpha = 0;
		Answers.GetComponent<UIWidget> ().alpha = 0;

		OverlayAlpha.from = 0;
		OverlayAlpha.to = 1;
		OverlayAlpha.duration = 0.7f;
		OverlayAlpha.ResetToBeginning ();
		OverlayAlpha.Play ();

		ShowOverlay ("Tutorial");

		Invoke ("InitializeTutorial", 1);
		isPlayingSampleGame = false;

		correctCount = 0;
		incorrectCount = 0;

		// The intro always shows the owl sprite with a matching "Owl" heading.
		FrameImage.transform.localScale = new Vector3 (0.3820355f, 0.3820355f, 0.3820355f);
		Heading.text = "Owl";
		FrameImage.GetComponentInChildren<UISprite> ().MakePixelPerfect ();

		UIController.instance.GoogleTracking.LogEvent ("Game", "StartPlaying", "SpotMe Tutorial", 1);

		UIController.IsPlayingGame=true;
	}

	void InitializeTutorial(){
		Indicator.text = string.Empty;

		Hand.GetComponent<TweenAlpha> ().Play ();
		// The next step waits exactly as long as the hand's fade-in.
		Invoke ("EnableUpperText", Hand.GetComponent<TweenAlpha> ().duration);

		// The intro grows the heading and picture with IntroCurve over 1 s. OnRightPressed later
		// switches both to SampleGameCurve over 0.3 s.
		Heading.GetComponentInChildren<TweenScale> ().animationCurve = IntroCurve;
		FrameImage.GetComponentInChildren<UISprite> ().GetComponent<TweenScale> ().animationCurve = IntroCurve;

		Heading.GetComponentInChildren<TweenScale> ().duration = 1;
		FrameImage.GetComponentInChildren<UISprite> ().GetComponent<TweenScale> ().duration = 1;

	}
	void EnableUpperText(){

		TweenAlpha textAlpha = UpperText.GetComponent<TweenAlpha> ();
		textAlpha.from = 0;
		textAlpha.to = 1;
		textAlpha.ResetToBeginning ();
		textAlpha.Play ();

		UpperText.GetComponentInChildren<TweenScale> ().Play ();

		// The chain continues once the text has faded in.
		Invoke ("StartHandPingPongAndFrame",textAlpha.duration);
	}

	void StartHandPingPongAndFrame(){
		TweenPosition pos = Hand.GetComponent<TweenPosition> ();
		pos.from = TextUpPosition;
		pos.to = TextDownPosition;
		pos.style = UITweener.Style.PingPong;
		pos.ResetToBeginning ();
		pos.Play ();

		TweenAlpha frameAlpha = FrameImage.GetComponent<TweenAlpha> ();
		frameAlpha.from = 0;
		frameAlpha.to = 1;
		frameAlpha.ResetToBeginning ();
		frameAlpha.Play ();

		FrameImage.GetComponentInChildren<UISprite> ().GetComponent<TweenScale> ().Play ();

		// The question appears two seconds after the picture starts to fade in.
		Invoke("AskQuestion",2);
	}

	/// <summary>
	/// Points the hand between the picture positions and asks the question two seconds later.
	/// </summary>
	void ChangeHandPositionToFrame(){
		TweenPosition pos = Hand.GetComponent<TweenPosition> ();
		pos.from = ImageUpPosition;
		pos.to = ImageDownPosition;
		pos.style = UITweener.Style.PingPong;
		pos.ResetToBeginning ();
		pos.Play ();

		Invoke("AskQuestion",2);
	}

	/// <summary>
	/// Fades the question in, then the answers, and only after both does the hand start pointing at
	/// the answers.
	/// </summary>
	void AskQuestion(){

		TweenAlpha ques = Question.GetComponent<TweenAlpha> ();
		ques.from = 0;
		ques.to = 1;
		ques.ResetToBeginning ();
		ques.Play ();

		// AddOnFinished stacks delegates, so OnRightPressed clears them before it fades the
		// question out.
		ques.AddOnFinished (delegate {
			TweenAlpha ans = Answers.GetComponent<TweenAlpha> ();
			ans.from = 0;
			ans.to = 1;
			ans.ResetToBeginning ();
			ans.Play ();


			// Clearing first keeps earlier handlers on the answers tween from running again.
			ans.onFinished.Clear ();
			ans.AddOnFinished (delegate {
				TweenPosition pos = Hand.GetComponent<TweenPosition> ();
				pos.from = AnsUpPosition;
				pos.to = AnsDownPosition;
				pos.style = UITweener.Style.PingPong;
				pos.ResetToBeginning ();
				pos.Play ();
			});

		});
	}


	void InvokeOverlay(){
		ShowOverlay ("Great Job! \nLets try to spot images!");
	}

	/// <summary>
	/// The first accepted tap ends the intro. Later taps judge a sample round.
	/// </summary>
	public void OnRightPressed(){
		if (!canTap)
			return;
		
		// Taps stay blocked until EnableTap runs, from DisableOverlay in the intro or from
		// ShowData in a round.
		canTap = false;

		// Intro timing with a 0.7 s overlay: the message changes at 0.7 s, the overlay fades out
		// at 2 s, and the first sample image starts at 2.7 s.
		if (!isPlayingSampleGame) {

			AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
			Invoke ("InvokeOverlay", 0.7f);
			Heading.GetComponentInChildren<TweenScale> ().animationCurve = SampleGameCurve;
			FrameImage.GetComponentInChildren<UISprite> ().GetComponent<TweenScale> ().animationCurve = SampleGameCurve;
			Heading.GetComponentInChildren<TweenScale> ().duration = 0.3f;
			FrameImage.GetComponentInChildren<UISprite> ().GetComponent<TweenScale> ().duration = 0.3f;


			TweenAlpha designTween = designalpha;
			designTween.from = 1;
			designTween.to = 0;
			designTween.ResetToBeginning ();
			designTween.Play ();


			TweenAlpha handAlpha = Hand.GetComponent<TweenAlpha>();
			handAlpha.from = 1;
			handAlpha.to = 0;
			handAlpha.ResetToBeginning ();
			handAlpha.Play ();


			TweenAlpha questionAlpha = Question.GetComponent<TweenAlpha>();
			questionAlpha.from = 1;
			questionAlpha.to = 0;
			questionAlpha.ResetToBeginning ();
			questionAlpha.onFinished.Clear ();
			questionAlpha.Play ();

			Invoke ("DisableOverlay", 2);

			Invoke ("ShowSampleImage", 2+OverlayAlpha.duration);

			isPlayingSampleGame = true;
		} else {
			// "Right" means the heading names the shown sprite, so a match counts as correct.
			if (Heading.text == FrameImage.GetComponentInChildren<UISprite>().spriteName) {
				correctCount++;
				AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
			}
			else {
				AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
				incorrectCount++;
			}

			// Heading and picture shrink to zero so that ShowData can grow the next round from
			// zero.
			TweenScale headingScale = Heading.GetComponent<TweenScale> ();
			headingScale.from = targetScale;
			headingScale.to = Vector3.zero;
			headingScale.ResetToBeginning ();
			headingScale.Play ();

			TweenScale frameScale = FrameImage.GetComponent<TweenScale> ();
			frameScale.from = frameTarget;
			frameScale.to = Vector3.zero;
			frameScale.ResetToBeginning ();
			frameScale.Play ();

			// The check uses equality, so it fires only on the step from 2 to 3. That round
			// schedules DisableTut instead of another ShowData.
			if (correctCount == 3)
				Invoke ("DisableTut", 1);
			else
				Invoke ("ShowData", frameScale.duration);

			// On the fifth wrong answer the screen is hidden and reset to the owl. GameController
			// exits the tutorial 3 s later, and a popup explains the retry.
			if (incorrectCount == 5) {

				GetComponent<UIWidget> ().alpha = 0;
				UpperText.GetComponent<UIWidget> ().alpha = 0;
				FrameImage.GetComponent<UIWidget> ().alpha = 0;
				FrameImage.GetComponentInChildren<UISprite>().spriteName = "Owl";
				Heading.text = "Owl";
				Question.GetComponent<UIWidget> ().alpha = 0;
				Answers.GetComponent<UIWidget> ().alpha = 0;

				GameController.instance.Invoke ("ExitTutorial", 3);
				PlayerPrefs.SetInt ("SpotMeTutorial", 0);

				PopupManager.inst.ShowMessageOnly ("5 correct answers required to complete the tutorial.\n\nTry again!",true);
			}

			Debug.LogError(incorrectCount);
		}
	}

	/// <summary>
	/// Finishes the tutorial: it plays the level-up sound, fades the overlay back in with a closing
	/// message and tells GameController to turn the tutorial off.
	/// </summary>
	void DisableTut(){
		AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);
		OverlayAlpha.from = 0;
		OverlayAlpha.to = 1;
		OverlayAlpha.duration = 0.7f;
		OverlayAlpha.ResetToBeginning ();
		OverlayAlpha.Play ();

		ShowOverlay ("Great Job! Lets Begin!");

		GameController.instance.DisableSpotMeTutorial ();

		UIController.instance.GoogleTracking.LogEvent ("Game", "Completed Playing", "SpotMe Tutorial", 1);

	}

	/// <summary>
	/// Ignored during the intro, and canTap stays true there. Only the sample game accepts "wrong".
	/// </summary>
	public void OnWrongPressed(){
		if (!canTap)
			return;
		
		if (!isPlayingSampleGame)
			return;

		canTap = false;

		// Mirror of OnRightPressed: a mismatch between heading and sprite counts as correct.
		if (Heading.text != FrameImage.GetComponentInChildren<UISprite>().spriteName) {
			correctCount++;
			AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
		}
		else {
			AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
			incorrectCount++;
		}

		TweenScale headingScale = Heading.GetComponent<TweenScale> ();
		headingScale.from = targetScale;
		headingScale.to = Vector3.zero;
		headingScale.ResetToBeginning ();
		headingScale.Play ();

		TweenScale frameScale = FrameImage.GetComponent<TweenScale> ();
		frameScale.from = frameTarget;
		frameScale.to = Vector3.zero;
		frameScale.ResetToBeginning ();
		frameScale.Play ();

		// Here the next round waits for the design fade's duration rather than the shrink tween's.
		if (correctCount == 3)
			Invoke ("DisableTut", .7f);
		else
			Invoke ("ShowData", designalpha.duration);

		if (incorrectCount == 5) {

			GetComponent<UIWidget> ().alpha = 0;
			UpperText.GetComponent<UIWidget> ().alpha = 0;
			FrameImage.GetComponent<UIWidget> ().alpha = 0;
			FrameImage.GetComponentInChildren<UISprite>().spriteName = "Owl";

			Question.GetComponent<UIWidget> ().alpha = 0;
			Answers.GetComponent<UIWidget> ().alpha = 0;

			GameController.instance.Invoke ("ExitTutorial", 3);
			PlayerPrefs.SetInt ("SpotMeTutorial", 0);
			// This branch also zeroes both counters.
			incorrectCount = 0;
			correctCount = 0;

			PopupManager.inst.ShowMessageOnly ("5 correct answers required to complete the tutorial.\n\nTry again!",true);
		}

		Debug.LogError(incorrectCount);
	}

	/// <summary>
	/// Starts heading and picture at zero scale so that ShowData grows them in after the design
	/// fades in.
	/// </summary>
	void ShowSampleImage(){
		Heading.transform.localScale = Vector3.zero;
		FrameImage.transform.localScale = Vector3.zero;

		TweenAlpha designTween = designalpha;
		designTween.from = 0;
		designTween.to = 1;
		designTween.ResetToBeginning ();
		designTween.Play ();

		Invoke ("ShowData", designalpha.duration);
	}

	void ShowData(){
		// The integer Random.Range excludes its upper bound, so the index runs from 0 to size−1.
		FrameImage.GetComponentInChildren<UISprite> ().spriteName = characters.GetListOfSprites () [Random.Range (0, characters.GetListOfSprites ().size)];
		FrameImage.GetComponentInChildren<UISprite> ().MakePixelPerfect ();

		// The heading copies the shown sprite's name when the toss gives 1. Otherwise it names a
		// second random pick, which still matches if that pick lands on the same sprite.
		Heading.text = Random.Range (0, 2) == 1 ? FrameImage.GetComponentInChildren<UISprite> ().spriteName : characters.GetListOfSprites () [Random.Range (0, characters.GetListOfSprites ().size)];

		TweenScale headingScale = Heading.GetComponent<TweenScale> ();
		headingScale.from = Vector3.zero;
		headingScale.to = targetScale;
		headingScale.ResetToBeginning ();
		headingScale.Play ();

		TweenScale frameScale = FrameImage.GetComponent<TweenScale> ();
		frameScale.from = Vector3.zero;
		frameScale.to = frameTarget;
		frameScale.ResetToBeginning ();
		frameScale.Play ();

		// Taps reopen only once the picture has finished growing.
		Invoke ("EnableTap",frameScale.duration);
	}

	void EnableTap(){
		canTap = true;
	}

	/// <summary>
	/// Only changes the overlay text; OverlayAlpha handles the fading.
	/// </summary>
	void ShowOverlay(string message){
		Indicator.text =  message;
		Debug.Log ("Showing Overlay");
	}

	/// <summary>
	/// Fades the overlay out and reopens taps when the fade ends.
	/// </summary>
	void DisableOverlay(){

		OverlayAlpha.from = 1;
		OverlayAlpha.to = 0;
		OverlayAlpha.ResetToBeginning ();
		OverlayAlpha.Play ();
		Invoke ("EnableTap", OverlayAlpha.duration);
	}
}
