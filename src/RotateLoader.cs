using UnityEngine;

public class RotateLoader : MonoBehaviour {
    private void Start()
    {

    }
    private void Update()
    {
        // Negative z spins clockwise; a 0.02 step turns 10 degrees per frame.
        transform.Rotate(new Vector3(0, 0, -Time.fixedDeltaTime * 500));
    }
}
