// Stand-in for HOTween (Holoville.HOTween): tweens of a target's fields and properties found by
// name (Vector3, float, int, Color; rotations by Euler angles or a Quaternion; one axis through
// PlugVector3X/Y), shakes and punches, sequences, kill by target. They run on the DOTween
// stand-in's tween core, in a list of their own, advanced by the engine's frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

// Namespaces the game only imports; each needs a type to exist in the assembly.
namespace Holoville.HOTween.Core.Easing { static class Imported { } }
namespace Holoville.HOTween.Plugins.Core { static class Imported { } }

namespace Holoville.HOTween.Core {
	public class TweenDelegate {
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}
}

namespace Holoville.HOTween.Plugins {
	public class PlugVector3X {
		internal float value;
		internal bool relative;
		public PlugVector3X(float endValue, bool isRelative = false) { value = endValue; relative = isRelative; }
	}

	public class PlugVector3Y {
		internal float value;
		internal bool relative;
		public PlugVector3Y(float endValue, bool isRelative = false) { value = endValue; relative = isRelative; }
	}
}

namespace Holoville.HOTween {
	public enum EaseType { Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseOutQuad, EaseInCubic, EaseOutCubic, EaseInOutCubic, EaseOutQuart, EaseOutQuint, EaseInExpo, EaseOutExpo, EaseInOutExpo, EaseOutElastic, EaseInBack, EaseOutBack, EaseInOutBack }
	/// <summary>
	/// Real HOTween's LoopType also has Restart; this stub has no Restart, and Loops treats any
	/// value other than Yoyo and YoyoInverse as Incremental.
	/// </summary>
	public enum LoopType { Yoyo, YoyoInverse, Incremental }
	/// <summary>
	/// Real HOTween's UpdateType also has Update, LateUpdate and FixedUpdate; this stub defines
	/// only TimeScaleIndependentUpdate.
	/// </summary>
	public enum UpdateType { TimeScaleIndependentUpdate }

	public class TweenEvent {
		public object[] parms { get; private set; }
		internal TweenEvent(object[] parms) { this.parms = parms; }
	}

	public class Tweener {
		internal DG.Tweening.Tweener core;
		internal Tweener(DG.Tweening.Tweener core) { this.core = core; }
	}

	// Played from Play() on.
	public class Sequence {
		DG.Tweening.Sequence core = new DG.Tweening.Sequence();

		/// <summary>
		/// Append and AppendInterval return nothing in this stub, while in real HOTween they return
		/// the sequence's new duration.
		/// </summary>
		public void Append(Tweener tween) { core.Append(tween.core); }
		public void AppendInterval(float duration) { core.AppendInterval(duration); }
		public void AppendCallback(TweenDelegate.TweenCallback callback) { core.AppendCallback(callback.Invoke); }

		public void Play() {
			if (core.list == null && !core.killed) HOTween.Add(core);
			core.paused = false;
		}

		public void Kill() { core.Kill(); }
	}

	public class TweenParms {
		List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		List<bool> relative = new List<bool>();
		string ease = "OutQuad";
		float amplitude, period, delay;
		AnimationCurve curve;
		int loops = 1;
		DG.Tweening.Loop loopType;
		bool independent;
		DG.Tweening.TweenCallback onComplete, onUpdate;

		public TweenParms Prop(string propName, object endValOrPlugin) { return Prop(propName, endValOrPlugin, false); }
		public TweenParms Prop(string propName, object endValOrPlugin, bool isRelative) {
			props.Add(new KeyValuePair<string, object>(propName, endValOrPlugin));
			relative.Add(isRelative);
			return this;
		}

		public TweenParms Ease(EaseType easeType) { return Ease(easeType, 0, 0); }
		public TweenParms Ease(EaseType easeType, float overshoot) { return Ease(easeType, overshoot, 0); }
		public TweenParms Ease(EaseType easeType, float amplitude, float period) {
			ease = easeType.ToString().Replace("Ease", "");
			this.amplitude = amplitude;
			this.period = period;
			curve = null;
			return this;
		}
		public TweenParms Ease(AnimationCurve animationCurve) { curve = animationCurve; return this; }

		public TweenParms Delay(float delay) { this.delay = delay; return this; }

		public TweenParms Loops(int loops, LoopType loopType) {
			this.loops = loops;
			this.loopType = loopType == LoopType.Yoyo ? DG.Tweening.Loop.Yoyo : loopType == LoopType.YoyoInverse ? DG.Tweening.Loop.YoyoInverse : DG.Tweening.Loop.Incremental;
			return this;
		}

		// TimeScaleIndependentUpdate: runs on real time, on while Time.timeScale is 0.
		public TweenParms UpdateType(UpdateType updateType) {
			independent = updateType == Holoville.HOTween.UpdateType.TimeScaleIndependentUpdate;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback function) { onComplete = function.Invoke; return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms function, params object[] funcParms) {
			onComplete = () => function(new TweenEvent(funcParms));
			return this;
		}
		public TweenParms OnUpdate(TweenDelegate.TweenCallback function) { onUpdate = function.Invoke; return this; }

