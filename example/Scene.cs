// The game's scene as code: the objects, components, names, parents, arrays, art names and inspector
// values that src/ reads (the engine's placeholders fill the rest). This part: helpers, Build, Find and
// PathOf, and the welcome / sign-in / sign-up screens with the small support components.
using System;
using System.Collections.Generic;
using System.Linq;
using EngineHost;
using UnityEngine;

public static partial class Scene
{
	static UIController ui;
	static ProfileUIManager profile;
	static GameController games;
	/// <summary>Assets and prefab templates, put under the inactive "Prefabs" root at the end of Build.</summary>
	static readonly List<GameObject> assets = new List<GameObject>();

	/// <summary>
	/// Lays out the scene and returns its roots (the inactive "Prefabs" root last), ready for Engine.Load.
	/// </summary>
	public static GameObject[] Build(string baseUrl, string apiKey, string host, int port)
	{
		bool echo = Engine.EchoLabels;
		Engine.EchoLabels = false;   // captions laid out here are not changes the player sees
		assets.Clear();
		var roots = new List<GameObject>();

		roots.Add(Add<AudioHandler>(Obj("AudioHandler", null)).gameObject);
		roots.Add(BuildPopup());
		roots.Add(BuildLoader<ActivityIndicator>("ActivityIndicator"));
		roots.Add(BuildLoader<LoadingIndicator>("LoadingIndicator"));

		ServiceCall service = Add<ServiceCall>(Obj("ServiceCall", null));
		service.BaseUrl = baseUrl;
		service.ApiKey = apiKey;
		service.currentVersionIndex = "1";
		service.ConnectionHost = host;
		service.ConnectionPort = port;
		roots.Add(service.gameObject);

		roots.Add(Add<SocialNetwork>(Obj("SocialNetwork", null)).gameObject);
		roots.Add(BuildCamera());
		roots.Add(BuildUI());
		roots.AddRange(BuildProfile());
		roots.AddRange(BuildGames());

		// Created last, so that a live copy comes before its template when the scene is searched.
		GameObject prefabRoot = Obj("Prefabs", null, false);
		foreach (GameObject asset in assets)
		{
			asset.transform.parent = prefabRoot.transform;
		}
		roots.Add(prefabRoot);

		Engine.EchoLabels = echo;
		return roots.ToArray();
	}

	/// <summary>
	/// The object at "Root/Child/..." (root name first; "Name[i]" picks the i-th of same-named siblings,
	/// counting from 0). A path the scene lacks is created, as the scene would have held that object.
	/// </summary>
	public static GameObject Find(string path)
	{
		if (path.IndexOf('[') < 0)
		{
			GameObject hit = Engine.FindPath(path);
			if (hit != null)
			{
				return hit;
			}
		}
		string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		string name;
		int index = ParseSegment(parts[0], out name);
		GameObject current = Engine.AllObjects().Where(o => o.transform.parent == null && o.name == name).Skip(index).FirstOrDefault();
		if (current == null)
		{
			current = new GameObject(name);
		}
		for (int i = 1; i < parts.Length; i++)
		{
			index = ParseSegment(parts[i], out name);
			GameObject next = Children(current).Where(o => o.name == name).Skip(index).FirstOrDefault();
			if (next == null)
			{
				next = Obj(name, current);
			}
			current = next;
		}
		return current;
	}

	/// <summary>
	/// "Root/Child/..." of an object, the way Find reads it ("Name[i]" where siblings share a name).
	/// </summary>
	public static string PathOf(GameObject o)
	{
		var parts = new List<string>();
		for (Transform t = o.transform; t != null; t = t.parent)
		{
			IEnumerable<GameObject> siblings = t.parent == null
				? Engine.AllObjects().Where(x => x.transform.parent == null)
				: Children(t.parent.gameObject);
			List<GameObject> same = siblings.Where(x => x.name == t.gameObject.name).ToList();
			parts.Insert(0, same.Count < 2 ? t.gameObject.name : t.gameObject.name + "[" + same.IndexOf(t.gameObject) + "]");
		}
		return string.Join("/", parts);
	}

	static IEnumerable<GameObject> Children(GameObject o)
	{
		for (int i = 0; i < o.transform.childCount; i++)
		{
			yield return o.transform.GetChild(i).gameObject;
		}
	}

	static int ParseSegment(string segment, out string name)
	{
		int open = segment.LastIndexOf('[');
		int index;
		if (open > 0 && segment.EndsWith("]") && int.TryParse(segment.Substring(open + 1, segment.Length - open - 2), out index))
		{
			name = segment.Substring(0, open);
			return index;
		}
		name = segment;
		return 0;
	}

