using UnityEngine;


/// <summary>
/// Passes a text entry box's events to the TotalRecall script three parents up, picking the
/// tutorial or game version by that object's name.
/// </summary>
public class Box : MonoBehaviour {

	public CustomInput mInput; // Custom Input
	public UILabel InputLabel; // Input label
	public UILabel ReferenceLabel; // Reference label

	void OnEnable(){
		

	}

	// Event called when Text is written in input
	public void OnTextChange(){

		// If scene is Tutorial
		if(this.transform.parent.parent.parent.name == "Tutorial"){

			this.transform.parent.parent.parent.GetComponent<TotalRecallTutorial>().OnTextEntered(this.mInput,this.InputLabel.text);

		}else{ // If scene is Game

			this.transform.parent.parent.parent.GetComponent<TotalRecallGame>().OnTextEntered(this.mInput,this.InputLabel.text);
		}
	}

	public void OnTextSubmitted(){
		Debug.Log ("Twxt Submitted");
		// If scene is Tutorial
		if (this.transform.parent.parent.parent.name == "Tutorial") {

			this.transform.parent.parent.parent.GetComponent<TotalRecallTutorial> ().OnTextSubmitted (this.mInput);

		} else { // If scene is Game

			this.transform.parent.parent.parent.GetComponent<TotalRecallGame> ().OnTextSubmitted (this.mInput);
		}

	}
}
