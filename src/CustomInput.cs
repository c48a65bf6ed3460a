/*
 * A text field drawn with a UILabel and a child caret label that gains focus when clicked.
 * Selecting one input unfocuses every other input in the shared AllInputs list and records it in
 * the static currentInput. Text arrives through UpdateValue, which only writes to a focused input
 * and then fires OnChange. UpdateValueWithoutEvent writes the text with neither step.
 */
using UnityEngine;

public class CustomInput : MonoBehaviour {

	[HideInInspector]
	public  string value; //Value of the input

	[HideInInspector]
	public bool IsFocused;

	static CustomInput[] AllInputs;
	public static CustomInput currentInput;

	[HideInInspector]
	public UILabel InputLabel;

	[HideInInspector]
	public UILabel InputCaret; // The Caret Label


	public EventDelegate OnChange; // Event when change occurs 

	// On Enable
	public void OnEnable(){
		// The list is rebuilt on every enable from the CustomInput objects found in the scene, and
		// all instances share it.
		AllInputs = FindObjectsOfType (typeof(CustomInput)) as CustomInput[];
		InputLabel = GetComponent<UILabel> ();
		// The caret must be the first child and carry a UILabel. It stays hidden until the input
		// is selected.
		InputCaret = transform.GetChild (0).GetComponent <UILabel>();
		InputCaret.gameObject.SetActive(false);

		// Clicking the label calls OnSelected.
		UIEventTrigger trigger = gameObject.AddComponent<UIEventTrigger> ();
		trigger.onClick.Add (new EventDelegate (OnSelected));
	}

	public void OnSelected(){
		IsFocused = true;
		currentInput = this;
		DisableOtherInputs (this);
		InputCaret.gameObject.SetActive (true);

	}

	public void DisableOtherInputs( CustomInput currInput){
		foreach (CustomInput i in AllInputs) {

			if (i != currInput) {
				i.IsFocused = false;
				i.InputCaret.gameObject.SetActive (false);
			}
		}
	}

	public void DisableAllInputs(CustomInput currInput){
		foreach (CustomInput i in AllInputs) {
			i.IsFocused = false;
			i.InputCaret.gameObject.SetActive (false);
		}
	}

	// On Deselect
	public void OnDeselect(){
		IsFocused = false;
		InputCaret.gameObject.SetActive(false);
	}


	public void UpdateValue(string mValue){

		// If this INPUT is Not FOCUSED
		if (!IsFocused) {
			return;
		}

		// Update the Label text
		InputLabel.text =  mValue;

		// Store the value
		this.value =  mValue; 

		OnChange.Execute ();
	}

	/// <summary>
	/// Sets text even on an unfocused input and does not raise OnChange.
	/// </summary>
	public void UpdateValueWithoutEvent(string mValue){
		// Update the Label text
		InputLabel.text =  mValue;

		// Store the value
		this.value = mValue; 
	}


	/// <summary>
	/// Acts on the passed input, not on this one.
	/// </summary>
	public void ChangeFocus(CustomInput mInput){
		mInput.IsFocused = true;
		mInput.OnSelected ();
	}
}
