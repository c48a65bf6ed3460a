/*
 * Runs one shared popup that shows a message with Yes/No buttons, a single Ok button or no
 * buttons, fading a TweenAlpha in on show and out on close. Every Show method resets isPressed,
 * cancels a pending DisablePopup, stores the callbacks it uses and plays the fade-in; every close
 * handler sets isPressed, fades out, schedules DisablePopup after the tween duration and then runs
 * its callback. isPressed blocks repeat closes until DisablePopup or the next Show clears it.
 */
using UnityEngine;

public class PopupManager : MonoBehaviour {

	public static PopupManager inst;
	public TweenAlpha PopupObject;
	public GameObject YesNo;
	public GameObject Ok;
	public UILabel MessageLabel;
	public UILabel YesLabel;
	public UILabel NoLabel;

	/// <summary>
	/// Callbacks stay set after the popup closes and are replaced only by the next Show that
	/// assigns them.
	/// </summary>
	public System.Action OnYesPressed;
	public System.Action OnNoPressed;
	public System.Action OnSingleYesPressed;

	private bool isPressed;
	// Use this for initialization
	void Awake () {
		inst = this;
		// Starts transparent and inactive so the first fade-in begins from alpha 0.
		PopupObject.gameObject.GetComponent<UIWidget> ().alpha = 0;
		PopupObject.gameObject.SetActive (false);
	}


	/// <summary>
	/// Shows the popup with options.
	/// </summary>
	/// <param name="Message">Message.</param>
	/// <param name="Callback">Callback.</param>
	/// <param name="NoCallback">No callback.</param>
	public void ShowPopupWithOptions (string Message, System.Action Callback, System.Action NoCallback = null)
	{
		// Stops a DisablePopup still pending from an earlier close, which would otherwise
		// deactivate this popup partway through.
		CancelInvoke ("DisablePopup");
		isPressed = false;
		MessageLabel.text = Message;
		// Restores the default labels that ShowPopupWithOptionsWithCustomButtons may have changed.
		YesLabel.text = "Yes";
		NoLabel.text = "No";
		AudioHandler.instance.PlayAudio(AudioHandler.instance.Message);
		YesNo.SetActive (true);
		Ok.SetActive (false);
		PopupObject.gameObject.SetActive (true);
		PopupObject.from = 0;
		PopupObject.to = 1;
		PopupObject.ResetToBeginning ();
		PopupObject.Play ();
		OnYesPressed = Callback;
		OnNoPressed = NoCallback;
	}

	public void ShowPopupWithOptionsWithCustomButtons (string Message,string _YesLabel,string _NoLabel, System.Action Callback, System.Action NoCallback)
	{
		// With no argument this cancels every pending Invoke on this component, including a timed
		// OnmNoPressed and RepositionPopup from ShowMessageOnly.
		CancelInvoke ();
		isPressed = false;
		MessageLabel.text = Message;
		AudioHandler.instance.PlayAudio(AudioHandler.instance.Message);
		YesNo.SetActive (true);
		Ok.SetActive (false);
		PopupObject.gameObject.SetActive (true);
		PopupObject.from = 0;
		PopupObject.to = 1;
		PopupObject.ResetToBeginning ();
		PopupObject.Play ();
		OnYesPressed = Callback;
		OnNoPressed = NoCallback;

		// These labels persist until ResetYesNo or ShowPopupWithOptions sets them back.
		YesLabel.text = _YesLabel;
		NoLabel.text = _NoLabel;
	}

	public void ResetYesNo()
	{
		YesLabel.text = "Yes";
		NoLabel.text = "No";
	}
	public void ShowPopupWithoutOptions (string Message)
	{
		CancelInvoke ("DisablePopup");
		isPressed = false;
		MessageLabel.text = Message;
		// Cleared so Ok runs no callback left from an earlier ShowPopupWithSingleOption.
		OnSingleYesPressed = null;

		AudioHandler.instance.PlayAudio(AudioHandler.instance.Message);
		YesNo.SetActive (false);
		Ok.SetActive (true);
		PopupObject.gameObject.SetActive (true);
		PopupObject.from = 0;
		PopupObject.to = 1;
		PopupObject.ResetToBeginning ();
		PopupObject.Play ();
		
	}

