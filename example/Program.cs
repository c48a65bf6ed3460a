// The start: does the engine's part of opening the game's scene, runs the frame loop and reads the
// player's actions from standard input, one a line (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using EngineHost;
using UnityEngine;

public static class Program
{
	public const string ApiKey = "example-api-key";
	/// <summary>
	/// Set only when Main starts a local server; with --server it stays null, and both the server
	/// action and the shutdown after the loop then do nothing.
	/// </summary>
	static GameServer.Server server;

	/// <summary>
	/// Order matters here: the sign-in fields and the server address are ready before Scene.Build,
	/// the number format changes only after Load, and one frame runs before any input is read.
	/// Errors during setup are not caught; errors from an action are printed and the loop goes on.
	/// </summary>
	public static int Main(string[] args)
	{
		Dictionary<string, string> options = ReadOptions(args);
		Engine.DataPath = Path.GetFullPath(Option(options, "data", "data"));
		Directory.CreateDirectory(Engine.DataPath);
		Engine.Seed = options.ContainsKey("seed") ? int.Parse(options["seed"]) : (int?)null;
		// The value needs at least two commas: "a,b,c" gives name, email and gender, the default
		// gives three empty strings, and parts past the third are ignored. A bare flag becomes
		// "true", which is one part, so [1] throws.
		string[] facebook = Option(options, "facebook", ",,").Split(',');
		SignInStandIn.FacebookName = facebook[0];
		SignInStandIn.FacebookEmail = facebook[1];
		SignInStandIn.FacebookGender = facebook[2];
		string[] google = Option(options, "google", ",,").Split(',');
		SignInStandIn.GoogleName = google[0];
		SignInStandIn.GoogleEmail = google[1];
		SignInStandIn.GoogleGender = google[2];
		SignInStandIn.PhotoFile = Option(options, "photo", null);

		string baseUrl = Option(options, "server", null);
		// With no --server, a local server starts on a free port; --server-version defaults to 1,
		// and --force-update counts by its presence alone.
		if (baseUrl == null)
		{
			server = new GameServer.Server(GameServer.Server.FreePort(), ApiKey,
				int.Parse(Option(options, "server-version", "1")), options.ContainsKey("force-update"));
			server.Start();
			baseUrl = "http://127.0.0.1:" + server.Port + "/";
		}
		Uri address = new Uri(baseUrl);

		Engine.EchoLabels = true;
		Engine.Load(Scene.Build(baseUrl, Option(options, "apikey", ApiKey), address.Host, address.Port));
		if (options.ContainsKey("decimal-comma"))
		{
			// A phone set to a language that writes 0,5 (after Load, which sets the invariant culture).
			CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			// The invariant culture is read-only, hence the clone; with this separator 0.5 prints
			// as 0,5.
			culture.NumberFormat.NumberDecimalSeparator = ",";
			culture.NumberFormat.NumberGroupSeparator = ".";
			CultureInfo.DefaultThreadCurrentCulture = culture;
			CultureInfo.CurrentCulture = culture;
		}
		Engine.Frame();
		string line;
		// Ends on a quit request, which is checked before each read, or when standard input runs
		// out.
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			Engine.Print("> " + line);
			try
			{
				Act(line);
			}
			catch (Exception e)
			{
				Engine.Print("Cannot do that: " + e.Message);
			}
		}
		if (server != null)
		{
			server.Stop();
		}
		return 0;
	}

	/// <summary>
	/// Carries out one of the player's action lines.
	/// </summary>
	static void Act(string line)
	{
		// Splits into at most three parts, so the third keeps its spaces: "type Form.name big
		// text" gives type, Form.name and "big text". A missing second word throws inside the
		// action, and Main reports it.
		string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
			case "type":
				{
					string[] target = words[1].Split('.');
					// A target with / is an object path, and that object's UIInput is used;
					// otherwise Type.field reads that field, private or not, from the first scene
					// component of that type. With no third word the value is set to empty.
					UIInput input = words[1].Contains('/') ? Scene.Find(words[1]).GetComponent<UIInput>() : (UIInput)Member(SceneComponent(target[0]), target[1]);
					input.value = words.Length > 2 ? words[2] : string.Empty;
					Engine.Frame();
					break;
				}
			case "tap":
				// Type.Method without / is called directly, but only if such a component exists;
				// otherwise everything after "tap" is a path to click, spaces included.
				if (words[1].Contains('.') && !words[1].Contains('/') && SceneComponent(words[1].Split('.')[0], false) != null)
				{
					string[] target = words[1].Split('.');
					Component component = SceneComponent(target[0]);
					MethodInfo method = component.GetType().GetMethod(target[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					// Every parameter gets the same value: the object at the third word's path, or
					// null when there is no third word.
					object[] parameters = method.GetParameters().Select(p => (object)(words.Length > 2 ? Scene.Find(words[2]) : null)).ToArray();
					method.Invoke(component, parameters);
				}
				else
				{
					Engine.Click(Scene.Find(line.Substring(4).Trim()));
				}
				Engine.Frame();
				break;
			case "key":
				Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
				Engine.Frame();
				break;
			case "wait":
				// Parsed with the invariant culture, so "0.5" still works after --decimal-comma.
				Engine.Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "pause":
				Engine.Pause(true);
				break;
			case "resume":
				Engine.Pause(false);
				Engine.Frame();
				break;
			case "quit":
				Engine.Quit();
				break;
			case "server":
				if (server != null && words[1] == "stop")
				{
					server.Stop();
				}
				else if (server != null)
				{
					server.Start();
				}
				break;
			case "show":
				Show();
				break;
			default:
				Engine.Print("Unknown action: " + words[0]);
				break;
		}
	}

	/// <summary>
	/// Prints the text of every label and input on an active object, as the screen shows them.
	/// </summary>
	static void Show()
	{
		// Prints at most one line per visible object, choosing in this order: an input's value,
		// then a label's non-empty text, then a sprite's name, then a texture's name. Objects with
		// none of these print nothing.
		foreach (GameObject o in Engine.AllObjects().Where(Visible).ToList())
		{
			UIInput input = o.GetComponents<UIInput>().FirstOrDefault();
			UILabel label = o.GetComponents<UILabel>().FirstOrDefault();
			UISprite sprite = o.GetComponents<UISprite>().FirstOrDefault();
			UITexture texture = o.GetComponents<UITexture>().FirstOrDefault();
			if (input != null)
			{
				Engine.Print("[" + Scene.PathOf(o) + "] " + input.value);
			}
			else if (label != null && !string.IsNullOrEmpty(label.text))
			{
				Engine.Print("[" + Scene.PathOf(o) + "] " + label.text);
			}
			else if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
			{
				Engine.Print("[" + Scene.PathOf(o) + "] sprite " + sprite.spriteName);
			}
			else if (texture != null && texture.mainTexture != null)
			{
				Engine.Print("[" + Scene.PathOf(o) + "] picture " + texture.mainTexture.name);
			}
		}
	}

	/// <summary>
	/// On screen: active, and neither it nor a parent faded out or shrunk to nothing.
	/// </summary>
	static bool Visible(GameObject o)
	{
		if (!o.activeInHierarchy)
		{
			return false;
		}
		// The object is hidden if any level from it up to the root has a zero x scale or a UIRect
		// with alpha at 0 or below.
		for (Transform t = o.transform; t != null; t = t.parent)
		{
			if (t.localScale.x == 0 || t.GetComponents<UIRect>().Any(r => r.alpha <= 0))
			{
				return false;
			}
		}
		return true;
	}

	static Component SceneComponent(string typeName, bool required = true)
	{
		// Active objects sort first (false sorts before true), so an active match wins over an
		// inactive one. Names are compared without namespace, and a miss returns null only when
		// required is false.
		foreach (GameObject o in Engine.AllObjects().OrderBy(o => !o.activeInHierarchy))
		{
			foreach (Component c in o.GetComponents<Component>())
			{
				if (c.GetType().Name == typeName)
				{
					return c;
				}
			}
		}
		if (required)
		{
			throw new ArgumentException("no " + typeName + " in the scene");
		}
		return null;
	}

	static object Member(object target, string name)
	{
		FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		return field.GetValue(target);
	}

	static Dictionary<string, string> ReadOptions(string[] args)
	{
		Dictionary<string, string> options = new Dictionary<string, string>();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i].StartsWith("--"))
			{
				// An argument that starts with -- is read as the next option, so the current
				// option becomes a flag set to "true": --seed 7 --force-update gives seed 7 and
				// force-update true. A repeated option keeps its last value.
				bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--");
				options[args[i].Substring(2)] = hasValue ? args[++i] : "true";
			}
		}
		return options;
	}

	static string Option(Dictionary<string, string> options, string name, string fallback)
	{
		string value;
		return options.TryGetValue(name, out value) ? value : fallback;
	}
}
