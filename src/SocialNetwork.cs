/*
 * Signs a player in through Google Play Games or Facebook and shares links to Facebook from a
 * Unity scene. Awake stores the component in the static instance and starts both SDKs.
 * OnGoogleSignIn and OnFacebookLogin then take a flag that decides whether the server is first
 * asked if the account is registered. Both paths gather name, email, id and access token into a
 * string dictionary, which UIController receives either as a finished login or for the
 * date-of-birth sign-up screen. Each path also adds a "firstName:email:provider" entry to a JSON
 * list saved under the "LoginData" PlayerPrefs key, unless the saved text already contains it.
 */
using Facebook.Unity;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialNetwork : MonoBehaviour
{
	/// <summary>
	/// Set only after Social.localUser authentication succeeds, and cleared in OnGoogleSignIn's
	/// exception handler; Update reads it to decide whether Escape cancels a pending Google login.
	/// </summary>
	public bool isGoogleLoggedIn;
	/// <summary>
	/// Assigned in Awake; if several components exist, the one that woke last is the one stored
	/// here.
	/// </summary>
	public static SocialNetwork instance;
	/// <summary>
	/// OnNameReceived reads this to send the Facebook profile to the date-of-birth screen as a
	/// sign-up rather than finishing a sign-in.
	/// </summary>
	private bool IsFbSigningUp;

	private string localUserName = string.Empty;
	private string localUseremail = string.Empty;
	private bool IncludeFeedProperties;
	private string FeedToId = string.Empty;
	/// <summary>
	/// Link passed as the shared content by ShareOnFacebook.
	/// </summary>
	private Uri FeedLink = new Uri("https://play.google.com/apps/testing/com.calnobex.sochgenie");
	private string FeedLinkName = "Sochgenie";
	private string FeedLinkCaption = string.Empty;
	private string FeedLinkDescription = string.Empty;
	private string FeedPicture = string.Empty;
	private string FeedMediaSource = string.Empty;
	private string FeedActionName = string.Empty;
	private string FeedActionLink = string.Empty;
	private string FeedReference = string.Empty;
	private Dictionary<string, string[]> FeedProperties = new Dictionary<string, string[]>();

	[DllImport("__Internal")]
	static extern private void _GooglePlayEnableProfileScope();
	[DllImport("__Internal")]
	static extern private string _GooglePlayGetUserEmail();

	/// <summary>
	/// The Play Games client must be configured with InitializeInstance before Activate makes it
	/// Social.Active, which OnGoogleSignIn casts and authenticates through. FB.Init finishes later
	/// and reports back through OnInitComplete.
	/// </summary>
	private void Awake()
	{
		instance = this;
		Debug.Log("Logging Play game services");
		PlayGamesPlatform.DebugLogEnabled = true;
		// Activate the Google Play Games platform
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.WithPermissionRationale("GET_ACCOUNTS")
			.Build();

		PlayGamesPlatform.InitializeInstance(config);

		PlayGamesPlatform.Activate();
		FB.Init(new InitDelegate(OnInitComplete), new HideUnityDelegate(OnHideUnity));
	}

	public string GetGoogleImageLink()
	{
		return PlayGamesPlatform.Instance.GetUserImageUrl();
	}

	/// <summary>
	/// With IsSigningIn true, the server is asked whether the Google account exists. If it does,
	/// the login finishes; if not, a prompt offers sign-up or signs out of Play Games. With false,
	/// the values go straight to UIController as a login. Either way the account is recorded in
	/// LoginData.
	/// </summary>
	public void OnGoogleSignIn(bool IsSigningIn)
	{
		try
		{
			PlayGamesPlatform.Instance.Authenticate((bool success) =>
			{
			});
			Social.localUser.Authenticate((bool success) =>
			{
				if (success)
				{
					isGoogleLoggedIn = true;
					Debug.Log("Logged in successfully");
					Debug.Log(((GooglePlayGames.PlayGamesPlatform)Social.Active).GetUserEmail());
					localUseremail = PlayGamesPlatform.Instance.GetUserEmail();
					localUserName = PlayGamesPlatform.Instance.GetUserDisplayName();

					// The loader stays up while the token request runs; the email-mismatch branch
					// and the direct-login branch below hide it.
					ActivityIndicator.SetLoader(true);
					// Asks for an OAuth token for the email scope; of the callback's status,
					// access token, id token and email, the access token and email feed the values
					// dictionary.
					GooglePlayGames.Android.AndroidTokenClient.FetchToken("plus.profile.emails.read", "", true, true, true, (int status, string accessToken, string idToken, string email) =>
					{
						Debug.Log("Arg 1 " + status);
						Debug.Log("Arg 4 " + email);

						
						// Same keys as the Facebook path, minus "gender"; "firstName" and "email"
						// are also read back below to build the LoginData entry.
						Dictionary<string, string> values = new Dictionary<string, string>();
						values.Add("AccessToken", accessToken);
						// The display name is split on single spaces: "Ana Maria Ruiz" gives
						// firstName "Ana" and lastName "Maria", and the third word is dropped.
						values.Add("firstName", localUserName.Split(new string[] { " " }, StringSplitOptions.None)[0]);
						try
						{
							// A one-word name has no index 1. The exception is caught, and
							// "lastName" is then left empty.
							values.Add("lastName", localUserName.Split(new string[] { " " }, StringSplitOptions.None)[1]);
						}
						catch (Exception)
						{
							Debug.LogError("Last name not found");
							values.Add("lastName", string.Empty);
						}
						values.Add("email", email);
						values.Add("id", PlayGamesPlatform.Instance.GetUserId());

						// A non-empty currEmailSocial is the email the UI expects. If Google
						// returns a different account, login stops and the field is cleared, so
						// the next attempt is not compared against it.
						if (UIController.instance.currEmailSocial != string.Empty && UIController.instance.currEmailSocial != email)
						{
							PopupManager.inst.ShowPopupWithoutOptions("User not found in google settings! " + "Please login there first!");
							UIController.instance.currEmailSocial = string.Empty;
							ActivityIndicator.SetLoader(false);
							return;
						}

						if (IsSigningIn)
						{
							ServiceCall.CheckGoogleAccountAdded(accessToken, result =>
							{
								Debug.Log(result);
								// The server reply must be "true" or "false" in any letter case;
								// any other text makes bool.Parse throw.
								if (bool.Parse(result))
								{
									UIController.instance.IsSocialSignIn_gp = true;					
									if (PlayerPrefs.HasKey("LoginData"))
									{
										var loginData = new JSONObject(PlayerPrefs.GetString("LoginData"), -2, false, false);
										if (!loginData.ToString().Contains(values["firstName"] + ":" + values["email"] + ":google"))
										{
											var socialdata = new JSONObject();
											socialdata.AddField("Data", values["firstName"] + ":" + values["email"] + ":google");
											loginData.Add(socialdata);											
											PlayerPrefs.SetString("LoginData", loginData.ToString());
										}
									}
									else
									{
										var loginData = new JSONObject();
										var socialdata = new JSONObject();
										socialdata.AddField("Data", values["firstName"] + ":" + values["email"] + ":google");
										loginData.Add(socialdata);
										PlayerPrefs.SetString("LoginData", loginData.ToString());
									}

									UIController.instance.OnSuccessfulGoogleLogin(values);
								}
								else
								{
									// Accepting marks a Google sign-up and opens the date-of-birth
									// screen with the collected values; declining signs out of
									// Play Games.
									PopupManager.inst.ShowPopupWithOptions("Would you like to sign up?", () =>
									{
										UIController.instance.IsSocialSignUp_gp = true;
										UIController.instance.OpenSocialDOB(values);
									}, () =>
									{
										PlayGamesPlatform.Instance.SignOut();
									});
								}
							});
						}
						else
						{
							// Without the server check the login finishes first and the LoginData
							// entry is written afterwards.
							ActivityIndicator.SetLoader(false);
							UIController.instance.OnSuccessfulGoogleLogin(values);
							if (PlayerPrefs.HasKey("LoginData"))
							{
								var loginData = new JSONObject(PlayerPrefs.GetString("LoginData"), -2, false, false);
								if (!loginData.ToString().Contains(values["firstName"] + ":" + values["email"] + ":google"))
								{
									var socialdata = new JSONObject();
									socialdata.AddField("Data", values["firstName"] + ":" + values["email"] + ":google");
									loginData.Add(socialdata);
									PlayerPrefs.SetString("LoginData", loginData.ToString());
								}
							}
							else
							{
								var loginData = new JSONObject();
								var socialdata = new JSONObject();
								socialdata.AddField("Data", values["firstName"] + ":" + values["email"] + ":google");
								loginData.Add(socialdata);
								PlayerPrefs.SetString("LoginData", loginData.ToString());
							}
						}
					});
				}
				else
				{
					Debug.Log("Some error occured");
					PopupManager.inst.ShowPopupWithoutOptions("Could not authenticate through google!");
				}
			});
		}
		catch (Exception)
		{
			StopAllCoroutines();
			CancelInvoke();
			PopupManager.inst.ShowPopupWithoutOptions("Error logging in");
			ActivityIndicator.SetLoader(false);
			PlayGamesPlatform.Instance.SignOut();
			isGoogleLoggedIn = false;
		}
	}

	/// <summary>
	/// Sends a blocking GET with the token as a Bearer header and only logs the body. GetResponse
	/// throws WebException for error statuses, so the OK check sees only responses that did not
	/// fail.
	/// </summary>
	public void GetGoogleUserData(string accessToken)
	{
		string url = "https://www.googleapis.com/auth/plus.profile.emails.read";
		HttpWebRequest httpWebrequest = WebRequest.Create(url) as HttpWebRequest;
		httpWebrequest.Method = "GET";
		httpWebrequest.Headers.Add("Authorization", "Bearer " + accessToken);

		using (HttpWebResponse resp = (HttpWebResponse)httpWebrequest.GetResponse())
		{
			using (Stream respStream = resp.GetResponseStream())
			{
				using (StreamReader sr = new StreamReader(respStream))
				{
					if (resp.StatusCode == HttpStatusCode.OK)
					{
						Debug.Log(sr.ReadToEnd());
						Debug.Log(respStream.ToString());
						Debug.Log(resp.ToString());
					}
				}
			}
		}
	}

	/// <summary>
	/// Asks for public_profile, email and user_friends. A result whose "cancelled" entry reads
	/// "true" in any case, or one with an Error, shows a popup and stops. Otherwise the profile is
	/// fetched from /me into OnNameReceived, after a server account check when isSigningIn is true.
	/// </summary>
	public void OnFacebookLogin(bool isSigningIn)
	{
		IsFbSigningUp = false;
		try
		{
					FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, mResult =>
					{
				if (mResult.ResultDictionary.ContainsKey("cancelled") && mResult.ResultDictionary["cancelled"].ToString().ToLower() == "true")
				{
					PopupManager.inst.ShowPopupWithoutOptions("Operation cancelled by user!");
					ActivityIndicator.SetLoader(false);
					return;
				}
				if (mResult.Error != null)
				{
					PopupManager.inst.ShowPopupWithoutOptions("Some error occred while facebook login!");
					ActivityIndicator.SetLoader(false);
					return;
				}
				// Means we need to verify if account exists or not
				if (isSigningIn)
					{
						// CurrentAccessToken holds the token granted by the login that just
						// finished.
						ServiceCall.CheckFacebookAccountAdded(AccessToken.CurrentAccessToken.TokenString, result =>
						{
							Debug.Log(result);
							if (bool.Parse(result))
							{
								FB.API("/me?fields=first_name,last_name,email,birthday,gender", HttpMethod.GET, OnNameReceived);
							}
							else
							{
								PopupManager.inst.ShowPopupWithOptions("Would you like to sign up?", () =>
								{
									// OnFacebookLogin clears this flag when the next login starts.
									IsFbSigningUp = true;
									FB.API("/me?fields=first_name,last_name,email,birthday,gender", HttpMethod.GET, OnNameReceived);
								}, null);
							}

						});
					}
					else
					{
						FB.API("/me?fields=first_name,last_name,email,birthday,gender", HttpMethod.GET, OnNameReceived);
					}
				});
		}
		catch (Exception)
		{
			StopAllCoroutines();
			CancelInvoke();
			PopupManager.inst.ShowPopupWithoutOptions("Error logging in");
			ActivityIndicator.SetLoader(false);
			FB.LogOut();
		}
	}

	/// <summary>
	/// GetKey is true on every frame Escape is held, so the cancel steps repeat while the key stays
	/// down and a social login panel is visible.
	/// </summary>
	private void Update()
	{
		if (Input.GetKey(KeyCode.Escape))
		{
			if (!isGoogleLoggedIn)
			{
				if (UIController.instance.SocialLogin.activeInHierarchy || UIController.instance.PreSelectedLogin.activeInHierarchy)
				{
					StopAllCoroutines();
					CancelInvoke();
					ActivityIndicator.SetLoader(false);
					PlayGamesPlatform.Instance.SignOut();
				}
			}
		}
	}

	/// <summary>
	/// A profile without "email" means that permission was not granted, and nothing else happens.
	/// Otherwise the values are built, checked against the expected email, and sent either to the
	/// date-of-birth screen (sign-up) or to OnSuccessfulFacebookLogin after the LoginData entry is
	/// saved.
	/// </summary>
	public void OnNameReceived(IResult _res)
	{
		Debug.Log(_res.ToString());

		ActivityIndicator.SetLoader(false);
		if (_res.Error != null)
		{
			PopupManager.inst.ShowPopupWithoutOptions("Some error occred while facebook login!");
		}
		else
		{
			if (!_res.ResultDictionary.ContainsKey("email"))
			{
				PopupManager.inst.ShowPopupWithoutOptions("Facebook permission required");
			}
			else
			{
				Dictionary<string, string> values = new Dictionary<string, string>();
				// Only the first word of first_name is kept: "Mary Ann" becomes "Mary".
				values.Add("firstName", _res.ResultDictionary["first_name"].ToString().Split(new string[] { " " }, StringSplitOptions.None)[0]);
				values.Add("AccessToken", AccessToken.CurrentAccessToken.TokenString);
				values.Add("lastName", _res.ResultDictionary["last_name"].ToString());
				values.Add("email", _res.ResultDictionary["email"].ToString());
				// Any value other than "male", including a missing or custom gender, becomes "F".
				values.Add("gender", _res.ResultDictionary.ContainsKey("gender") && _res.ResultDictionary["gender"].ToString() == "male" ? "M" : "F");
				values.Add("id", _res.ResultDictionary["id"].ToString());
				// An account other than the expected one also logs out of Facebook before
				// returning.
				if (UIController.instance.currEmailSocial != string.Empty && UIController.instance.currEmailSocial != _res.ResultDictionary["email"].ToString())
				{
					PopupManager.inst.ShowPopupWithoutOptions("User not found in facebook app! " + "Please login there first!");
					UIController.instance.currEmailSocial = string.Empty;
					FB.LogOut();
					return;
				}
				// On sign-up the date-of-birth screen opens before LoginData is written; on
				// sign-in the entry is written before OnSuccessfulFacebookLogin runs.
				if (IsFbSigningUp)
				{
					UIController.instance.IsSocialSignUp_fb = true;
					UIController.instance.OpenSocialDOB(values);
					if (PlayerPrefs.HasKey("LoginData"))
					{
						var loginData = new JSONObject(PlayerPrefs.GetString("LoginData"), -2, false, false);
						if (!loginData.ToString().Contains(values["firstName"] + ":" + values["email"] + ":fb"))
						{
							var socialdata = new JSONObject();
							socialdata.AddField("Data", values["firstName"] + ":" + values["email"] + ":fb");
							loginData.Add(socialdata);
							PlayerPrefs.SetString("LoginData", loginData.ToString());
						}
					}
					else
					{
						var loginData = new JSONObject();
						var socialdata = new JSONObject();
						socialdata.AddField("Data", values["firstName"] + ":" + values["email"] + ":fb");
						loginData.Add(socialdata);
						PlayerPrefs.SetString("LoginData", loginData.ToString());
					}
				}
				else
				{
					UIController.instance.IsSocialSignIn_fb = true;
					if (PlayerPrefs.HasKey("LoginData"))
					{
						var loginData = new JSONObject(PlayerPrefs.GetString("LoginData"), -2, false, false);
						if (!loginData.ToString().Contains(values["firstName"] + ":" + values["email"] + ":fb"))
						{
							var socialdata = new JSONObject();
							socialdata.AddField("Data", values["firstName"] + ":" + values["email"] + ":fb");
							loginData.Add(socialdata);
							PlayerPrefs.SetString("LoginData", loginData.ToString());
						}
					}
					else
					{
						var loginData = new JSONObject();
						var socialdata = new JSONObject();
						socialdata.AddField("Data", values["firstName"] + ":" + values["email"] + ":fb");
						loginData.Add(socialdata);
						PlayerPrefs.SetString("LoginData", loginData.ToString());
					}
					UIController.instance.OnSuccessfulFacebookLogin(values);
				}
			}
		}
	}
	/// <summary>
	/// Immediate-mode buttons at the top-left start Facebook or Google login in sign-in mode while
	/// neither is logged in. The label shows the Google name and email stored after login.
	/// </summary>
	void OnGUI1()
	{
		if (!FB.IsLoggedIn && !isGoogleLoggedIn)
		{
			if (GUI.Button(new Rect(0, 0, 100, 100), "FLogin"))
			{
				OnFacebookLogin(true);
			}



			if (GUI.Button(new Rect(100, 0, 100, 100), "GLogin"))
			{
				OnGoogleSignIn(true);
			}

		}
		else
		{
			if (GUI.Button(new Rect(0, 0, 100, 100), "FLogin"))
			{

			}
		}
		GUI.Label(new Rect(0, 100, Screen.width, 100), localUserName + "  ::::  " + localUseremail);
	}

	/// <summary>
	/// Any Facebook session restored at startup is logged out, so each Facebook login goes through
	/// LogInWithReadPermissions again.
	/// </summary>
	private void OnInitComplete()
	{
		Debug.Log(string.Format(
			"OnInitCompleteCalled IsLoggedIn='{0}' IsInitialized='{1}'",
			FB.IsLoggedIn,
			FB.IsInitialized));
		if (FB.IsLoggedIn)
		{
			FB.LogOut();
		}
	}

	private void OnHideUnity(bool isGameShown)
	{
		Debug.Log("Success - Check log for details");
		Debug.Log(string.Format("Success Response: OnHideUnity Called {0}\n", isGameShown));

		Debug.Log("Is game shown: " + isGameShown);
	}

	/// <summary>
	/// Shares FeedLink with the post text as the description and a fixed image. The outcome comes
	/// from Error first, then from the raw result text containing "cancelled", "canceled" or
	/// "error".
	/// </summary>
	public void ShareOnFacebook(string post)
	{
		Dictionary<string, string[]> feedProperties = null;
		if (IncludeFeedProperties)
		{
			feedProperties = FeedProperties;
		}
		FB.ShareLink(
			FeedLink,
			"SochGenie",
			post,
			new Uri("https://images.example/Icon%20512.png"),
			delegate (IShareResult _result)
			{
				Debug.Log(_result.RawResult);
				if (_result.Error != null)
				{
					PopupManager.inst.ShowPopupWithoutOptions("Error Posting");
				}
				else if (_result.RawResult.Contains("cancelled") ||
					      _result.RawResult.Contains("canceled") ||
					      _result.RawResult.Contains("error"))
				{
					PopupManager.inst.ShowPopupWithoutOptions("Could not post");
				}
				else
				{
					PopupManager.inst.ShowPopupWithoutOptions("Posted Successfully");
				}
			});
	}
}