	// ------------------------------------------------------------------ helpers

	static GameObject Obj(string name, GameObject parent, bool active = true)
	{
		var o = new GameObject(name);
		if (parent != null)
		{
			o.transform.parent = parent.transform;
		}
		o.SetActive(active);
		return o;
	}

	static T Add<T>(GameObject o) where T : Component
	{
		return o.AddComponent<T>();
	}

	static UILabel Label(string name, GameObject parent, string text = "", bool active = true)
	{
		UILabel label = Add<UILabel>(Obj(name, parent, active));
		label.text = text;
		return label;
	}

	/// <summary>A text field: a UILabel that shows the value, a UIInput and a collider for taps.</summary>
	static UIInput Input(string name, GameObject parent)
	{
		GameObject o = Obj(name, parent);
		Add<UILabel>(o);
		Add<BoxCollider>(o);
		return Add<UIInput>(o);
	}

	/// <summary>A screen or overlay that fades: a widget at the given alpha and its TweenAlpha.</summary>
	static GameObject Panel(string name, GameObject parent, bool active, float alpha = 1f)
	{
		GameObject o = Obj(name, parent, active);
		Add<UIWidget>(o).alpha = alpha;
		Add<TweenAlpha>(o);
		return o;
	}

	/// <summary>A button whose tap sends function to target, with the button as the argument.</summary>
	static GameObject Button(string name, GameObject parent, GameObject target, string function, string caption = null)
	{
		GameObject o = OnTap(Obj(name, parent), target, function);
		if (caption != null)
		{
			Add<UILabel>(o).text = caption;
		}
		return o;
	}

	/// <summary>Makes a tap on o send function to target, with o as the argument (NGUI's UIButtonMessage).</summary>
	static GameObject OnTap(GameObject o, GameObject target, string function)
	{
		Add<BoxCollider>(o);
		UIButtonMessage message = Add<UIButtonMessage>(o);
		message.target = target;
		message.functionName = function;
		return o;
	}

	/// <summary>A blank texture with the name the code reads.</summary>
	static Texture2D Art(string name)
	{
		return new Texture2D(1, 1) { name = name };
	}

	// ------------------------------------------------------------------ support components

	static GameObject BuildPopup()
	{
		GameObject root = Obj("Popup", null);
		PopupManager popup = Add<PopupManager>(root);
		GameObject window = Panel("Window", root, true);
		popup.PopupObject = window.GetComponent<TweenAlpha>();
		popup.MessageLabel = Label("Message", window);
		popup.YesNo = Obj("YesNo", window);
		popup.YesLabel = Button("Yes", popup.YesNo, root, "YesPressed").AddComponent<UILabel>();
		popup.NoLabel = Button("No", popup.YesNo, root, "OnmNoPressed").AddComponent<UILabel>();
		popup.Ok = Button("Ok", window, root, "OnOkPressed", "OK");
		return root;
	}

	/// <summary>ActivityIndicator or LoadingIndicator: a loader that fades, with a spinning wheel.</summary>
	static GameObject BuildLoader<T>(string name) where T : MonoBehaviour
	{
		GameObject root = Obj(name, null);
		T indicator = Add<T>(root);
		GameObject loader = Panel("MainLoader", root, true, 0f);
		Add<RotateLoader>(Obj("Wheel", loader));
		if (indicator is ActivityIndicator activity)
		{
			activity.MainLoader = loader;
			activity.TweenComponent = loader.GetComponent<TweenAlpha>();
			activity.loaderLabel = Label("Caption", loader);
			Add<TweenAlpha>(activity.loaderLabel.gameObject);
		}
		else if (indicator is LoadingIndicator loading)
		{
			loading.MainLoader = loader;
			loading.TweenComponent = loader.GetComponent<TweenAlpha>();
		}
		return root;
	}

	/// <summary>The main camera, and the viewport camera that keeps to the area between its two corners.</summary>
	static GameObject BuildCamera()
	{
		GameObject root = Obj("Camera", null);
		Camera main = Add<Camera>(root);
		GameObject viewport = Obj("ViewportCamera", root);
		Add<Camera>(viewport);
		UIViewport view = Add<UIViewport>(viewport);
		view.sourceCamera = main;
		view.topLeft = Obj("TopLeft", root).transform;
		view.topLeft.localPosition = new Vector3(0f, Screen.height, 0f);
		view.bottomRight = Obj("BottomRight", root).transform;
		view.bottomRight.localPosition = new Vector3(Screen.width, Screen.height / 2f, 0f);
		return root;
	}

	// ------------------------------------------------------------------ welcome, sign-in and sign-up

