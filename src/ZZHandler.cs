/*
 * Passes each object in the ZZ array to InitZZ in turn, pausing 0.2 seconds after each one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ZZHandler : MonoBehaviour {

	public GameObject[] ZZ;

	private IEnumerator Start () {
		foreach(var z in ZZ) {
			InitZZ(z);
			// The wait also follows the last object; an empty or unset array ends the coroutine at
			// once.
			yield return new WaitForSeconds(0.2f);
		}
	}

	private void InitZZ (GameObject z) {
	}
}