	/// <summary>
	/// Shows the popup with single option.
	/// </summary>
	/// <param name="Message">Message.</param>
	/// <param name="CallBack">Call back.</param>
	public void ShowPopupWithSingleOption (string Message, System.Action CallBack)
	{
		CancelInvoke ("DisablePopup");
		isPressed = false;
		MessageLabel.text = Message;

		AudioHandler.instance.PlayAudio (AudioHandler.instance.Message);
		YesNo.SetActive (false);
		Ok.SetActive (true);
		PopupObject.gameObject.SetActive (true);
		PopupObject.from = 0;
		PopupObject.to = 1;
		PopupObject.ResetToBeginning ();
		PopupObject.Play ();
		OnSingleYesPressed = CallBack;

	}

	/// <summary>
	/// No buttons are shown, so this popup stays open until another Show call replaces its content
	/// or a close method is called from code.
	/// </summary>
	public void ShowMessageOnly(string Message)
	{
		CancelInvoke ("DisablePopup");
		isPressed = false;
		MessageLabel.text = Message;

		AudioHandler.instance.PlayAudio(AudioHandler.instance.Message);
		YesNo.SetActive (false);
		Ok.SetActive (false);
		PopupObject.gameObject.SetActive (true);
		PopupObject.from = 0;
		PopupObject.to = 1;
		PopupObject.ResetToBeginning ();
		PopupObject.Play ();
	}

	public void ShowMessageOnly(string Message, bool toDeactivate)
	{
		CancelInvoke ("DisablePopup");
		isPressed = false;
		MessageLabel.text = Message;
		// The label is centred here; RepositionPopup moves it back to (0, 49, 0) after any No
		// close.
		MessageLabel.transform.localPosition = Vector3.zero;

		AudioHandler.instance.PlayAudio(AudioHandler.instance.Message);
		YesNo.SetActive (false);
		Ok.SetActive (false);
		PopupObject.gameObject.SetActive (true);
		PopupObject.from = 0;
		PopupObject.to = 1;
		PopupObject.ResetToBeginning ();
		PopupObject.Play ();
		if(toDeactivate) {
			// Closes itself through the No path after 3 seconds, with no No callback of an earlier
			// popup left to run.
			OnNoPressed = null;
			Invoke("OnmNoPressed",3f);
		}
	}

	/// <summary>
	/// Yes button to close Popup
	/// </summary>
	public void YesPressed()
	{
		// Ignores presses while a close is already under way.
		if(isPressed)
			return;
		
		isPressed = true;
		UIController.instance.IsButtonPressed = false;
		PopupObject.from = 1;
		PopupObject.to = 0;
		PopupObject.ResetToBeginning ();
		PopupObject.Play ();

		Invoke ("DisablePopup", PopupObject.duration);
		// Runs the callback after the fade-out starts, so a popup it opens replaces this one.
		if(OnYesPressed != null)
			OnYesPressed();
	}

	void DisablePopup()
	{
		// Clearing isPressed here lets the next popup's buttons respond.
		PopupObject.gameObject.SetActive (false);
		isPressed = false;
	}

	/// <summary>
	/// Ok button to close Popup
	/// </summary>
	public void OnOkPressed ()
	{
		if(isPressed)
			return;

		isPressed = true;
		UIController.instance.IsButtonPressed = false;
		PopupObject.from = 1;
		PopupObject.to = 0;
		PopupObject.ResetToBeginning ();
		PopupObject.Play ();
		
		Invoke ("DisablePopup", PopupObject.duration);
		// This callback runs after DisablePopup is scheduled; a popup opened here cancels it.
		if(OnSingleYesPressed != null)
			OnSingleYesPressed();
	}

	public void OnmNoPressed()
	{
		if(isPressed)
			return;

		isPressed = true;
		UIController.instance.IsButtonPressed = false;
		PopupObject.from = 1;
		PopupObject.to = 0;
		PopupObject.ResetToBeginning ();
		// Every No close, timed or pressed, schedules the label reset, even when ShowMessageOnly
		// did not move the label.
		Invoke ("RepositionPopup", PopupObject.duration);
		PopupObject.Play ();
		
		Invoke ("DisablePopup", PopupObject.duration);
		if(OnNoPressed != null)
			OnNoPressed();
	}

	void RepositionPopup()
	{
		MessageLabel.transform.localPosition = new Vector3 (0,49,0);
	}

	public bool IsPopupOpened ()
	{
		// Stays true during the fade-out, until DisablePopup deactivates the object.
		return PopupObject.gameObject.activeInHierarchy;
	}
}