		// A tween of the props; a shape makes it swing about the start instead (with no ease).
		internal DG.Tweening.Tweener Make(object target, float duration, Func<float, int, float> shape) {
			var t = new DG.Tweening.Tweener(target, duration) {
				ease = shape == null ? ease : "Linear", amplitude = amplitude, period = period, curve = shape == null ? curve : null,
				delay = delay, loops = loops, loopType = loopType, independent = independent, onComplete = onComplete, onUpdate = onUpdate
			};
			for (int i = 0; i < props.Count; i++) Bind(t, target, props[i].Key, props[i].Value, relative[i], shape);
			return t;
		}

		static void Bind(DG.Tweening.Tweener t, object target, string name, object end, bool rel, Func<float, int, float> shape) {
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			PropertyInfo pi = target.GetType().GetProperty(name, flags);
			FieldInfo fi = pi == null ? target.GetType().GetField(name, flags) : null;
			Type type = pi != null ? pi.PropertyType : fi != null ? fi.FieldType : null;
			Func<object> get = () => pi != null ? pi.GetValue(target) : fi.GetValue(target);
			Action<object> set = v => {
				if (pi != null) pi.SetValue(target, v);
				else fi.SetValue(target, v);
			};
			int axis = end is PlugVector3X ? 0 : end is PlugVector3Y ? 1 : -1;
			if (axis >= 0) {
				rel |= axis == 0 ? ((PlugVector3X)end).relative : ((PlugVector3Y)end).relative;
				end = axis == 0 ? ((PlugVector3X)end).value : ((PlugVector3Y)end).value;
			}
			if (type == typeof(Vector3) && axis >= 0) {
				t.Bind(() => new[] { F((Vector3)get())[axis] }, v => {
					float[] a = F((Vector3)get());
					a[axis] = v[0];
					set(V(a));
				}, new[] { (float)end }, false, shape, rel);
			} else if (type == typeof(Vector3)) {
				t.Bind(() => F((Vector3)get()), v => set(V(v)), F((Vector3)end), false, shape, rel);
			} else if (type == typeof(float)) {
				t.Bind(() => new[] { (float)get() }, v => set(v[0]), new[] { Convert.ToSingle(end) }, false, shape, rel);
			} else if (type == typeof(int)) {
				t.Bind(() => new float[] { (int)get() }, v => set(Mathf.RoundToInt(v[0])), new[] { Convert.ToSingle(end) }, false, shape, rel);
			} else if (type == typeof(Color)) {
				t.Bind(() => DG.Tweening.Tweener.F((Color)get()), v => set(DG.Tweening.Tweener.C(v)), DG.Tweening.Tweener.F((Color)end), false, shape, rel);
			} else if (type == typeof(Quaternion)) {
				Vector3 euler = end is Quaternion ? ((Quaternion)end).eulerAngles : (Vector3)end;
				t.Bind(() => F(((Quaternion)get()).eulerAngles), v => set(Quaternion.Euler(V(v))), F(euler), true, shape, rel);
			} else {
				// Real HOTween has plugins for more types, such as Vector2, Rect and string. In
				// this stub, any other member type, or a name with no matching field or property,
				// only logs this warning, and that prop is not tweened.
				Debug.LogWarning("HOTween: " + target + " has no Vector3, float, int, Color or rotation named " + name);
			}
		}

		static float[] F(Vector3 v) { return DG.Tweening.Tweener.F(v); }
		static Vector3 V(float[] a) { return DG.Tweening.Tweener.V(a); }
	}

	public static class HOTween {
		static List<DG.Tweening.Tween> active = new List<DG.Tweening.Tween>();

		static HOTween() {
			Engine.Tick += (scaled, unscaled) => DG.Tweening.Tween.Step(active, scaled, unscaled);
			Engine.Cleared += active.Clear;
		}

		internal static void Add(DG.Tweening.Tween t) {
			t.list = active;
			active.Add(t);
		}

		static Tweener Start(object target, float duration, TweenParms parms, Func<float, int, float> shape) {
			DG.Tweening.Tweener t = parms.Make(target, duration, shape);
			Add(t);
			return new Tweener(t);
		}

		public static Tweener To(object target, float duration, TweenParms parms) { return Start(target, duration, parms, null); }

		// Both swing about the start in elastic swings of `period` (a part of the duration) that
		// fade out back to it. Their reach is the prop's end value less the start (the value itself
		// when relative) times the amplitude (at least 1). A shake starts out there, a punch at the start.
		public static Tweener Shake(object target, float duration, TweenParms parms, float amplitude, float period) {
			return Start(target, duration, parms, Swing(amplitude, period, Math.Cos));
		}

		public static Tweener Punch(object target, float duration, TweenParms parms, float amplitude, float period) {
			return Start(target, duration, parms, Swing(amplitude, period, Math.Sin));
		}

		static Func<float, int, float> Swing(float amplitude, float period, Func<double, double> wave) {
			float a = Math.Max(amplitude, 1), p = period > 0 ? period : 0.3f;
			return (t, i) => t >= 1 ? 0 : a * (float)(Math.Pow(2, -10 * t) * wave(2 * Math.PI * t / p));
		}

		public static int Kill() { return Kill(t => true); }
		public static int Kill(object target) { return Kill(t => ReferenceEquals(t.target, target)); }

		static int Kill(Predicate<DG.Tweening.Tween> match) {
			List<DG.Tweening.Tween> found = active.FindAll(match);
			foreach (DG.Tweening.Tween t in found) t.Kill();
			return found.Count;
		}

		public static bool IsTweening(object target) { return active.Exists(t => ReferenceEquals(t.target, target) && !t.paused); }
	}
}
