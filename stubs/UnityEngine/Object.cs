// Stand-in for the engine's (UnityEngine) object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour. Components get the engine's messages by reflection (see Engine.cs); prefabs and
// art are blank placeholders that make up what their callers ask for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool IsNull(Object o) { return o is null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static Object Instantiate(Object original) {
			if (original is Component) {
				return ((GameObject)Instantiate(((Component)original).gameObject)).GetComponent(original.GetType());
			}
			if (!(original is GameObject)) return (Object)Activator.CreateInstance(original.GetType());
			var map = new Dictionary<Object, Object>();
			var copies = new List<Component>();
			GameObject copy = Clone((GameObject)original, null, map, copies);
			// References inside the copied hierarchy point at the copies, as the engine does.
			foreach (Component c in copies) {
				foreach (FieldInfo f in Serialization.Fields(c.GetType())) {
					object v = f.GetValue(map.First(p => p.Value == (Object)c).Key);
					Object o = v as Object;
					if (v is IList && !(v is Array)) {
						// The copy gets its own list, its references into the hierarchy pointing at
						// the copies.
						IList list = (IList)Activator.CreateInstance(v.GetType());
						foreach (object e in (IList)v) list.Add(e is Object && map.ContainsKey((Object)e) ? map[(Object)e] : e);
						v = list;
					}
					f.SetValue(c, o is not null && map.ContainsKey(o) ? map[o] : v);
				}
			}
			copy.Enter();
			return copy;
		}

		static GameObject Clone(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> copies) {
			GameObject copy = new GameObject(parent == null ? src.name + "(Clone)" : src.name, parent, false);
			copy.placeholderDepth = src.placeholderDepth;
			copy.layer = src.layer;
			copy.tag = src.tag;
			copy.activeSelf = src.activeSelf;
			copy.transform.localPosition = src.transform.localPosition;
			copy.transform.localRotation = src.transform.localRotation;
			copy.transform.localScale = src.transform.localScale;
			map[src] = copy;
			map[src.transform] = copy.transform;
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.Attach(copy);
				map[c] = cc;
				copies.Add(cc);
			}
			foreach (Transform child in src.transform.children) {
				Clone(child.gameObject, copy.transform, map, copies);
			}
			return copy;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float t) {
			if (obj != null) Engine.ScheduleDestroy(obj, Time.time + t);
		}

		public static void DontDestroyOnLoad(Object obj) {
			GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
			if (go != null) go.transform.root.gameObject.persistent = true;
		}

		public static Object[] FindObjectsOfType(Type type) {
			var found = Engine.SceneObjects().SelectMany(go => go.components).Where(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).ToArray();
			Array result = Array.CreateInstance(type, found.Length);
			Array.Copy(found, result, found.Length);
			return (Object[])result;
		}
	}

	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool activeSelf_ = true;
		internal bool inScene, woke;
		internal bool persistent;
		internal int placeholderDepth = -1;
		public int layer;
		public string tag = "Untagged";
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null, false) { Enter(); }

		internal GameObject(string name, Transform parent, bool asset) {
			this.name = name;
			transform = new Transform();
			transform.Attach(this);
			if (parent != null) transform.SetParentRaw(parent);
		}

		internal bool placeholder { get { return placeholderDepth >= 0; } }
		public GameObject gameObject { get { return this; } }

		// Puts a new root hierarchy into the scene; its components wake up if it is active.
		internal void Enter() {
			foreach (GameObject go in Hierarchy()) { go.inScene = true; Engine.Add(go); }
			if (activeInHierarchy) Activate();
		}

		internal IEnumerable<GameObject> Hierarchy() {
			yield return this;
			foreach (Transform c in transform.children.ToArray()) {
				foreach (GameObject g in c.gameObject.Hierarchy()) yield return g;
			}
		}

		public bool activeSelf { get { return activeSelf_; } internal set { activeSelf_ = value; } }
		public bool activeInHierarchy {
			get { return inScene && !destroyed && activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if (value == activeSelf_) return;
			bool was = activeInHierarchy;
			activeSelf_ = value;
			if (!was && activeInHierarchy) Activate();
			else if (was && !activeInHierarchy) Deactivate();
		}

		internal void Activate() {
			woke = true;
			foreach (Component c in components.ToArray()) c.Wake();
			foreach (Transform t in transform.children.ToArray()) {
				if (t.gameObject.activeSelf_) t.gameObject.Activate();
			}
		}

		internal void Deactivate() {
			foreach (Component c in components.ToArray()) {
				if (c is Behaviour && ((Behaviour)c).enabled && c.awake) Engine.Send(c, "OnDisable");
			}
			foreach (Transform t in transform.children.ToArray()) {
				if (t.gameObject.activeSelf_) t.gameObject.Deactivate();
			}
			Engine.StopCoroutines(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			Serialization.Defaults(c);
			c.Attach(this);
			if (placeholder) Serialization.FillPlaceholders(c, placeholderDepth);
			if (activeInHierarchy) c.Wake();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c)) return c;
			}
			return MakeUp(type);
		}

		// A placeholder lacks nothing that it is asked for. One made up on an object switched off
		// since it woke stands for a prefab's own, which woke with it.
		Component MakeUp(Type type) {
			if (!placeholder || destroyed) return null;
			Type concrete = Serialization.Concrete(type);
			Component c = concrete == null ? null : AddComponent(concrete);
			if (c != null && woke && !c.awake) c.Wake();
			return c;
		}

		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		// One asked for in a placeholder's children is made up on a child named after its type.
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) {
			T[] all = Found<T>(includeInactive);
			if (all.Length > 0 || !placeholder || Serialization.Concrete(typeof(T)) == null) return all.Length > 0 ? all[0] : default(T);
			return (T)(object)transform.Find(typeof(T).Name).gameObject.MakeUp(typeof(T));
		}

		// Only the engine's and the libraries' own kinds are made up here (a text mesh for a
		// badge, a collider to switch off): whether the game's own behaviours are there is the
		// game's question.
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			T[] all = Found<T>(includeInactive);
			if (all.Length == 0 && typeof(T).Assembly == typeof(GameObject).Assembly && MakeUp(typeof(T)) != null) all = Found<T>(true);
			return all;
		}

		T[] Found<T>(bool includeInactive) {
			return Hierarchy().Where(g => includeInactive || g.activeInHierarchy || !inScene)
				.SelectMany(g => g.components).OfType<T>().ToArray();
		}

		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parent) {
				foreach (Component c in t.gameObject.components) {
					if (c is T) return (T)(object)c;
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName, object value) {
			foreach (Component c in components.ToArray()) {
				if (c is MonoBehaviour) Engine.Send(c, methodName, value, true);
			}
		}

		// A name, or a path from a root ("Sky/DaySky"). A scene object that is not there at all is
		// made up as a placeholder; below one that is there, a child is made up only as its
		// placeholder parent makes it up.
		public static GameObject Find(string name) {
			string[] parts = name.TrimStart('/').Split('/');
			GameObject root = Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == parts[0] && (parts.Length == 1 || g.transform.parent == null));
			if (root == null) {
				root = new GameObject(parts[0], null, false);
				root.placeholderDepth = 0;
				root.Enter();
			}
			Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
			return t == null ? null : t.gameObject;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; private set; }
		internal bool awake, started;

		internal void Attach(GameObject go) {
			gameObject = go;
			go.components.Add(this);
		}

		internal void Wake() {
			if (!awake) {
				awake = true;
				Engine.Track(this);
				Engine.Send(this, "Awake");
				if (destroyed || !gameObject.activeInHierarchy) return;
			}
			if (this is Behaviour && ((Behaviour)this).enabled) Engine.Send(this, "OnEnable");
		}

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
	}

	public class Behaviour : Component {
		[SerializeField] bool enabledSelf = true;
		public bool enabled {
			get { return enabledSelf; }
			set {
				if (value == enabledSelf) return;
				enabledSelf = value;
				if (awake && gameObject.activeInHierarchy) Engine.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return enabledSelf && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
	}

	// What the engine's serializer does for a component's fields: lists, arrays, serializable
	// classes and curves are never null; on a placeholder, the references a prefab would hold (the
	// fields no code of the game assigns) are filled with blank placeholder children.
	static class Serialization {
		const int MaxDepth = 6;
		static Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		static Dictionary<Module, HashSet<int>> assigned = new Dictionary<Module, HashSet<int>>();
		static Dictionary<string, HashSet<Type>> givenNames = new Dictionary<string, HashSet<Type>>();
		static int assembliesSeen;

		internal static FieldInfo[] Fields(Type type) {
			FieldInfo[] result;
			if (!fields.TryGetValue(type, out result)) {
				var list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Component); t = t.BaseType) {
					list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly
							&& !typeof(Delegate).IsAssignableFrom(f.FieldType)));
				}
				fields[type] = result = list.ToArray();
			}
			return result;
		}

		internal static void Defaults(Component c) {
			foreach (FieldInfo f in Fields(c.GetType())) {
				if (f.GetValue(c) != null) continue;
				Type t = f.FieldType;
				if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
				else if (t == typeof(AnimationCurve) || (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && t.GetConstructor(Type.EmptyTypes) != null)) {
					f.SetValue(c, Activator.CreateInstance(t));
				}
			}
		}

		internal static void FillPlaceholders(Component c, int depth) {
			if (depth >= MaxDepth) return;
			foreach (FieldInfo f in Fields(c.GetType())) {
				if (!typeof(Object).IsAssignableFrom(f.FieldType) || (Object)f.GetValue(c) != null || Assigned(f)) continue;
				if (typeof(GameObject) == f.FieldType || typeof(Component).IsAssignableFrom(f.FieldType)) {
					GameObject child = c.transform.Find(f.Name).gameObject;
					f.SetValue(c, f.FieldType == typeof(GameObject) ? child : child.GetComponent(f.FieldType));
				} else if (!f.FieldType.IsAbstract) {
					f.SetValue(c, Activator.CreateInstance(f.FieldType));
				}
			}
		}

		// Whether any method (not a constructor) of the field's assembly stores into it.
		static bool Assigned(FieldInfo f) {
			Scan(f.Module);
			return assigned[f.Module].Contains(f.MetadataToken);
		}

		// Whether the class of the game that is looking for the child names objects so itself
		// (obj.name = "Badge"): then it makes them, and a missing one is missing.
		internal static bool GivenName(string name) {
			Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
			if (loaded.Length != assembliesSeen) {
				assembliesSeen = loaded.Length;
				foreach (Assembly a in loaded) {
					if (a.GetReferencedAssemblies().Any(r => r.Name == typeof(Object).Assembly.GetName().Name)) Scan(a.ManifestModule);
				}
			}
			if (!givenNames.ContainsKey(name)) return false;
			MethodBase caller = new System.Diagnostics.StackTrace().GetFrames().Select(f => f.GetMethod())
				.FirstOrDefault(m => m != null && m.DeclaringType != null && m.DeclaringType.Assembly != typeof(Object).Assembly);
			return caller != null && givenNames[name].Contains(Outermost(caller.DeclaringType));
		}

		static Type Outermost(Type t) { return t.DeclaringType == null ? t : Outermost(t.DeclaringType); }

		// Reads the code of a module once: the fields it stores into (stfld) and the names it
		// gives objects (ldstr followed by a call of Object.name's setter).
		static void Scan(Module m) {
			if (assigned.ContainsKey(m)) return;
			HashSet<int> set = new HashSet<int>();
			MethodInfo setName = typeof(Object).GetProperty("name").GetSetMethod();
			foreach (Type t in m.GetTypes()) {
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					byte[] il = mi.GetMethodBody() == null ? null : mi.GetMethodBody().GetILAsByteArray();
					for (int i = 0; il != null && i + 4 < il.Length; i++) {
						if (il[i] == 0x7D) set.Add(BitConverter.ToInt32(il, i + 1));
						if (il[i] != 0x72 || i + 9 >= il.Length || (il[i + 5] != 0x6F && il[i + 5] != 0x28)) continue;
						try {
							if (m.ResolveMethod(BitConverter.ToInt32(il, i + 6)) != setName) continue;
							string given = m.ResolveString(BitConverter.ToInt32(il, i + 1));
							if (!givenNames.ContainsKey(given)) givenNames[given] = new HashSet<Type>();
							givenNames[given].Add(Outermost(t));
						} catch (ArgumentException) {
						}
					}
				}
			}
			assigned[m] = set;
		}

		// An abstract type is made up as its first concrete kind (Renderer as MeshRenderer).
		internal static Type Concrete(Type type) {
			if (!typeof(Component).IsAssignableFrom(type) || type == typeof(Transform)) return null;
			return type.IsAbstract ? type.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && type.IsAssignableFrom(t)) : type;
		}
	}
}
