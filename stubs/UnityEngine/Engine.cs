// Stand-in for the engine's (UnityEngine) player loop, for the host program that runs the game
// (examples/Play) and for tests: frames with their messages, the 2D physics step, coroutines,
// deferred destroys, scenes (and what prefabs hold) built by the builders the host registers, and
// the app going to the background.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
	public static class Engine {
		public const float FrameTime = 1f / 30;
		// Frames are paced to real time; a test turns this off to run them as fast as it can, and
		// then each frame first waits for the network replies on their way.
		public static bool RealTime = true;
		public static int ErrorCount;

		static List<GameObject> objects = new List<GameObject>();
		static HashSet<GameObject> objectSet = new HashSet<GameObject>();
		static List<Component> tracked = new List<Component>();
		static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static List<Routine> routines = new List<Routine>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		static int pendingAsync;
		static string pendingLevel;

		internal static float time, unscaledTime, deltaTime, timeScale = 1;
		internal static int frameCount;
		internal static string loadedLevel = "";

		// Tween libraries advance here, after the Updates: (scaled, unscaled) seconds of the frame.
		internal static event Action<float, float> Tick;
		// Raised by Reset: libraries drop what they were running.
		internal static event Action Cleared;

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		// What a prefab holds that no code of the game makes or asks for, put on its placeholder
		// (no builder: the prefab is art only).
		public static void RegisterPrefab(string path, Action<GameObject> build) { prefabs[path] = build; }

		// For a prefab's builder: a part that is all there, on which nothing is made up.
		public static GameObject PrefabPart(Transform parent, string name) { return new GameObject(name, parent, true); }

		internal static void LoadLevel(string name) { pendingLevel = name; }

		// Work finished on another thread comes back on the frame thread.
		public static void Post(Action action) { posted.Enqueue(action); }
		public static void BeginAsync() { Interlocked.Increment(ref pendingAsync); }
		public static void EndAsync() { Interlocked.Decrement(ref pendingAsync); }

		internal static void Add(GameObject go) {
			if (objectSet.Add(go)) objects.Add(go);
		}

		internal static List<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed).ToList(); }

		// For the host: the scene's active objects, in the order they were made.
		public static List<GameObject> ActiveObjects() { return objects.Where(g => g.activeInHierarchy).ToList(); }

		internal static void Track(Component c) {
			if (c is MonoBehaviour) tracked.Add(c);
		}

		// Runs one of the engine's messages on a component, if it has it; an exception is logged
		// and the frame goes on, as in the engine.
		internal static void Send(Component c, string message, object arg = null, bool withArg = false) {
			Type type = c.GetType();
			string key = type.FullName + ":" + message + ":" + withArg;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m)) {
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(mi => mi.Name == message && mi.GetParameters().Length == (withArg ? 1 : 0));
					if (m == null && withArg) {
						m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					}
				}
				methods[key] = m;
			}
			if (m == null) return;
			try {
				m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		static void Broadcast(string message, object arg) {
			foreach (Component c in tracked.ToArray()) {
				if (!c.destroyed && ((Behaviour)c).isActiveAndEnabled) Send(c, message, arg, true);
			}
		}

		internal static void Guard(Action action) {
			try {
				action();
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		public static void Frame() {
			Stopwatch wait = Stopwatch.StartNew();
			while (!RealTime && (pendingAsync > 0 || !posted.IsEmpty) && wait.ElapsedMilliseconds < 10000) {
				if (posted.IsEmpty) Thread.Sleep(1);
				else break;
			}
			frameCount++;
			unscaledTime += FrameTime;
			deltaTime = FrameTime * timeScale;
			time += deltaTime;
			Action action;
			while (posted.TryDequeue(out action)) Guard(action);

			Component[] now = tracked.ToArray();
			foreach (Component c in now) {
				if (!c.started && !c.destroyed && ((Behaviour)c).isActiveAndEnabled) {
					c.started = true;
					Send(c, "Start");
				}
			}
			Guard(() => Physics2D.Step(deltaTime));
			foreach (Component c in now) {
				if (c.started && !c.destroyed && ((Behaviour)c).isActiveAndEnabled) Send(c, "Update");
			}
			foreach (Routine r in routines.ToArray()) r.Step();
			routines.RemoveAll(r => r.done);
			if (Tick != null) Guard(() => Tick(deltaTime, FrameTime));
			foreach (Component c in now) {
				if (c.started && !c.destroyed && ((Behaviour)c).isActiveAndEnabled) Send(c, "LateUpdate");
			}
			tracked.RemoveAll(c => c.destroyed);

			var due = destroys.Where(d => d.Value <= time).ToList();
			destroys.RemoveAll(d => d.Value <= time);
			foreach (var d in due) DestroyNow(d.Key);
			if (pendingLevel != null) {
				string level = pendingLevel;
				pendingLevel = null;
				foreach (GameObject go in SceneObjects()) {
					if (go.transform.parent == null && !go.persistent) DestroyNow(go);
				}
				loadedLevel = level;
				Action build;
				if (scenes.TryGetValue(level, out build)) Guard(build);
				else Debug.LogError("Scene '" + level + "' couldn't be loaded");
			}
		}

		// Frames for that many seconds, paced to real time unless RealTime is off.
		public static void Run(float seconds) {
			Stopwatch clock = Stopwatch.StartNew();
			int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
			for (int i = 1; i <= frames; i++) {
				Frame();
				int ahead = (int)(i * FrameTime * 1000 - clock.ElapsedMilliseconds);
				if (RealTime && ahead > 0) Thread.Sleep(ahead);
			}
		}

		// The app goes to the background for that long (no frames) and comes back.
		public static void Pause(float seconds) {
			Broadcast("OnApplicationPause", true);
			if (RealTime) Thread.Sleep((int)(seconds * 1000));
			unscaledTime += seconds;
			Broadcast("OnApplicationPause", false);
		}

		internal static void ScheduleDestroy(Object obj, float at) { destroys.Add(new KeyValuePair<Object, float>(obj, at)); }

		static void DestroyNow(Object obj) {
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null) {
				if (go.activeInHierarchy) go.Deactivate();
				foreach (GameObject g in go.Hierarchy().ToList()) {
					foreach (Component c in g.components) {
						if (c.awake) Send(c, "OnDestroy");
						c.destroyed = true;
					}
					g.destroyed = true;
					objectSet.Remove(g);
				}
				objects.RemoveAll(g => g.destroyed);
				go.transform.SetParentRaw(null);
			} else if (comp != null) {
				if (comp is Behaviour && ((Behaviour)comp).isActiveAndEnabled && comp.awake) Send(comp, "OnDisable");
				if (comp.awake) Send(comp, "OnDestroy");
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
			} else {
				obj.destroyed = true;
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Routine r = new Routine(owner, routine);
			r.Step();
			if (!r.done) routines.Add(r);
			return r.handle;
		}

		internal static void StopCoroutines(GameObject go) {
			foreach (Routine r in routines) {
				if (r.owner.gameObject == go) r.done = r.handle.done = true;
			}
		}

		// Everything goes: objects (kept ones too), coroutines, saved prefs; time starts again.
		public static void Reset() {
			foreach (GameObject go in SceneObjects()) {
				if (go.transform.parent == null) DestroyNow(go);
			}
			objects.Clear();
			objectSet.Clear();
			tracked.Clear();
			destroys.Clear();
			routines.Clear();
			while (posted.TryDequeue(out _)) { }
			pendingLevel = null;
			loadedLevel = "";
			time = unscaledTime = 0;
			timeScale = 1;
			ErrorCount = 0;
			PlayerPrefs.DeleteAll();
			if (Cleared != null) Cleared();
		}

		class Routine {
			internal MonoBehaviour owner;
			internal Coroutine handle = new Coroutine();
			internal bool done;
			Stack<IEnumerator> stack = new Stack<IEnumerator>();
			object waitingFor;
			float until;

			internal Routine(MonoBehaviour owner, IEnumerator routine) {
				this.owner = owner;
				stack.Push(routine);
			}

			bool Waiting() {
				if (waitingFor is WaitForSeconds) return time < until;
				if (waitingFor is WWW) return !((WWW)waitingFor).isDone;
				if (waitingFor is Coroutine) return !((Coroutine)waitingFor).done;
				return false;
			}

			internal void Step() {
				if (done) return;
				if (owner.destroyed || !owner.gameObject.activeInHierarchy) {
					done = handle.done = true;
					return;
				}
				if (Waiting()) return;
				waitingFor = null;
				while (stack.Count > 0) {
					IEnumerator top = stack.Peek();
					bool more;
					try {
						more = top.MoveNext();
					} catch (Exception e) {
						Debug.LogException(e);
						more = false;
						stack.Clear();
						break;
					}
					if (!more) {
						stack.Pop();
						continue;
					}
					if (top.Current is IEnumerator) {
						stack.Push((IEnumerator)top.Current);
						continue;
					}
					waitingFor = top.Current;
					if (waitingFor is WaitForSeconds) until = time + ((WaitForSeconds)waitingFor).seconds;
					return;
				}
				done = handle.done = true;
			}
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
