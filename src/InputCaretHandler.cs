/*
 * Blinks the caret by toggling its label's enabled flag each time more than half a second has
 * built up.
 */
using UnityEngine;

public class InputCaretHandler : MonoBehaviour {

	UILabel caretLabel;
	float mTime;
	float blinkTime = 0.5f;


	void Start(){
		caretLabel =  GetComponent<UILabel> ();
	}

	void Update(){
		mTime+=Time.deltaTime;

		if (mTime > blinkTime) {

			caretLabel.enabled = caretLabel.enabled ? false : true;
			mTime = 0;
		}

	}
}
