// Plain stand-in for the Unity engine: value types, time, settings, assets, the camera, the
// application, the on-screen keyboard and audio, with only the members that the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        public override string ToString()
        {
            return FormattableString.Invariant($"({x:F1}, {y:F1}, {z:F1})");
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1, 1); } }

        public static Color operator *(Color c, float d) { return new Color(c.r * d, c.g * d, c.b * d, c.a * d); }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }
        public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
        public static int Clamp(int value, int min, int max) { return Math.Clamp(value, min, max); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float Sin(float f) { return MathF.Sin(f); }
        public static float Floor(float f) { return MathF.Floor(f); }
        public static float Sqrt(float f) { return MathF.Sqrt(f); }
        public static float Pow(float f, float p) { return MathF.Pow(f, p); }
    }

    // Game time, from the frames that the host steps.
    public static class Time
    {
        public static float time { get { return (float)Engine.dTime; } }
        public static float deltaTime { get { return Engine.fDeltaTime; } }
    }

    // Values are kept in memory for the run.
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteAll() { values.Clear(); }

        public static void Save()
        {
            // Nothing to write: there is no disk store behind the stand-in.
        }
    }

    // Returns what the host registered under a path.
    public static class Resources
    {
        private static readonly Dictionary<string, Object[]> assets = new Dictionary<string, Object[]>();

        public static void Register(string path, params Object[] items)
        {
            foreach (GameObject prefab in items.OfType<GameObject>())
                MarkAsset(prefab);
            assets[path] = items;
        }

        private static void MarkAsset(GameObject go)
        {
            go.bAsset = true;
            Engine.objects.Remove(go);
            foreach (Transform child in go.transform.children)
                MarkAsset(child.gameObject);
        }

        public static Object Load(string path, Type type)
        {
            return assets.TryGetValue(path, out Object[] items) ? items.FirstOrDefault(type.IsInstanceOfType) : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return assets.TryGetValue(path, out Object[] items) ? items.OfType<T>().ToArray() : new T[0];
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    // There is no sound device: a source only keeps what it plays.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, even for a non-looping clip, since nothing plays to an
        /// end; in Unity it turns false when such a clip finishes.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip oneShot) { }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first Camera on any active object, enabled or not, with no tag check, while
        /// Unity returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
        /// <summary>
        /// Fixed at 16:9, while Unity derives it from the screen or viewport size.
        /// </summary>
        public float aspect { get { return 16f / 9f; } }
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }

        // Takes effect at the end of the frame.
        public static void LoadLevel(string name)
        {
            Engine.sPendingLevel = name;
        }

        public static void OpenURL(string url)
        {
            // Prints the address instead of opening it.
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fresh identifier for every process run, unlike Unity, where it stays the same on a
        /// device.
        /// </summary>
        public static readonly string deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
    }

    public enum TouchScreenKeyboardType
    {
        ASCIICapable
    }

    // The host types into the open keyboard (text) and finishes or cancels it.
    public class TouchScreenKeyboard
    {
        public static TouchScreenKeyboard current { get; private set; }

        public string text;
        public bool active { get; private set; }
        public bool done { get; private set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert)
        {
            // The keyboard type and the flags are ignored.
            current = new TouchScreenKeyboard { text = text, active = true };
            return current;
        }

        public void Finish()
        {
            done = true;
            active = false;
        }

        public void Cancel()
        {
            active = false;
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