	static GameObject BuildUI()
	{
		GameObject root = Obj("UI", null);
		ui = Add<UIController>(root);
		ui.BG = Add<UITexture>(Obj("Background", root));

		GameObject welcome = Obj("Welcome", root);
		ui.WelcomeScreen = welcome;
		ui.Genie = Obj("Genie", welcome);
		Add<UITexture>(ui.Genie);
		Add<TweenAlpha>(ui.Genie);
		ui.KnockKnock = Panel("KnockKnock", welcome, true);
		Add<TweenScale>(ui.KnockKnock);
		Label("Text", ui.KnockKnock, "Knock knock!");
		OnTap(ui.KnockKnock, root, "OnKnockPressed");
		ui.ZZ = Obj("ZZ", welcome);
		Add<ZZHandler>(ui.ZZ).ZZ = new[] { Obj("Z1", ui.ZZ), Obj("Z2", ui.ZZ), Obj("Z3", ui.ZZ) };

		ui.DoIKnowYou = Panel("DoIKnowYou", welcome, false, 0f);
		ui.DoIKnowYouText = Label("Question", ui.DoIKnowYou, "Do I know you?").gameObject;
		Add<TweenScale>(ui.DoIKnowYouText);
		ui.Answers = Panel("Answers", ui.DoIKnowYou, true, 0f);
		Button("Yes", ui.Answers, root, "OnYesPressed", "Yes");
		Button("No", ui.Answers, root, "OnNoPressed", "No");
		ui.creditsCollider = OnTap(Obj("CreditsArea", ui.DoIKnowYou), root, "OncreditaColliderPressed").GetComponent<BoxCollider>();
		ui.creditPanels = new GameObject[4];
		for (int i = 0; i < ui.creditPanels.Length; i++)
		{
			ui.creditPanels[i] = Panel("Credits" + (i + 1), welcome, true, 0f);
			Label("Text", ui.creditPanels[i], "Credits " + (i + 1));
		}

		ui.SignIn = Panel("SignIn", welcome, false, 0f);
		ui.SignInEmail = Input("Email", ui.SignIn);
		ui.SignInPassword = Input("Password", ui.SignIn);

		ui.PreSelectedLogin = Panel("PreSelectedLogin", welcome, false, 0f);
		ui.PreselectedGrid = Obj("Grid", ui.PreSelectedLogin);
		Add<UIGrid>(ui.PreselectedGrid);

		ui.OnlyPassword = Panel("OnlyPassword", welcome, false, 0f);
		ui.OnlyPassSignInPassword = Input("Password", ui.OnlyPassword);

		ui.ForgotPasswordPanel = Panel("ForgotPassword", welcome, false, 0f);
		ui.ForgotEmail = Input("Email", ui.ForgotPasswordPanel);

		BuildDateOfBirth(welcome);

		ui.Gender = Panel("Gender", welcome, false, 0f);
		ui.IndiSelectionScreen = Panel("IndiSelection", welcome, false, 0f);
		Button("Parent", ui.IndiSelectionScreen, root, "OnParentPressed", "Parent");
		Button("Individual", ui.IndiSelectionScreen, root, "OnIndividualPressed", "Individual");
		ui.SocialLogin = Panel("SocialLogin", welcome, false, 0f);
		Button("SignUp", ui.SocialLogin, root, "OnSignUpPressed", "Sign up");

		ui.ParentSignUp = Panel("ParentSignUp", welcome, false, 0f);
		ui.ParentFirstName = Input("FirstName", ui.ParentSignUp);
		ui.ParentLastName = Input("LastName", ui.ParentSignUp);
		ui.ParentUsername = Input("Username", ui.ParentSignUp);
		ui.ParentEmail = Input("Email", ui.ParentSignUp);
		ui.ParentPassword = Input("Password", ui.ParentSignUp);
		ui.ParentConfirmPassword = Input("ConfirmPassword", ui.ParentSignUp);
		ui.ParentChildCount = Input("ChildCount", ui.ParentSignUp);
		ui.ParentDOBDate = Input("DOBDate", ui.ParentSignUp);
		ui.ParentDOBMonth = Input("DOBMonth", ui.ParentSignUp);
		ui.ParentDOBYear = Input("DOBYear", ui.ParentSignUp);

		ui.ChildSignUp = Panel("ChildSignUp", welcome, false, 0f);
		ui.ChildFirstName = Input("FirstName", ui.ChildSignUp);
		ui.ChildLastName = Input("LastName", ui.ChildSignUp);
		ui.ChildUsername = Input("Username", ui.ChildSignUp);
		ui.ChildEmail = Input("Email", ui.ChildSignUp);
		ui.ChildPassword = Input("Password", ui.ChildSignUp);
		ui.ChildConfirmPassword = Input("ConfirmPassword", ui.ChildSignUp);
		ui.ChildParentEmail = Input("ParentEmail", ui.ChildSignUp);

		ui.SignUp = Panel("SignUp", welcome, false, 0f);
		ui.NormalFirstName = Input("FirstName", ui.SignUp);
		ui.NormalLastname = Input("LastName", ui.SignUp);
		ui.NormalUsername = Input("Username", ui.SignUp);
		ui.NormalEmail = Input("Email", ui.SignUp);
		ui.NormalPassword = Input("Password", ui.SignUp);
		ui.NormalConfirmPassword = Input("ConfirmPassword", ui.SignUp);

		ui.AddChildPanel = Panel("AddChildPanel", welcome, false, 0f);
		ui.AddChildHeading = Label("Heading", ui.AddChildPanel);
		ui.AddchildFirstName = Input("FirstName", ui.AddChildPanel);
		ui.AddchildLastName = Input("LastName", ui.AddChildPanel);
		ui.AddChildUsername = Input("Username", ui.AddChildPanel);
		ui.AddChildEmail = Input("Email", ui.AddChildPanel);
		ui.AddChildPassword = Input("Password", ui.AddChildPanel);
		ui.AddChildConfirmPassword = Input("ConfirmPassword", ui.AddChildPanel);
		ui.AddChildDOBDate = Input("DOBDate", ui.AddChildPanel);
		ui.AddChildDOBMonth = Input("DOBMonth", ui.AddChildPanel);
		ui.AddChildDOBYear = Input("DOBYear", ui.AddChildPanel);

		ui.AfterFbChildSignup = Panel("AfterFbChildSignup", welcome, false, 0f);
		ui.AfterFbChildPatentEmail = Input("ParentEmail", ui.AfterFbChildSignup);

		// The terms: shown over the date screen; Back is ignored while its panel is fully visible.
		ui.Instructions = Obj("Instructions", welcome, false);
		Add<UIPanel>(ui.Instructions).alpha = 0f;
		Add<TweenAlpha>(ui.Instructions);
		ui.termsToggle = Add<UIToggle>(Obj("AgreeToTerms", ui.Instructions));
		Add<BoxCollider>(ui.termsToggle.gameObject);

		ui.BackButton = Panel("BackButton", root, false, 0f);
		OnTap(ui.BackButton, root, "OnBackPressed");
		ui.StartGameText = Panel("StartGameText", root, false, 0f);
		ui.GameSelectScreen = Panel("GameSelect", root, false, 0f);
		foreach (string game in GameNames)
		{
			OnTap(Obj(game, ui.GameSelectScreen), root, "OnPlay" + game + "Pressed");
		}
		return root;
	}

