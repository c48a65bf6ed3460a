/*
 * Runs a shape-counting tutorial in which a picture is faded in and then hidden, after which an
 * answer box asks how many circles, squares, rectangles and triangles it held. The flow is a chain
 * of Invoke timers: Startx schedules EnableImage, which schedules DisableImage, which schedules
 * EnableAnswerBox, and the UI then calls OnContinuePressed. That method grades the answer and
 * either loops back to EnableImage or ends the run. The steps share currentImage, mCount,
 * correctCount, incorrectCount and IsSubmitPressed. Three correct answers end the tutorial through
 * GameController, five wrong ones hide everything and schedule ExitGame, and OnCalculate steps the
 * counters from buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShappyTutorial : MonoBehaviour
{
	/// <summary>
	/// Set to true when the tutorial is completed; nothing in this class sets it back to false.
	/// </summary>
	public static bool tutJustEnded = false;
	public UILabel Indicator;

	public TweenAlpha OverlayAlpha;
	public TweenAlpha ReferenceImage;
	/// <summary>
	/// Shown in array order through mCount, and each texture's name must match one of the lowercase
	/// names checked in OnContinuePressed.
	/// </summary>
	public Texture[] Images;

	public TweenAlpha Answerbox;
	public UIInput square;
	public UIInput circle;
	public UIInput rectangle;
	public UIInput triangle;
	
	/// <summary>
	/// Answer tables giving the expected count of each shape per image, keyed by the exact strings
	/// "Circle", "Square", "Rectangle" and "Triangle" that OnContinuePressed reads.
	/// </summary>
	private Dictionary<string,int> Bird = new Dictionary<string, int>(){ { "Circle",1},{ "Square",1},{"Rectangle",1}, { "Triangle",1}};//1,1,1,1
	private Dictionary<string,int> Car = new Dictionary<string, int>(){ {"Circle",2},{"Square",0}, {"Rectangle",2}, {"Triangle",0}};//2,0,2,0
	private Dictionary<string,int> Helicopter = new Dictionary<string, int>() { {"Circle",0},{"Square",0}, {"Rectangle",4}, { "Triangle",3}};//0,0,4,3
	private Dictionary<string,int> Hut = new Dictionary<string, int>() { {"Circle",0},{"Square",0}, {"Rectangle",1}, { "Triangle",1}};//0,0,1,1 
	private Dictionary<string,int> Lamp = new Dictionary<string, int>() { {"Circle",0},{"Square",0}, {"Rectangle",2}, {"Triangle",1}};//0,0,2,1
	private Dictionary<string,int> Led = new Dictionary<string, int>() { {"Circle",0},{"Square",0}, {"Rectangle",2}, { "Triangle",1}};//0,0,2,1
	private Dictionary<string,int> Robot = new Dictionary<string, int>() { {"Circle",2},{"Square",1}, {"Rectangle",5}, {"Triangle", 0}};//2,1,5,0
	private Dictionary<string, int> Ship = new Dictionary<string, int>() { {"Circle",0},{"Square",0}, {"Rectangle",4}, { "Triangle",2}};//0,0,4,2
	private Dictionary<string,int> Sun = new Dictionary<string, int>() { {"Circle",1},{"Square",0}, {"Rectangle",0}, { "Triangle",7}};//1,0,0,7
	private Dictionary<string,int> Train = new Dictionary<string, int>() { {"Circle",5},{"Square",1}, {"Rectangle",3}, { "Triangle",2}};//5,1,3,2
	private Dictionary<string,int> Table = new Dictionary<string, int>() { {"Circle",0},{"Square",0}, {"Rectangle",3}, { "Triangle",0}};//0,0,3,0
	private Dictionary<string,int> mTree = new Dictionary<string, int>() { {"Circle",0},{"Square",0}, {"Rectangle",1}, { "Triangle",3}};//0,0,1,3
	private Dictionary<string,int> Truck = new Dictionary<string, int>() { {"Circle",3},{"Square",0}, {"Rectangle",2}, { "Triangle",0}};//3,0,2,0
	private Dictionary<string,int> Pencil = new Dictionary<string, int>() { {"Circle",0},{"Square",0}, {"Rectangle",2}, { "Triangle",1}};//0,0,2,1

	private Texture currentImage;
	private int correctCount;
	private int incorrectCount;
	/// <summary>
	/// Index of the next image to show; Startx does not reset it, so a restarted tutorial carries
	/// on from where the last run stopped.
	/// </summary>
	private int mCount;
	/// <summary>
	/// Blocks repeat submissions until EnableImage starts the next round.
	/// </summary>
	private bool IsSubmitPressed;

	/// <summary>
	/// Entry point that clears the inputs and both counters, fades the overlay in over 0.7s, and
	/// waits 2s before showing the first image.
	/// </summary>
	public void Startx()
	{
		Answerbox.GetComponent<UIWidget>().alpha = 0;
		ReferenceImage.GetComponent<UIWidget>().alpha = 0;
		OverlayAlpha.from = 0f;
		OverlayAlpha.to = 1f;
		OverlayAlpha.duration = 0.7f;
		OverlayAlpha.ResetToBeginning();
		OverlayAlpha.Play();
		ShowOverlay("Tutorial");
		rectangle.value = "0";
		circle.value = "0";
		triangle.value = "0";
		square.value = "0";
		correctCount = 0;
		incorrectCount = 0;
		Invoke("EnableImage",2f);
	}

	void EnableImage()
	{
		IsSubmitPressed = false;
		// The instruction text appears only before the first answer; afterwards the label is
		// cleared.
		if(correctCount > 0 || incorrectCount > 0)
		{
			ShowOverlay(string.Empty);
		}
		else
		{
			ShowOverlay("Count the number of shapes\nof all type in this image");
		}
		currentImage = null;
		// Takes the current image and then advances the index with wraparound: with 14 images,
		// after index 13 mCount becomes 14, which exceeds 13, so it resets to 0. An empty Images
		// array would throw here.
		currentImage = Images[mCount];
		mCount ++;
		if(mCount > Images.Length - 1)
		{
			mCount = 0;
		}
		ReferenceImage.GetComponent<UITexture>().mainTexture = currentImage;
		ReferenceImage.GetComponent<UITexture>().MakePixelPerfect();
		ReferenceImage.transform.localScale = new Vector3(0.7f,0.7f,0.7f);
		ReferenceImage.from = 0f;
		ReferenceImage.to = 1f;
		ReferenceImage.ResetToBeginning();
		ReferenceImage.Play();
		// The image stays up for 5s until the first correct answer, including after wrong answers,
		// and for 2s after that.
		if(correctCount == 0)
		{
			Invoke("DisableImage",5f);
		}
		else
		{
			Invoke("DisableImage",2f);
		}
	}

	void DisableImage()
	{
		ReferenceImage.from = 1f;
		ReferenceImage.to = 0f;
		ReferenceImage.ResetToBeginning();
		ReferenceImage.Play();
		// Waits for the fade-out to finish so the answer box never overlaps the picture.
		Invoke("EnableAnswerBox",ReferenceImage.duration);
	}

	void EnableAnswerBox()
	{
		if(correctCount > 0 || incorrectCount > 0)
		{
			ShowOverlay(string.Empty);
		}
		else
		{
			ShowOverlay("Enter the number of shapes");
		}
		// Resets the inputs to 0 and the labels to white, which clears the green and red feedback
		// from the last try.
		rectangle.value = "0";
		circle.value = "0";
		triangle.value = "0";
		square.value = "0";
		rectangle.GetComponent<UILabel>().color = Color.white;
		square.GetComponent<UILabel>().color = Color.white;
		circle.GetComponent<UILabel>().color = Color.white;
		triangle.GetComponent<UILabel>().color = Color.white;
		Answerbox.gameObject.SetActive(true);
		Answerbox.from = 0f;
		Answerbox.to = 1f;
		Answerbox.ResetToBeginning();
		Answerbox.Play();
	}

	public void OnContinuePressed()
	{
		// After the tutorial completes, EnableImage is no longer scheduled, so this flag stays set
		// and later presses are ignored.
		if(IsSubmitPressed)
		{
			return;
		}
		IsSubmitPressed = true;
		// int.Parse throws if an input holds text that is not an integer.
		int m_Rectangle = int.Parse(rectangle.value);
		int m_Circle = int.Parse(circle.value);
		int m_Square = int.Parse(square.value);
		int m_Triangle = int.Parse(triangle.value);
		Dictionary<string,int> item = new Dictionary<string, int>();
		Debug.Log(Bird["Circle"]);
		// Matches by the lowercased texture name. If no name matches, item stays empty and the
		// lookup below throws KeyNotFoundException.
		if(currentImage.name.ToLower() == "bird"){ item = Bird; }
		else if(currentImage.name.ToLower() == "car"){ item = Car; }
		else if(currentImage.name.ToLower() == "hut"){ item = Hut; }
		else if(currentImage.name.ToLower() == "robot"){ item = Robot; }
		else if(currentImage.name.ToLower() == "table"){ item = Table; }
		else if(currentImage.name.ToLower() == "tree"){ item = mTree; }
		else if(currentImage.name.ToLower() == "truck"){ item = Truck; }
		else if(currentImage.name.ToLower() == "lamp"){ item = Lamp; }
		else if(currentImage.name.ToLower() == "pencil"){ item = Pencil; }
		else if(currentImage.name.ToLower() == "helicopter"){ item = Helicopter; }
		else if(currentImage.name.ToLower() == "led"){ item = Led; }
		else if(currentImage.name.ToLower() == "ship"){ item = Ship; }
		else if(currentImage.name.ToLower() == "sun"){ item = Sun; }
		else if(currentImage.name.ToLower() == "train"){ item = Train; }

		int mCircle = item["Circle"];
		int mSquare = item["Square"];
		int mRectangle = item["Rectangle"];
		int mTriangle = item["Triangle"];		
		// An answer counts as correct only when all four counts match.
		if(m_Circle != mCircle || m_Square != mSquare || m_Rectangle != mRectangle || m_Triangle != mTriangle)
		{
			List<UIInput> correctLabels = new List<UIInput>();
			List<UIInput> incorrectLabels = new List<UIInput>();
			// Per-shape feedback: a matching nonzero count turns green and a mismatch turns red,
			// while a shape that was both expected and entered as 0 stays white. For example, for
			// Car (2,0,2,0), entering 2,0,3,0 gives a green circle, a red rectangle, and a white
			// square and triangle.
			if(m_Circle == mCircle)
			{
				if(m_Circle != 0)
					correctLabels.Add(circle);
			}
			else
			{
				if(m_Circle != 0 || mCircle != 0)
					incorrectLabels.Add(circle);
			}
			if(m_Square == mSquare)
			{
				if(m_Square != 0)
					correctLabels.Add(square);
			}
			else
			{
				if(m_Square != 0 || mSquare != 0)
					incorrectLabels.Add(square);
			}
			if(m_Rectangle == mRectangle)
			{
				if(m_Rectangle != 0)
					correctLabels.Add(rectangle);
			}
			else
			{
				if(m_Rectangle != 0 || mRectangle != 0)
					incorrectLabels.Add(rectangle);
			}
			if(m_Triangle == mTriangle)
			{
				if(m_Triangle != 0)
					correctLabels.Add(triangle);
			}
			else
			{
				if(m_Triangle != 0 || mTriangle != 0)
					incorrectLabels.Add(triangle);
			}
			ColorLabels(Color.green,correctLabels.ToArray());
			ColorLabels(Color.red,incorrectLabels.ToArray());
			ShowNextImage("Incorrect! Lets try again!");
			AudioHandler.instance.PlayAudio(AudioHandler.instance.Wrong);
			incorrectCount ++;
		}
		else
		{
			correctCount++;
			List<UIInput> correctLabels = new List<UIInput>();
			List<UIInput> incorrectLabels = new List<UIInput>();
			if(m_Circle == mCircle)
			{
				if(m_Circle != 0)
					correctLabels.Add(circle);
			}
			else
			{
				if(m_Circle != 0 || mCircle != 0)
					incorrectLabels.Add(circle);
			}
			if(m_Square == mSquare)
			{
				if(m_Square != 0)
					correctLabels.Add(square);
			}
			else
			{
				if(m_Square != 0 || mSquare != 0)
					incorrectLabels.Add(square);
			}
			if(m_Rectangle == mRectangle)
			{
				if(m_Rectangle != 0)
					correctLabels.Add(rectangle);
			}
			else
			{
				if(m_Rectangle != 0 || mRectangle != 0)
					incorrectLabels.Add(rectangle);
			}
			if(m_Triangle == mTriangle)
			{
				if(m_Triangle != 0)
					correctLabels.Add(triangle);
			}
			else
			{
				if(m_Triangle != 0 || mTriangle != 0)
					incorrectLabels.Add(triangle);
			}
			ColorLabels(Color.green,correctLabels.ToArray());
			ColorLabels(Color.red,incorrectLabels.ToArray());
			Debug.LogError(correctCount);
			// The third correct answer finishes the run and returns early, so the Correct sound
			// and the five-miss check are skipped. The first correct answer shows a message and
			// loads the next image after 1s, and the second fades the answer box and loads it
			// after 0.5s.
			if(correctCount == 3)
			{
				ShowOverlay("Great Job!");
				AudioHandler.instance.PlayAudio(AudioHandler.instance.LevelUp);
				GameController.instance.DisableShappyTutorial();
				tutJustEnded = true;
				return;
			}
			else if(correctCount == 1)
			{
				ShowNextImage("Lets try some shapes!");
			}
			else
			{
				Answerbox.from = 1f;
				Answerbox.to = 0f;
				Answerbox.ResetToBeginning();
				Answerbox.Play();
				Invoke("EnableImage",.5f);
			}
			AudioHandler.instance.PlayAudio(AudioHandler.instance.Correct);
		}
		// Misses add up over the whole run and are not reset by correct answers. CancelInvoke
		// stops the EnableImage that ShowNextImage has just scheduled, and only then is this
		// object deactivated.
		if(incorrectCount == 5)
		{
			CancelInvoke();
			Answerbox.GetComponent<UIWidget>().alpha = 0;
			ReferenceImage.GetComponent<UIWidget>().alpha = 0;
			Answerbox.GetComponent<TweenAlpha>().enabled = false;
			ReferenceImage.GetComponent<TweenAlpha>().enabled = false;
			ReferenceImage.Play();
			GetComponent<UIWidget>().alpha = 0;
			gameObject.SetActive(false);
			OverlayAlpha.from = 1f;
			OverlayAlpha.to = 0f;
			OverlayAlpha.ResetToBeginning();
			OverlayAlpha.Play();
			GameController.instance.Invoke("ExitGame",3f);
			incorrectCount = 0;
			correctCount = 0;
			PopupManager.inst.ShowMessageOnly("5 correct answers required to complete the tutorial.\n\nTry again!",true);
		}
	}

	/// <summary>
	/// Fades the answer box out, shows the message, and loads the next image after 1s.
	/// </summary>
	void ShowNextImage(string Message)
	{
		Answerbox.from = 1f;
		Answerbox.to = 0f;
		Answerbox.ResetToBeginning();
		Answerbox.Play();
		ShowOverlay(Message);
		Invoke("EnableImage",1f);
	}

	/// <summary>
	/// Only changes the label text; the overlay's visibility is handled by the OverlayAlpha tween.
	/// </summary>
	void ShowOverlay(string message)
	{
		Indicator.text = message;
		Debug.Log("Showing Overlay");
	}

	/// <summary>
	/// Reverse of the fade-in that Startx starts.
	/// </summary>
	void DisableOverlay()
	{
		OverlayAlpha.from = 1f;
		OverlayAlpha.to = 0f;
		OverlayAlpha.ResetToBeginning();
		OverlayAlpha.Play();
	}

	void ColorLabels(Color mColor, UIInput[] mLabels)
	{
		for(int index = 0; index < mLabels.Length; index++)
		{
			mLabels[index].GetComponent<UILabel>().color = mColor;
		}
	}

	/// <summary>
	/// The sender is either a button whose parent holds the UIInput, or a "Shape"-tagged object
	/// that holds the input itself.
	/// </summary>
	public void OnCalculate(GameObject sender)
	{
		UIInput toBeAffected = sender.transform.parent.GetComponentInChildren<UIInput>();
		if(sender.tag == "Shape")
		{
			toBeAffected = sender.GetComponentInChildren<UIInput>();
		}

		// Reads the label's displayed text, not the input's value.
		int number = int.Parse(toBeAffected.GetComponent<UILabel>().text);
		if(sender.name == "Plus" || sender.tag == "Shape")
		{
			// Plus and shape taps count upward, wrapping from 9 back to 0.
			number = number == 9?0:number+1;
		}
		if(sender.name == "Minus")
		{
			number = number-1;
		}
		// Minus is clamped at 0, so 0 minus 1 gives -1, which becomes 0.
		number = number < 0 ? 0 : number;
		toBeAffected.value = number.ToString();
	}
}
