/*
 * Sends form-encoded HTTP requests from a Unity component to a backend whose address is BaseUrl
 * plus a route, and hands each response body to a string callback. The static wrappers build an
 * argument dictionary, usually holding ApiKey and SessionToken, and then choose a path. call shows
 * a loader and error popups. callSilent shows no loader and puts failed or deferred requests in
 * pendingCalls, which ExecutePendingCalls later resends. Update stops loader requests after 40
 * seconds by ending every coroutine on this component. The component also records per-step game
 * results in mData, which can be counted locally or posted with AddStepScore.
 */
using System.Runtime;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class ServiceCall: MonoBehaviour
{
	/// <summary>
	/// Set in Awake only when still null, so the first component to wake stays the singleton. The
	/// static wrappers read instance.ApiKey or instance.SessionToken before their own null checks,
	/// so calling them before Awake throws a NullReferenceException.
	/// </summary>
	public static ServiceCall instance;
	public string SessionToken;
	public string BaseUrl = string.Empty;
	public string ApiKey = string.Empty;
	/// <summary>
	/// Host and port that the connection check connects to.
	/// </summary>
	public string ConnectionHost = "api.gameserver.example";
	/// <summary>
	/// Copied into _con during Awake, so changes to the host or port made after Awake do not reach
	/// the socket check.
	/// </summary>
	public int ConnectionPort = 80;
	/// <summary>
	/// Step record built by AddStepData: entries such as "T,1250" joined by "$#$". It stays empty
	/// until the first step is added.
	/// </summary>
	string mData = string.Empty;
	ConnectivityTest _con = new ConnectivityTest();
	/// <summary>
	/// Seconds counted by Update while startTimer is set. Request coroutines reset it to zero when
	/// their request finishes.
	/// </summary>
	float mTime = 0f;
	/// <summary>
	/// When true, the next callSilent goes through __callWithCustomHeader, which clears the flag
	/// again, so it affects a single request.
	/// </summary>
	bool IsAddingParent;

	/// <summary>
	/// Queue of calls to resend, keyed by the argument dictionary object with the URL as the value.
	/// Dictionary keys compare by reference here, so two calls with equal contents but separate
	/// dictionaries are both queued; ContainsKey only filters out the same dictionary object.
	/// </summary>
	Dictionary<Dictionary<string, string>, string> pendingCalls = new Dictionary<Dictionary<string, string>, string>();
	List<System.Action<string>> callBackList = new List<System.Action<string>>();

	void Awake()
	{
		if(instance == null)
		{
			instance = this;
		}
		_con._IP = ConnectionHost;
		_con._port = ConnectionPort;
		// CheckVersion returns without sending anything when currentVersionIndex is empty, so this
		// callback then never runs. Any parse failure, for example a body of "false" after a
		// transport error, is swallowed by the empty catch and no popup is shown.
		CheckVersion((result) =>
		{
			Debug.Log(result);
			try
			{
				JSONObject jsObject = new JSONObject(result);
				// A popup appears only when the server version is greater than the local one and
				// the force flag is true. For example, server 5 with force true and local 4 shows
				// it; server 5 with force false does not.
				if(int.Parse(jsObject["version"].ToString()) > int.Parse(currentVersionIndex) && bool.Parse(jsObject["isForceUpdate"].ToString()))
				{
					PopupManager.inst.ShowPopupWithSingleOption("Please download latest update", () =>
					{
						Application.OpenURL("https://play.google.com/store/apps/details?id=com.calnobex.sochgenie");
					});
				}
			}
			catch(Exception)
			{

			}
		});
	}

	/// <summary>
	/// True once at least one step has been appended since the last reset.
	/// </summary>
	public bool HasStepData()
	{
		if(mData != string.Empty)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the result of the ConnectivityTest socket check against the host and port copied in
	/// Awake. It sends no HTTP request.
	/// </summary>
	public bool checkConnection()
	{
		return _con.CheckConnectionViaTCPSocket();
	}

	public bool HasPendingCalls()
	{
		if(pendingCalls.Count == 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Shared between the __callNew callback and checkConnCallback. Overlapping checks all use this
	/// single pair, so each waiting coroutine takes whichever completion it sees first.
	/// </summary>
	bool connectionStatusComplete;
	bool connectionResult;
	/// <summary>
	/// Posts the API key to user/checkConnected. Any body other than the literal "false" counts as
	/// connected. Because __callNew turns every transport error into "false", an error and a server
	/// reply of "false" look the same. The loader turned on here is turned off by
	/// checkConnCallback.
	/// </summary>
	public void checkConnection(Action<bool> Callback)
	{
		ActivityIndicator.SetLoaderWithLabel(true, "Syncing");
		WWWForm form = new WWWForm();
		form.AddField("apikey", ServiceCall.instance.ApiKey);
		StartCoroutine( __callNew(BaseUrl + "user/checkConnected", (result) =>
			{
				Debug.Log(result);
				if(result == "false")
				{
					connectionResult = false;
					connectionStatusComplete = true;
				}
				else
				{
					connectionResult = true;
					connectionStatusComplete = true;
				}
			}, form));
		StartCoroutine(checkConnCallback(Callback));
	}

	/// <summary>
	/// Same as the other overload, except that the caller supplies the loader label.
	/// </summary>
	public void checkConnection(string mText, Action<bool> Callback)
	{
		ActivityIndicator.SetLoaderWithLabel(true, mText);
		WWWForm form = new WWWForm();
		form.AddField("apikey", ServiceCall.instance.ApiKey);
		StartCoroutine( __callNew(BaseUrl + "user/checkConnected", (result) =>
			{
				Debug.Log(result);
				if(result == "false")
				{
					connectionResult = false;
					connectionStatusComplete = true;
				}
				else
				{
					connectionResult = true;
					connectionStatusComplete = true;
				}
			}, form));
		StartCoroutine(checkConnCallback(Callback));
	}

	/// <summary>
	/// Waits one frame at a time until the request callback sets the completion flag, then hides
	/// the loader and reports the result. Both flags are reset afterwards so the next check starts
	/// from "not complete".
	/// </summary>
	IEnumerator checkConnCallback(Action<bool> Callback)
	{
		while(!connectionStatusComplete)
		{
			yield return null;
		}

		ActivityIndicator.SetLoader(false);
		if(Callback != null)
		{
			Callback(connectionResult);
		}
		connectionStatusComplete = false;
		connectionResult = false;
	}

	/// <summary>
	/// Copies the dictionary entries into an array by index. Keys.ElementAt(i) and
	/// Values.ElementAt(i) refer to the same entry because the dictionary is not changed during the
	/// loop. The request then goes through the loader-and-popup path.
	/// </summary>
	public void call(string Url, Dictionary<string, string> args, System.Action<string> Callback)
	{
		KeyValuePair<string, string>[] parameters = new KeyValuePair<string, string>[args.Count];
		for(int i = 0; i < args.Count; i++)
		{
			parameters [i] = new KeyValuePair<string, string> (args.Keys.ElementAt (i), args.Values.ElementAt (i));
		}
		WWWForm form = GetForm (parameters);
		StartCoroutine (__call (Url, Callback, form));
	}

	/// <summary>
	/// Builds the same form as call, but sends it without a loader. A positive mtime delays the
	/// send by that many seconds; AddStepScore passes 1. Callers must accept an empty string in the
	/// callback, which means the request was queued rather than sent.
	/// </summary>
	public void callSilent(string Url, Dictionary<string, string> args, System.Action<string> Callback, float mtime = 0f)
	{
		KeyValuePair<string, string>[] parameters = new KeyValuePair<string, string>[args.Count];
		for(int i = 0; i < args.Count; i++)
		{
			parameters [i] = new KeyValuePair<string, string> (args.Keys.ElementAt (i), args.Values.ElementAt (i));
		}
		WWWForm form = GetForm (parameters);
		if(!IsAddingParent)
		{
			if(mtime > 0)
			{
				StartCoroutine (__callWithoutLoader (Url, Callback, form, mtime, args));
			}
			else
			{
				StartCoroutine (__callWithoutLoader (Url, Callback, form, args));
			}
		}
		else
		{
			StartCoroutine (__callWithCustomHeader (Url, Callback, form));
		}
	}

	/// <summary>
	/// Sends a GET with no form, and runs without the loader, timeout, popups or queueing.
	/// </summary>
	public void call(string Url, System.Action<string> Callback)
	{
		StartCoroutine (__call (Url, Callback)); 
	}

	/// <summary>
	/// Runs no network request: it waits one second and then passes "Success".
	/// </summary>
	public void callDummy(System.Action<string> Callback)
	{
		StartCoroutine( __callDummy(Callback));
	}

	/// <summary>
	/// Used only by checkConnection. Any non-empty error is reported as "false", and otherwise the
	/// body is passed as it is.
	/// </summary>
	IEnumerator __callNew (string Url, System.Action<string> Callback, WWWForm mForm)
	{
		WWW www = new WWW (Url, mForm);
		yield return www;
		Debug.LogError (www.error);
		if (www.error == null || www.error == string.Empty) {
			Callback (www.text);
		} else{
			Callback ("false");
		}
	}

	/// <summary>
	/// GET version of __callNew, with the same mapping: any error becomes "false".
	/// </summary>
	IEnumerator __call (string Url, System.Action<string> Callback)
	{
		WWW www = new WWW (Url);
		yield return www;
		Debug.LogError (www.error);
		if (www.error == null || www.error == string.Empty) {
			Callback (www.text);
		} else{
			Callback ("false");
		}
	}

	IEnumerator __callDummy (System.Action<string> Callback)
	{
		yield return new WaitForSeconds (1f);
		Callback ("Success");
	}

	/// <summary>
	/// True only while a loader request (__call with a form or __callWithCustomHeader) is waiting.
	/// Update counts towards the timeout only during that time.
	/// </summary>
	bool startTimer = false;

	/// <summary>
	/// Has three outcomes. With no error, the callback gets the body. With an error and an empty
	/// body, a popup is shown, the UI press flags are reset and the callback is not called. With an
	/// error and a non-empty body, the callback gets the body and queued silent calls are flushed.
	/// </summary>
	IEnumerator __call (string Url, System.Action<string> Callback, WWWForm form)
	{
		WWW www = new WWW (Url, form);
		ActivityIndicator.SetLoader (true);
		startTimer = true;
		yield return www;
		startTimer = false;
		mTime = 0f;
		ActivityIndicator.SetLoader (false);
		Debug.Log (www.text + "::::" + www.error);
		if (www.error == null) {
			Callback (www.text);
		} else if (www.error != null && www.text == string.Empty) {
			Debug.LogError ("error at " + Url);
			// Matches substrings of the error text in order, and the first match wins. For
			// example, an error containing "500" shows "Bad Request!". Every branch after "403"
			// shows the same connection message.
			if(www.error.Contains("409"))
			{
				PopupManager.inst.ShowPopupWithoutOptions("Email Already Registered");
			}
			else if(www.error.Contains("500"))
			{
				PopupManager.inst.ShowPopupWithoutOptions("Bad Request!");
			}
			else if(www.error.Contains("401")) 
			{
				PopupManager.inst.ShowPopupWithoutOptions("Connection error");
			}
			else if(www.error.Contains("403")) 
			{
				PopupManager.inst.ShowPopupWithoutOptions("Forbidden");
			}
			else if(www.error.Contains("FileNotFoundException")) 
			{
				PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection");
			}
			else if(www.error.Contains("unreachable") || www.error.Contains("Couldn't resolve host"))
			{
				PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection");
			}
			else
			{
				PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection");
			}
			// Resets press flags on other singletons so their buttons work again after a failure.
			// UIController.instance and ProfileUIManager.instance must exist at this point.
			UIController.instance.IsButtonPressed = false;
			UIController.instance.IsAddingChild = false;
			UIController.instance.IsAddChildPressed = false;
			ProfileUIManager.instance.IsPressed = false;
		}
		else
		{
			Callback (www.text);
			// An error that still carries a body means the server answered, so queued silent calls
			// are resent. The flag is set before the coroutine starts so that new silent calls are
			// queued instead of sent.
			if(pendingCalls.Count > 0)
			{
				IsExecutingCalls = true;
				StartCoroutine(ExecutePendingCalls ());
			}
		}
	}

	/// <summary>
	/// Does nothing when there is no instance. It does not stop a flush that is already running.
	/// </summary>
	public static void ClearPendingCalls()
	{
		if(instance != null)
		{
			instance.pendingCalls.Clear ();
		}
	}

	/// <summary>
	/// Has three cases. If the queue has items and no flush is running, this call joins the queue,
	/// a flush starts if the socket check passes, and the callback gets an empty string. If the
	/// queue is empty and no flush is running, the request is sent now, queued on any error, and
	/// the callback gets the body. If a flush is running, the call is queued and the callback gets
	/// an empty string.
	/// </summary>
	IEnumerator __callWithoutLoader (string Url, System.Action<string> Callback, WWWForm form, Dictionary<string, string> args)
	{
		if(pendingCalls.Count > 0 && !IsExecutingCalls)
		{
			Debug.Log ("Adding current call as pending call");
			if(!pendingCalls.ContainsKey(args))
			{
				pendingCalls.Add (args, Url);
			}
			if(instance.checkConnection())
			{
				IsExecutingCalls = true;
				StartCoroutine(ExecutePendingCalls());
			}
			Callback(string.Empty);
			yield return null;
		}
		else if(!IsExecutingCalls)
		{
			// Sent without a loader and without setting startTimer, so Update's 40-second timeout
			// does not apply to this request.
			WWW www = new WWW (Url, form);
			yield return www;
			mTime = 0f;
			Debug.Log (www.text + "::::" + www.error);
			if (www.error == null) {
			} else {
				Debug.LogError("Some Error Occured, Adding to pending calls");
				if(!pendingCalls.ContainsKey(args))
				{
					pendingCalls.Add (args, Url);
				}
			}
			Callback (www.text);
		}
		else
		{
			if(!pendingCalls.ContainsKey(args))
			{
				pendingCalls.Add (args, Url);
			}

			Callback (string.Empty);
			yield return null;
		}
	}

	/// <summary>
	/// Same three cases as the overload without a delay, but the queue and flush state are checked
	/// only after the wait. A flush that starts during the delay therefore causes this call to be
	/// queued.
	/// </summary>
	IEnumerator __callWithoutLoader (string Url, System.Action<string> Callback, WWWForm form, float mTime, Dictionary<string, string> args)
	{
		yield return new WaitForSeconds(mTime);
		if(pendingCalls.Count > 0 && !IsExecutingCalls)
		{
			Debug.Log ("Adding current call as pending call");
			if(!pendingCalls.ContainsKey(args))
			{
				pendingCalls.Add (args, Url);
			}
			if(instance.checkConnection())
			{
				IsExecutingCalls = true;
				StartCoroutine(ExecutePendingCalls());
			}
			Callback(string.Empty);
			yield return null;
		}
		else if(!IsExecutingCalls)
		{
			WWW www = new WWW (Url, form);
			yield return www;
			// The parameter mTime hides the field of the same name, so this assignment changes
			// only the local value.
			mTime = 0f;
			Debug.Log (www.text + "::::" + www.error);
			if (www.error == null) {
			} else {
				Debug.LogError("Some Error Occured, Adding to pending calls");
				if(!pendingCalls.ContainsKey(args))
				{
					pendingCalls.Add (args, Url);
				}
			}
			Callback (www.text);
		}
		else
		{
			if(!pendingCalls.ContainsKey(args))
			{
				pendingCalls.Add (args, Url);
			}

			Callback (string.Empty);
			yield return null;
		}
	}

	/// <summary>
	/// Starts a flush only when calls are queued, no flush is running and the socket check passes.
	/// It shows a "Syncing" loader, which ExecutePendingCalls hides when it ends.
	/// </summary>
	public void ExecutePendingCallsExplicitly()
	{
		if(pendingCalls.Count > 0 && !IsExecutingCalls && instance.checkConnection())
		{
			ActivityIndicator.SetLoaderWithLabel(true, "Syncing");
			IsExecutingCalls = true;
			StartCoroutine(ExecutePendingCalls());
		}
	}

	/// <summary>
	/// True while ExecutePendingCalls runs. Silent calls check it and queue themselves instead of
	/// sending.
	/// </summary>
	public bool IsExecutingCalls;
	/// <summary>
	/// Resends every queued call one at a time. Failed calls are gathered in failedCalls, the queue is
	/// cleared, and the failures are put back. This keeps one failure from stopping the rest.
	/// </summary>
	IEnumerator ExecutePendingCalls()
	{
		// Count is read on every pass, so calls queued while a request is waiting can still be
		// sent in the same run if the loop reaches their index.
		Dictionary<Dictionary<string, string>, string> failedCalls = new Dictionary<Dictionary<string, string>, string>();
		for(int i = 0; i < pendingCalls.Count; i++)
		{
			Debug.Log("Executing call : " + i);
			Dictionary<string, string> args = pendingCalls.Keys.ElementAt(i);

			for(int j = 0; j < args.Count; j++)
			{
				Debug.Log(args.Keys.ElementAt(j));
			}
			KeyValuePair<string, string>[] parameters = new KeyValuePair<string, string>[args.Count];
			for(int j = 0; j < args.Count; j++)
			{
				parameters [j] = new KeyValuePair<string, string> (args.Keys.ElementAt (j), args.Values.ElementAt (j));
			}

			WWWForm form = GetForm (parameters);
			Debug.Log("Expected call " + pendingCalls.Values.ElementAt(i));
			// Each queued call is rebuilt into a new form from its saved argument dictionary and
			// sent to its saved URL.
			WWW www = new WWW (pendingCalls.Values.ElementAt(i), form);
			yield return www;
			// A call counts as failed only when there is an error. Its own dictionary object is
			// kept as the key, so a later ContainsKey check on that same object still finds it.
			if (www.error != null) {
				Debug.LogError("Error occured at " + pendingCalls.Values.ElementAt(i));
				failedCalls.Add(pendingCalls.Keys.ElementAt(i), pendingCalls.Values.ElementAt(i));
			}
		}
		// Anything that went into pendingCalls during the loop but was not reached is dropped
		// here, unless it also failed and was kept in failedCalls.
		pendingCalls.Clear ();

		if(failedCalls.Count > 0)
		{
			for(int i = 0; i < failedCalls.Count; i++)
			{
				if(!pendingCalls.ContainsKey(failedCalls.Keys.ElementAt(i)))
				{
					pendingCalls.Add(failedCalls.Keys.ElementAt(i), failedCalls.Values.ElementAt(i));
				}
			}
		}
		ActivityIndicator.SetLoader (false);
		// Always cleared at the end, and by Update's timeout when that stops this coroutine.
		IsExecutingCalls = false;
	}

	/// <summary>
	/// Sends the form's raw bytes with the form's headers plus a "ContentType" entry. The flag is
	/// cleared as soon as the request is created, so only one call takes this path. The error
	/// popups match __call, but this path does not reset ProfileUIManager and does not flush
	/// pending calls.
	/// </summary>
	IEnumerator __callWithCustomHeader (string Url, System.Action<string> Callback, WWWForm form)
	{
		Dictionary<string, string> header = form.headers;
		header["ContentType"] = "application/json";
		WWW www = new WWW (Url, form.data, header);
		IsAddingParent = false;
		ActivityIndicator.SetLoader (true);
		startTimer = true;
		yield return www;
		startTimer = false;
		mTime = 0f;
		ActivityIndicator.SetLoader (false);
		Debug.Log (www.text + "::::" + www.error);
		if (www.error == null) {
			Callback (www.text);
		} else if (www.error != null && www.text == string.Empty) {
			if(www.error.Contains("409"))
			{
				PopupManager.inst.ShowPopupWithoutOptions("Email Already Registered");
			}
			else if(www.error.Contains("500"))
			{
				PopupManager.inst.ShowPopupWithoutOptions("Bad Request!");
			}
			else if(www.error.Contains("401")) 
			{
				PopupManager.inst.ShowPopupWithoutOptions("Connection error");
			}
			else if(www.error.Contains("403")) 
			{
				PopupManager.inst.ShowPopupWithoutOptions("Forbidden");
			}
			else if(www.error.Contains("FileNotFoundException")) 
			{
				PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection");
			}
			else if(www.error.Contains("Network is unreachable") || www.error.Contains("Couldn't resolve host"))
			{
				PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection");
			}
			else
			{
				PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection");
			}
			UIController.instance.IsButtonPressed = false;
			UIController.instance.IsAddingChild = false;
			UIController.instance.IsAddChildPressed = false;
		}
		else
		{
			Callback (www.text);
		}
	}

	/// <summary>
	/// Adds one field per pair, in array order. Keys cannot repeat because every caller builds the
	/// array from a dictionary.
	/// </summary>
	WWWForm GetForm(params KeyValuePair<string, string>[] args)
	{
		WWWForm form = new WWWForm ();
		foreach(var arg in args)
		{
			form.AddField (arg.Key, arg.Value);
		}

		return form;
	}

	/// <summary>
	/// Sends the child's account fields with the loader path. The callback is not called if the
	/// request fails with an empty body.
	/// </summary>
	public static void RegisterChild(string email, string password, string parentEmail, string userName, string dateOfBirth, string firstName, string lastName, string gender, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "apikey",	instance.ApiKey },
			{ "Email", email },
			{ "Password", password },
			{ "ParentEmail", parentEmail },
			{ "DOB", dateOfBirth },
			{ "Firstname", firstName },
			{ "Lastname", lastName },
			{ "Username", userName},
			{"Gender", gender }
		};
		Debug.LogError ("Setting Dob " + dateOfBirth);
		if (instance != null) {
			instance.call (instance.BaseUrl + "user", args, Callback);
		}
	}

	/// <summary>
	/// Parses both strings as JSON, nests them under "user" and "child", and sends the whole object
	/// serialized as the single field "ParentChildClass".
	/// </summary>
	public static void RegisterParent(string parentData, string childData, System.Action<string> Callback)
	{
		JSONObject finalObject = new JSONObject();
		finalObject.AddField("user", new JSONObject(parentData));
		finalObject.AddField("child", new JSONObject(childData));

		Debug.Log(finalObject.ToString());
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "apikey",	instance.ApiKey },
			{ "ParentChildClass", finalObject.ToString() },
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/parentchildregistration", args, Callback);
		}
	}

	/// <summary>
	/// Sends the session token and the account fields without gender; the server's answer goes to
	/// the callback unchanged.
	/// </summary>
	public static void CheckAvailability(string email, string password, string parentEmail, string userName, string dateOfBirth, string firstName, string lastName, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "Username", userName },
			{ "Email", email },
			{ "Password", password },
			{ "DOB", dateOfBirth },
			{ "Firstname", firstName },
			{ "Lastname", lastName }
		};
		Debug.LogError ("Setting Dob " + dateOfBirth);
		if (instance != null) {
			instance.call (instance.BaseUrl + "Parentchild/Availability?", args, Callback);
		}
	}

	public static void SignIn(string email, string password, string userName, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "apikey",	instance.ApiKey },
			{ "Email", email },
			{ "Password", password },
			{ "Username", userName }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/authenticate?", args, Callback);
		}
	}

	/// <summary>
	/// Uses the same route as SaveDeviceToken, but fixes deviceType to "1" and uses
	/// SystemInfo.deviceUniqueIdentifier as the device token.
	/// </summary>
	public static void SendToken(System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
				{ "apikey",	instance.ApiKey },
				{ "token", instance.SessionToken},
				{ "deviceType", "1" },
				{ "deviceToken", SystemInfo.deviceUniqueIdentifier },
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/savedevicetoken?", args, Callback);
		}
	}

	/// <summary>
	/// Goes through callSilent, so the callback may get an empty string when the request is queued.
	/// </summary>
	public static void CreateGame(string GameName, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "Name", GameName}
		};
		if (instance != null) {
			instance.callSilent (instance.BaseUrl + "score/game?", args, Callback);
		}
	}

	public static void CreateLevel(string GameName, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "Name", GameName}
		};
		if (instance != null) {
			instance.callSilent (instance.BaseUrl + "score/level?", args, Callback);
		}
	}

	/// <summary>
	/// Fallback attempt id that AddScore and AddStepScore use when the caller passes an empty one.
	/// </summary>
	public static string currUniqueId = string.Empty;
	/// <summary>
	/// If both gameUniqueID and currUniqueId are empty, this returns without a request and without
	/// calling Callback. For example, AddScore(3, 2, 120, "", cb) with currUniqueId "a1" sends
	/// GameAttemptId "a1".
	/// </summary>
	public static void AddScore(int gameID, int levelID, int score, string gameUniqueID, System.Action<string> Callback)
	{
		if(gameUniqueID == string.Empty || string.IsNullOrEmpty(gameUniqueID))
		{
			if(currUniqueId != string.Empty)
			{
				gameUniqueID = currUniqueId;
			}
			else
			{
				return;
			}
		}

		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "GameId", gameID.ToString()},
			{ "LevelId", levelID.ToString()},
			{ "Scores", score.ToString()},
			{ "GameAttemptId", gameUniqueID}
		};
		Debug.LogError("Unique ID " + gameUniqueID);
		if (instance != null) {
			instance.callSilent (instance.BaseUrl + "score/AddScore?", args, Callback);
		}
	}

	/// <summary>
	/// Returns at once when no steps are recorded. Unlike AddScore, it still sends when no attempt
	/// id can be found. mData goes out as "score" after a one-second delay and is not cleared
	/// afterwards.
	/// </summary>
	public static void AddStepScore(int gameID, int levelID, string gameUniqueID, System.Action<string> Callback)
	{
		if(instance.mData == string.Empty)
		{
			return;
		}
		if(gameUniqueID == string.Empty || string.IsNullOrEmpty(gameUniqueID))
		{
			if(currUniqueId != string.Empty)
			{
				gameUniqueID = currUniqueId;	
			}
		}

		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "gameId", gameID.ToString()},
			{ "score", instance.mData},
			{ "levelId", levelID.ToString()},
			{ "GameAttemptId", gameUniqueID}
		};
		Debug.LogError("Unique ID " + instance.mData);
		if (instance != null) {
			instance.callSilent (instance.BaseUrl + "score/AddScoreDetails", args, Callback,1f);
		}
	}

	/// <summary>
	/// Appends GameID to the route. GetGameIds uses the same route with nothing appended.
	/// </summary>
	public static void GetTopScore(string GameID, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "score/GetTopScore/"+GameID, args, Callback);
		}
	}

	public static void GetGameIds(System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "score/GetTopScore/", args, Callback);
		}
	}

	public static void ResetPassword(string email, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "apikey",	instance.ApiKey },
			{ "Email", email},
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/passwordreset", args, Callback);
		}
	}

	public static void GetGameUniqueID(int gameID, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "GameId", gameID.ToString()},
		};
		if (instance != null) {
			instance.callSilent (instance.BaseUrl + "score/StartGame", args, Callback);
		}
	}

	public static void GetUserInfo(System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/GetUserProfile", args, Callback);
		}
	}

	public static void GetListOfCircles(System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "circle/TotalUserCircle?", args, Callback);
		}
	}

	/// <summary>
	/// A circleType of "1" selects the family-members route and ignores circleID. Any other value
	/// requests the members of circleID.
	/// </summary>
	public static void GetListOfCircleMembers(string circleID, string circleType, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};

		if (instance != null && circleType != "1") {
			instance.call (instance.BaseUrl + "circle/AllMembersofCircle/" + circleID + "?", args, Callback);
		} 
		else if (instance != null) 
		{
			instance.call (instance.BaseUrl + "circle/myFamilyMembers?", args, Callback);
		}
	}

	public static void CreateCircle(string circleName, string circleType, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "CircleName", circleName },
			{ "CircleType", circleType }

		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "circle/CreateCircle?", args, Callback);
		}
	}

	public static void JoinCircle(string circleId, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "circle/JoinCircle/" + circleId, args, Callback);
		}
	}

	public static void DeclineCircle(string circleId, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "CircleRequestId", circleId },
			{ "Response", "2" }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "circle/DeclineCircleRequest?", args, Callback);
		}
	}

	public static void GetListOfFamilyCircleMembers(System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
		};
		if (instance != null) 
		{
			instance.call (instance.BaseUrl + "circle/myFamilyMembers?", args, Callback);
		}
	}

	/// <summary>
	/// An empty email sends the username under "Username". Otherwise the email is sent under
	/// "Email" and the username is not sent. For example, email "" and username "player1" sends
	/// Username=player1.
	/// </summary>
	public static void InviteUser(string email, string username, string circleID, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "CircleId", circleID },
			{ email == string.Empty ? "Username" : "Email", email == string.Empty ? username : email }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "circle/InviteToUser?", args, Callback);
		}
	}

	public static void GetUserInvites(System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "circle/GetAllInvites?", args, Callback);
		}
	}

	/// <summary>
	/// Sends the supplied provider token instead of SessionToken.
	/// </summary>
	public static void CheckFacebookAccountAdded(string token, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",token},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/authenticate/CheckfacebookAccountAdded?", args, Callback);
		}
	}

	public static void CheckGoogleAccountAdded(string token, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",token},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/authenticate/CheckgoogleAccountAdded?", args, Callback);
		}
	}

	public static void UpdateCircleInfo(string circleName, string circleID, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "CircleId", circleID },
			{ "CircleName", circleName }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "circle/UpdateCircle?", args, Callback);
		}
	}

	public static void SaveDeviceToken(string deviceToken, string deviceType, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "deviceType", deviceType },
			{ "deviceToken", deviceToken }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/savedevicetoken?", args, Callback);
		}
	}

	/// <summary>
	/// The provider access token goes in the "Token" field, together with gender and date of birth.
	/// </summary>
	public static void FacebookSignUp(string AccessToken, string gender, string dob, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",AccessToken},
			{ "apikey",	instance.ApiKey },
			{ "Gender", gender }, 
			{ "DOB", dob }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/authenticate/facebook?", args, Callback);
		}
	}

	public static void GoogleSignUp(string AccessToken, string gender, string dob, string email, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",AccessToken},
			{ "apikey",	instance.ApiKey },
			{ "Gender", gender }, 
			{ "DOB", dob },
			{"Email", email}
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/authenticate/google?", args, Callback);
		}
	}

	public static void FacebookLogin(string AccessToken, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",AccessToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "circle/UpdateCircle?", args, Callback);
		}
	}

	public static void GetSentInvites(System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "circle/GetAllInvitesSendByMe?", args, Callback);
		}
	}

	public static void GetMessage(System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "Token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/GetLatestMessage?", args, Callback);
		}
	}

	/// <summary>
	/// Must hold an integer for the force-update comparison in Awake. While it is empty,
	/// CheckVersion and the four score-statistics wrappers return without sending anything and
	/// without calling back.
	/// </summary>
	public string currentVersionIndex = string.Empty;
	public static void CheckVersion(System.Action<string> Callback)
	{
		if(instance.currentVersionIndex == string.Empty)
		{
			return;
		}
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "version",instance.currentVersionIndex},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/checkversion?", args, Callback);
		}
	}

	/// <summary>
	/// Sends the lowercase "token" field. It returns with no callback while currentVersionIndex is
	/// empty.
	/// </summary>
	public static void GetLevelPercentage(string GameID, string LevelID, string Scores, System.Action<string> Callback)
	{
		if(instance.currentVersionIndex == string.Empty)
		{
			return;
		}
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "GameId", GameID },
			{ "LevelId", LevelID },
			{ "Scores", Scores },
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "Score/GamePercentage?", args, Callback);
		}
	}

	public static void GetGamePercentsge(string GameID, System.Action<string> Callback)
	{
		if(instance.currentVersionIndex == string.Empty)
		{
			return;
		}
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "GameId", GameID },
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "Score/LevelPercentage?", args, Callback);
		}
	}

	public static void GetGameLevelAverages(System.Action<string> Callback)
	{
		if(instance.currentVersionIndex == string.Empty)
		{
			return;
		}
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "Score/GetAllAvgScore?", args, Callback);
		}
	}

	public static void GetCircleLeaderboard(System.Action<string> Callback)
	{
		if(instance.currentVersionIndex == string.Empty)
		{
			return;
		}
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "token",instance.SessionToken},
			{ "apikey",	instance.ApiKey }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "Score/CircleLeaderBoard?", args, Callback);
		}
	}

	/// <summary>
	/// Sends the profile fields with the loader path under the lowercase "token" field.
	/// </summary>
	public static void UpdateProfile(string firstName, string lastName, string city, string school, string className, string gender, System.Action<string> Callback)
	{
		Dictionary<string, string> args = new Dictionary<string, string> () {
			{ "token",instance.SessionToken},
			{ "apikey",	instance.ApiKey },
			{ "Firstname", firstName },
			{ "Lastname", lastName },
			{ "Class", className },
			{ "School", school },
			{ "City", city },
			{ "Gender", gender }
		};
		if (instance != null) {
			instance.call (instance.BaseUrl + "user/UpdateProfile?", args, Callback);
		}
	}

	/// <summary>
	/// Counts only while a loader request is waiting. For example, at 60 frames per second a
	/// deltaTime of about 0.0167 passes 40 seconds after about 2400 frames. StopAllCoroutines ends
	/// every coroutine on this component, including silent sends, flushes and checkConnCallback
	/// waits, so none of their callbacks run. IsExecutingCalls is cleared so that a later flush can
	/// start. pendingCalls keeps its entries.
	/// </summary>
	void Update()
	{
		if(startTimer)
		{
			mTime += Time.deltaTime;
			if(mTime > 40f)
			{
				startTimer = false;
				ActivityIndicator.SetLoader(false);
				PopupManager.inst.ShowPopupWithoutOptions("Time out");
				this.StopAllCoroutines();
				IsExecutingCalls = false;
				mTime = 0f;
			}
		}
	}

	bool IsCreatingData;
	/// <summary>
	/// Empties the step record, marks the next step as the first, and requests a new attempt id
	/// through the silent StartGame call. The callback gets the server's reply, or an empty string
	/// if the request was queued. This does not set currUniqueId.
	/// </summary>
	public static void CreateStepData(int gameID, Action<string> Callback)
	{
		instance.mData = string.Empty;
		instance.IsCreatingData = true;
		GetGameUniqueID(gameID, Callback);
	}

	/// <summary>
	/// Converts seconds to whole milliseconds and stores the first letter of "True" or "False". For
	/// example, true and 1.25 give "T,1250". CreateStepData or ClearStepData must run first;
	/// otherwise IsCreatingData is still false and the first entry starts with "$#$".
	/// </summary>
	public static void AddStepData(bool status, float _mTime)
	{
		_mTime = Mathf.RoundToInt(_mTime * 1000);
		if(instance.IsCreatingData)
		{
			// The first step after CreateStepData or ClearStepData is written without a separator.
			instance.mData += status.ToString()[0] + "," + _mTime.ToString() ;
			Debug.Log(instance.mData);
			instance.IsCreatingData = false;
		}
		else
		{
			instance.mData += "$#$" + status.ToString()[0] + "," + _mTime.ToString() ;
			Debug.Log(instance.mData);
		}
	}

	/// <summary>
	/// Splits on "$#$" and counts each part containing "T" as correct and every other part as
	/// incorrect. For example, "T,1250$#$F,800$#$T,400" gives Correct 2, Incorrect 1. An empty
	/// record still produces one empty part, so the result is Correct 0, Incorrect 1.
	/// </summary>
	public static Dictionary<string, int> GetStepDataScore()
	{
		int _correct = 0;
		int _incorrect = 0;
		string [] tempData = instance.mData.Split(new string[]{"$#$"}, StringSplitOptions.None);
		for(int i = 0; i < tempData.Length; i++)
		{
			if(tempData[i].Contains("T"))
			{
				_correct++;
			}
			else
			{
				_incorrect++;
			}
		}

		Dictionary<string, int> tempDict = new Dictionary<string, int>();
		tempDict.Add("Correct", _correct);
		tempDict.Add("Incorrect", _incorrect);
		return tempDict;
	}

	/// <summary>
	/// Uses the same split and count as GetStepDataScore, but returns only the correct count; an
	/// empty record gives 0.
	/// </summary>
	public static int GetCorrectStepDataScore()
	{
		int _correct = 0;
		int _incorrect = 0;
		string [] tempData = instance.mData.Split(new string[]{"$#$"}, StringSplitOptions.None);
		for(int i = 0; i < tempData.Length; i++)
		{
			if(tempData[i].Contains("T"))
			{
				_correct++;
			}
			else
			{
				_incorrect++;
			}
		}

		return _correct;
	}

	/// <summary>
	/// Resets the step record like CreateStepData, but requests no new attempt id.
	/// </summary>
	public static void ClearStepData()
	{
		instance.mData = string.Empty;
		instance.IsCreatingData = true;
	}

	/// <summary>
	/// Returns false when no instance exists; otherwise returns the instance's socket check.
	/// </summary>
	public static bool CheckConnection()
	{
		if(instance != null)
		{
			return instance.checkConnection();
		}
		return false;
	}
}