	/// <summary>
	/// UIController.DOB, the date-of-birth screen, carrying the DateHandler. Its +/- buttons sit under
	/// "Date", "Month" and "Year" (the handler tells them apart by their parent's name).
	/// </summary>
	static void BuildDateOfBirth(GameObject welcome)
	{
		ui.DOB = Panel("DOB", welcome, false, 0f);
		DateHandler dateHandler = Add<DateHandler>(ui.DOB);
		dateHandler.MinYear = 1930;
		UILabel[] values = DatePicker(ui.DOB, ui.DOB);
		ui.date = dateHandler.DateLabel = values[0];
		ui.month = dateHandler.MonthLabel = values[1];
		ui.year = dateHandler.YearLabel = values[2];
		dateHandler.dateValue = values[0].GetComponent<UIInput>();
		dateHandler.yearValue = values[2].GetComponent<UIInput>();
	}

	/// <summary>
	/// Date, Month and Year groups under parent, each with its Value label and Plus/Minus buttons sent to
	/// the DateHandler; Date and Year values are also inputs, and Year has its InputCaret. Returns the three
	/// value labels.
	/// </summary>
	static UILabel[] DatePicker(GameObject parent, GameObject handler)
	{
		var values = new UILabel[3];
		string[] groups = { "Date", "Month", "Year" };
		for (int i = 0; i < groups.Length; i++)
		{
			GameObject group = Obj(groups[i], parent);
			if (i == 1)
			{
				values[i] = Label("Value", group);
			}
			else
			{
				values[i] = Input("Value", group).GetComponent<UILabel>();
			}
			if (i == 2)
			{
				Label("InputCaret", group);
			}
			Button("Plus", group, handler, "OnPlusPressed");
			Button("Minus", group, handler, "OnMinusPressed");
		}
		return values;
	}
}
