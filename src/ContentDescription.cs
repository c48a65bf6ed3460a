/*
 * Fades in on Start unless IsBadge is set, shows a heading with the Descriptions entry at its
 * dimension ID, and fades out on close.
 */
using UnityEngine;

public class ContentDescription : MonoBehaviour
{
	public UILabel Heading;
	public UILabel Description;
	public TweenAlpha mAlpha;
	public string[] Descriptions;

	public bool IsBadge;




	// Use this for initialization
	void Start ()
	{
		if(IsBadge)
			return;

		mAlpha.from = 0f;
		mAlpha.to = 1f;
		mAlpha.ResetToBeginning();
		mAlpha.Play();
	}

	public void Set(string mHeading)
	{
		Heading.text = mHeading;
		Debug.Log("Heading "+mHeading);
		Description.text = Descriptions[Dimension.GetDimensionID(mHeading)];
	}

	public void OnClose()
	{
		mAlpha.from = 1f;
		mAlpha.to = 0f;
		mAlpha.ResetToBeginning();
		mAlpha.Play();
		// Destroy is delayed by the tween's duration so the fade-out can finish first.
		Destroy(gameObject,mAlpha.duration);

	}

	public void OnCloseOnly()
	{
		mAlpha.from = 1f;
		mAlpha.to = 0f;
		mAlpha.ResetToBeginning();
		mAlpha.Play();

	}
}
