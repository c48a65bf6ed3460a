/*
 * Level button that shows either a lock or its number; a click either raises a locked-level popup
 * or starts the level through LevelManager.
 */
using UnityEngine;

public class Level : MonoBehaviour
{
	public int LevelNumber;
	public GameObject Lock;
	public GameObject LevelNo;
	public bool isLocked=true;


	public void OnClick ()
	{
		if (isLocked) {
			PopupManager.inst.ShowPopupWithoutOptions ("Level Locked");
		} else {
			LevelManager.instance.InitiateLevel (this);
		}
	}

	public void UpdateLock ()
	{
		if (isLocked) {
			Lock.SetActive (true);
			LevelNo.SetActive (false);
		} else {
			Lock.SetActive (false);
			LevelNo.SetActive (true);
		}
	}
}
