using UnityEngine;

/// <summary>
/// Attaching this script to any object will make it recalculate its position and the position of its children based on the specified viewport.
/// This is generally used with 3D objects -- attach UIPanel to a child object.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour {
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start () {
		mCam = GetComponent<Camera>();
		if(sourceCamera == null) sourceCamera = Camera.main;
	}


	
	void LateUpdate () {
		if (topLeft != null && bottomRight != null)
		{
			Vector3 topLeftPos = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 bottomRightPos = sourceCamera.WorldToScreenPoint(bottomRight.position);
			
			// Screen y grows upward, so the rect's origin takes the bottom-right y. Values are
			// 0..1, e.g. corners at 500 and 300 px on an 800 px screen give height 0.25.
			Rect rect = new Rect(topLeftPos.x / Screen.width, bottomRightPos.y / Screen.height,
			                     (bottomRightPos.x - topLeftPos.x) / Screen.width,
			                     (topLeftPos.y - bottomRightPos.y) / Screen.height);

			// Orthographic size scales with rect height so content keeps its scale: fullSize 1 at
			// height 0.25 gives 0.25.
			float size = fullSize * rect.height;

			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}


	}
}
