using UnityEngine;

public class RotateLoader : MonoBehaviour {
    private void Start()
    {

    }
    private void Update()
    {
        // Negative z spins clockwise at 500 degrees per second, also while Time.timeScale is 0.
        transform.Rotate(new Vector3(0, 0, -Time.unscaledDeltaTime * 500));
    }
}
