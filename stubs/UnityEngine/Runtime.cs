// Stand-in for the engine's (UnityEngine) runtime services: Time, Debug, Application, Resources
// (blank placeholders for prefabs and art; images the game ships are read), PlayerPrefs (in
// memory), Input (set by the host), WWW, AnimationCurve, and the attributes and enums the game names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public static class Time {
		public static float time { get { return Engine.time; } }
		public static float deltaTime { get { return Engine.deltaTime; } }
		public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
		public static float realtimeSinceStartup { get { return Engine.unscaledTime; } }
		public static int frameCount { get { return Engine.frameCount; } }
		public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine(message); }
		public static void LogError(object message) {
			Engine.ErrorCount++;
			Console.Error.WriteLine(message);
		}
		public static void LogException(Exception e) {
			Engine.ErrorCount++;
			Console.Error.WriteLine(e);
		}
	}

	public enum RuntimePlatform { LinuxPlayer, IPhonePlayer, Android }

	public static class Application {
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string persistentDataPath { get { return Path.Combine(Path.GetTempPath(), "game-data"); } }
		public static string loadedLevelName { get { return Engine.loadedLevel; } }
		// The level loads at the end of the frame.
		public static void LoadLevel(string name) { Engine.LoadLevel(name); }
	}

	public static class SystemInfo {
		public static string deviceUniqueIdentifier { get { return "device-" + Environment.MachineName; } }
	}

	public static class Resources {
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		// Prefabs and art are not here: each path gives a blank placeholder of the asked type (a
		// prefab's with what the host registered for it), but a texture the game ships as an image
		// (Resources/<path>.ppm beside the program) is read.
		public static Object Load(string path) { return Load(path, typeof(GameObject)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type) {
			Object asset;
			if (!loaded.TryGetValue(type.Name + ":" + path, out asset)) {
				if (type == typeof(GameObject)) {
					GameObject prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1), null, true);
					Action<GameObject> build;
					// One registered with no builder is art only: nothing is made up on it.
					if (!Engine.prefabs.TryGetValue(path, out build) || build != null) prefab.placeholderDepth = 0;
					if (build != null) build(prefab);
					asset = prefab;
				} else if (type == typeof(Texture2D) && File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".ppm"))) {
					asset = ReadImage(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".ppm"));
				} else {
					asset = (Object)Activator.CreateInstance(type);
				}
				asset.name = path.Substring(path.LastIndexOf('/') + 1);
				loaded[type.Name + ":" + path] = asset;
			}
			return asset;
		}

		// A plain PPM image ("P3": width, height, maximum value, then r g b for each pixel, top row
		// first; "#" starts a comment to the line's end).
		static Texture2D ReadImage(string file) {
			int[] n = string.Join("\n", File.ReadAllLines(file).Select(line => line.Split('#')[0]))
				.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(int.Parse).ToArray();
			Texture2D tex = new Texture2D { w = n[0], h = n[1], pixels = new Color[n[0] * n[1]] };
			for (int i = 0; i < tex.pixels.Length; i++) {
				tex.pixels[i] = new Color32((byte)n[3 + 3 * i], (byte)n[4 + 3 * i], (byte)n[5 + 3 * i], 255);
			}
			return tex;
		}
	}

	public static class PlayerPrefs {
		static Dictionary<string, object> values = new Dictionary<string, object>();
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { return values.ContainsKey(key) && values[key] is int ? (int)values[key] : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static string GetString(string key, string defaultValue = "") { return values.ContainsKey(key) && values[key] is string ? (string)values[key] : defaultValue; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static void DeleteAll() { values.Clear(); }
	}

	public static class Input {
		static bool held;
		static int releasedFrame = -1;
		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && releasedFrame == Engine.frameCount; }

		// The host presses, moves or releases the mouse (screen pixels); a release shows in the next frame.
		public static void SetMouse(bool down, Vector3 position) {
			mousePosition = position;
			if (held && !down) releasedFrame = Engine.frameCount + 1;
			held = down;
		}
	}

	public static class Screen {
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
	}

	public static class TouchScreenKeyboard {
		public static bool visible { get { return false; } }
	}

	public static class LayerMask {
		public static int NameToLayer(string layerName) { return layerName == "UI" ? 5 : layerName == "Default" ? 0 : -1; }
	}

	public static class Gizmos {
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public struct Keyframe {
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0, 0) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) {
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve {
		public Keyframe[] keys;
		public AnimationCurve() : this(new Keyframe[0]) { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// Cubic Hermite between the two keys around t, clamped at the ends.
		public float Evaluate(float t) {
			if (keys == null || keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++) {
				Keyframe a = keys[i - 1], b = keys[i];
				if (t > b.time) continue;
				float dt = b.time - a.time, s = dt == 0 ? 0 : (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
				return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
					+ (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
			}
			return keys[keys.Length - 1].value;
		}
	}

	public class AssetBundle : Object { }

	// A download of a URL (http or file), done when its bytes or its error are in; Dispose lets its bytes go.
	public class WWW : IDisposable {
		static HttpClient client = new HttpClient();
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
		public AssetBundle assetBundle { get { return bytes == null ? null : new AssetBundle(); } }

		public WWW(string url) {
			Engine.BeginAsync();
			Task.Run(async () => {
				byte[] data = null;
				string failure = null;
				try {
					Uri uri = new Uri(url);
					data = uri.IsFile ? File.ReadAllBytes(uri.LocalPath) : await client.GetByteArrayAsync(uri);
				} catch (Exception e) {
					failure = e.Message;
				}
				Engine.Post(() => {
					bytes = data;
					error = failure;
					isDone = true;
				});
				Engine.EndAsync();
			});
		}

		public void Dispose() { bytes = null; }
	}
}
