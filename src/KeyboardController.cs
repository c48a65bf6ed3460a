/*
 * Sends the text of a pressed key's label to the current custom input, when one is set.
 */
using UnityEngine;

public class KeyboardController : MonoBehaviour {

	public void OnInputSelected (GameObject sender)
	{
		string str = sender.GetComponent<UILabel>().text;
		if (CustomInput.currentInput != null)
		{
			CustomInput.currentInput.UpdateValue(str);
		}
	}
}
