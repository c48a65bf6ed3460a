using UnityEngine;

/// <summary>
/// Profile Script
/// </summary>
public class Profile : MonoBehaviour {

	/// <summary>
	/// My username.
	/// </summary>
	[HideInInspector]
	public string Username;

	/// <summary>
	/// The first name.
	/// </summary>
	[HideInInspector]
	public string FirstName;

	/// <summary>
	/// My email.
	/// </summary>
	[HideInInspector]
	public string Email;

	/// <summary>
	/// Set TRUE to be social Facebook Player
	/// </summary>
	public bool IsSocial_fb;

	/// <summary>
	/// Set TRUE to be social Google plus Player
	/// </summary>
	public bool IsSocial_gp;

	/// <summary>
	/// Texture for Avatar image
	/// </summary>
	public UITexture Image;

	/// <summary>
	/// Starts this instance.
	/// </summary>
	public void Start ()
	{
		// Adds the click handler in code, so the tile prefab needs no trigger set up.
		UIEventTrigger trigger = gameObject.AddComponent<UIEventTrigger> ();
		trigger.onClick.Add (new EventDelegate (onClick));
	}

	/// <summary>
	/// On click.
	/// </summary>
	public void onClick ()
	{

		// Tiles with neither social flag use the password login.
		if (!IsSocial_fb && !IsSocial_gp) {
			UIController.instance.currentUsername = Username;
			UIController.instance.currName = FirstName;
			// A tile labelled "Other" passes true to OpenOnlyPass; any other label passes false.
			if(GetComponentInChildren<UILabel>().text == "Other")
			{
				UIController.instance.OpenOnlyPass(true);
			}
			else
			{
				UIController.instance.OpenOnlyPass(false);
			}
		} else {
			UIController.instance.currEmailSocial = Email;
			UIController.instance.currName = FirstName;
			// If both flags are set, Facebook wins.
			if (IsSocial_fb) {
										
				UIController.instance.OnFacebookLoginPressed ();
			} else {
				UIController.instance.OnGoogleLoginPressed ();
			}
		}
	}
}
