// Stand-in for the rest of UnityEngine that src/ uses: Debug, PlayerPrefs, Application, Input, Screen, Camera, audio, colliders, renderers, GUI, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using EngineHost;

namespace UnityEngine
{
    /// <summary>Console lines through Engine.Print.</summary>
    public class Debug
    {
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Engine.Print(Text(message));
        public static void LogError(object message) => Engine.Print("Error: " + Text(message));
    }

    /// <summary>Saved keys in "PlayerPrefs.json" under Engine.DataPath, written on each change.</summary>
    public class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values != null && loadedFrom == path) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                        foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                            values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? (object)p.Value.GetInt32() : p.Value.GetString();
                }
                return values;
            }
        }


        static void Write()
        {
            var options = new JsonSerializerOptions { WriteIndented = true };
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, options));
        }

        public static int GetInt(string key) => Values.TryGetValue(key, out object v) && v is int i ? i : 0;
        public static string GetString(string key) => Values.TryGetValue(key, out object v) && v is string s ? s : "";
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void SetInt(string key, int value) { Values[key] = value; Write(); }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Write(); }
        public static void DeleteAll() { Values.Clear(); Write(); }
    }

    public class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>Engine.DataPath (created when missing).</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Engine.DataPath);
                return Engine.DataPath;
            }
        }

        /// <summary>
        /// Prints the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Engine.Print("OpenURL: " + url);
        public static void Quit() => Engine.QuitRequested = true;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    /// <summary>Keys the host pressed (Engine.PressKey) are down and up during the next frame.</summary>
    public class Input
    {
        public static bool GetKey(KeyCode key) => Engine.keysThisFrame.Contains(key);
        /// <summary>
        /// Runs the same test as GetKey, so a pressed key also reads as released in that frame.
        /// Unity reports a release only in the frame the key is let go.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => Engine.keysThisFrame.Contains(key);
    }

    public class Screen
    {
        /// <summary>
        /// These are fixed portrait values; Unity reports the real window or display size.
        /// </summary>
        public static int width => 720;
        public static int height => 1280;
    }

    public class SystemInfo
    {
        /// <summary>A made-up id, fixed for this machine (a hash of its name).</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
            }
        }
    }

    /// <summary>Immediate-mode GUI: draws nothing, no button is ever pressed.</summary>
    public class GUI
    {
        public static bool Button(Rect position, string text) => false;
        public static void Label(Rect position, string text) { }
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public float orthographicSize = 1f;

        /// <summary>The first enabled Camera on an active scene object, or null.</summary>
        public static Camera main
        {
            get
            {
                // Any enabled camera qualifies here, while Unity's Camera.main needs the
                // MainCamera tag.
                foreach (Object o in Engine.FindObjectsOfType(typeof(Camera)))
                    if (((Camera)o).enabled) return (Camera)o;
                return null;
            }
        }

        /// <summary>
        /// Returns the world point unchanged, where Unity projects it to pixel coordinates.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        /// <summary>
        /// Prints the clip name instead of playing sound.
        /// </summary>
        public void Play() => Engine.Print("Sound: " + (clip is null ? "(none)" : clip.name));
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider { }

    public abstract class Renderer : Component
    {
        Material[] mats;

        /// <summary>One material, made on first use.</summary>
        public Material[] materials => mats ??= new[] { new Material { name = name } };
    }

    public class MeshRenderer : Renderer { }

    /// <summary>An inspector curve; with no keys to shape it, it is the straight line (returns its input).</summary>
    public class AnimationCurve
    {
        public float Evaluate(float time) => time;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}
