// Stand-in for DOTween (DG.Tweening), with its sprite and tk2d modules: tweens advanced by the
// engine's frame loop (Engine.Tick) - getter/setter and shortcut tweens, easing, delay, loops,
// relative values, sequences, callbacks, kill by target or id, real-time tweens. Its tween core
// (Tween, Tweener, Sequence, Easing) also runs the HOTween stand-in's tweens.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// A namespace the game only imports; it needs a type to exist in the assembly.
namespace DG.Tweening.Plugins.Options { static class Imported { } }

namespace DG.Tweening {
	public delegate T DOGetter<T>();
	public delegate void DOSetter<T>(T x);
	public delegate void TweenCallback();

	public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, InOutQuad, OutCubic, InOutCubic, InQuint, InExpo, OutExpo, OutCirc, OutElastic, InBack, OutBack, InOutBack, OutBounce }
	public enum LoopType { Yoyo, Incremental }
	public enum RotateMode { LocalAxisAdd }

	internal enum Loop { Restart, Yoyo, YoyoInverse, Incremental }

	// One tween: a delay, then loops of `duration` seconds each (-1: for ever).
	public abstract class Tween {
		public float timeScale = 1;
		internal object target, id;
		internal float delay, duration, waited, position;
		internal int loops = 1, shift;
		internal Loop loopType;
		internal bool relative, independent, paused, started, killed;
		internal string ease = "OutQuad";
		internal float amplitude, period;
		internal AnimationCurve curve;
		internal TweenCallback onComplete, onUpdate;
		internal List<Tween> list;

		internal abstract void Startup();
		internal abstract void Render(int loop, float t);

		internal bool Gone { get { return target is UnityEngine.Object o && o == null; } }
		internal float End { get { return duration * Math.Max(loops, 1); } }

		// The eased position in loop k at t (0..1) of it: 0 is the start value, 1 the end value.
		internal float Eased(int k, float t) {
			bool back = k % 2 == 1 && (loopType == Loop.Yoyo || loopType == Loop.YoyoInverse);
			if (back && loopType == Loop.Yoyo) t = 1 - t;
			float e = Curve(t);
			if (back && loopType == Loop.YoyoInverse) e = Curve(0) + Curve(1) - e;
			return loopType == Loop.Incremental ? e + k : e;
		}

		float Curve(float t) { return curve != null ? curve.Evaluate(t) : Easing.Evaluate(ease, t, amplitude, period); }

		// Moves the tween on by dt seconds; true when it has come to its end.
		internal bool Advance(float dt) {
			if (paused) return false;
			dt *= timeScale;
			if (waited < delay) {
				waited += dt;
				if (waited < delay) return false;
				dt = waited - delay;
			}
			return Seek(position + dt);
		}

		// Shows the tween at that time after its delay; true at the end of its last loop.
		internal bool Seek(float time) {
			if (!started) {
				started = true;
				Startup();
			}
			position = time;
			bool end = duration <= 0 || loops >= 0 && time >= duration * loops;
			int k = end ? Math.Max(loops, 1) - 1 : (int)(time / duration);
			Render(k, end ? 1 : time / duration - k);
			if (onUpdate != null) onUpdate();
			return end;
		}

		public void Goto(float to, bool andPlay = false) {
			waited = delay;
			Seek(to);
			paused = !andPlay;
		}

		public void Kill(bool complete = false) {
			if (killed) return;
			if (complete && loops >= 0 && Safe(() => Seek(End))) Complete();
			else Remove();
		}

		internal void Detach() {
			if (list != null) list.Remove(this);
			list = null;
		}

		void Remove() {
			killed = true;
			Detach();
		}

		void Complete() {
			Remove();
			if (onComplete != null) Safe(() => onComplete());
		}

		internal static bool Safe(Action action) {
			try {
				action();
				return true;
			} catch (Exception e) {
				Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
				return false;
			}
		}

		// Advances a library's tweens by the frame's (scaled, unscaled) time. Callbacks may start or
		// kill tweens meanwhile; a tween that throws is killed, one on a destroyed object too.
		internal static void Step(List<Tween> tweens, float scaled, float unscaled) {
			foreach (Tween t in tweens.ToArray()) {
				if (t.list != tweens) continue;
				bool end = false;
				if (t.Gone || !Safe(() => end = t.Advance(t.independent ? unscaled : scaled))) t.Remove();
				else if (end && !t.killed) t.Complete();
			}
		}
	}

	// A tween of values (one channel each): read at its start, then set every frame.
	public class Tweener : Tween {
		internal List<Channel> channels = new List<Channel>();

		internal Tweener(object target, float duration) {
			this.target = target;
			this.duration = duration;
		}

		internal Tweener Bind(Func<float[]> get, Action<float[]> set, float[] end, bool angles = false, Func<float, int, float> shape = null, bool relative = false) {
			channels.Add(new Channel { get = get, set = set, end = end, angles = angles, shape = shape, relative = relative });
			return this;
		}

		internal override void Startup() {
			foreach (Channel c in channels) c.Start(relative);
		}

		internal override void Render(int loop, float t) {
			float p = Eased(loop, t) + shift * Math.Max(loops, 1);
			foreach (Channel c in channels) c.Apply(p);
		}

		internal static float[] F(Vector3 v) { return new[] { v.x, v.y, v.z }; }
		internal static Vector3 V(float[] a) { return new Vector3(a[0], a[1], a[2]); }
		internal static float[] F(Color c) { return new[] { c.r, c.g, c.b, c.a }; }
		internal static Color C(float[] a) { return new Color(a[0], a[1], a[2], a[3]); }
	}

	// One value as its components: start + change * p, or start + change * shape(p, component) for
	// an oscillation around the start. Angles go the short way to an absolute end.
	internal class Channel {
		internal Func<float[]> get;
		internal Action<float[]> set;
		internal Func<float, int, float> shape;
		internal float[] end, start, change;
		internal bool relative, angles;

		internal void Start(bool tweenRelative) {
			bool rel = relative || tweenRelative;
			start = get();
			change = new float[start.Length];
			for (int i = 0; i < start.Length; i++) {
				if (angles && !rel) {
					float d = (end[i] - start[i]) % 360;
					start[i] = end[i] - (d > 180 ? d - 360 : d < -180 ? d + 360 : d);
				}
				change[i] = rel ? end[i] : end[i] - start[i];
			}
		}

		internal void Apply(float p) {
			float[] v = new float[start.Length];
			for (int i = 0; i < v.Length; i++) v[i] = start[i] + change[i] * (shape == null ? p : shape(p, i));
			set(v);
		}
	}

	// Tweens, intervals and callbacks one after the other.
	public sealed class Sequence : Tween {
		List<KeyValuePair<float, object>> items = new List<KeyValuePair<float, object>>();
		float last = -1;

		internal Sequence() { }

		public Sequence Append(Tween t) {
			t.Detach();
			items.Add(new KeyValuePair<float, object>(duration, t));
			duration += t.delay + t.End;
			return this;
		}

		public Sequence AppendInterval(float interval) {
			duration += interval;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback) {
			items.Add(new KeyValuePair<float, object>(duration, callback));
			return this;
		}

		internal override void Startup() { }

		// Plays every loop from the last one shown up to this one (Yoyo loops play as Restart).
		internal override void Render(int loop, float t) {
			int from = last < 0 || duration <= 0 ? loop : Math.Min((int)(last / duration), loop);
			for (int j = from; j <= loop && !killed; j++) Sweep(j, j < loop ? duration : t * duration);
			last = (loop + t) * duration;
		}

		void Sweep(int loop, float local) {
			foreach (var item in items) {
				if (item.Key > local || killed) break;
				Tween t = item.Value as Tween;
				if (t == null) {
					if (loop * duration + item.Key > last) ((TweenCallback)item.Value)();
				} else if (local - item.Key >= t.delay && !t.Gone) {
					t.shift = loopType == Loop.Incremental ? loop : 0;
					t.Seek(Math.Min(local - item.Key - t.delay, t.End));
				}
			}
		}
	}

	// The standard (Penner) easing curves by name ("InOutSine", "OutElastic", ...) on t in 0..1.
	// amplitude: the Back overshoot or the Elastic amplitude (0: the usual 1.70158, or 1); period:
	// the Elastic period as a part of the duration (0: 0.3).
	internal static class Easing {
		internal static float Evaluate(string name, float t, float amplitude, float period) {
			if (name == "Linear") return t;
			if (name.StartsWith("InOut")) {
				string curve = name.Substring(5);
				if (curve == "Back") amplitude = (amplitude == 0 ? 1.70158f : amplitude) * 1.525f;
				return t < 0.5f ? In(curve, 2 * t, amplitude, period) / 2 : 1 - In(curve, 2 - 2 * t, amplitude, period) / 2;
			}
			if (name.StartsWith("In")) return In(name.Substring(2), t, amplitude, period);
			return 1 - In(name.Substring(3), 1 - t, amplitude, period);
		}

		static float In(string curve, float t, float a, float p) {
			switch (curve) {
			case "Sine": return 1 - (float)Math.Cos(t * Math.PI / 2);
			case "Quad": return t * t;
			case "Cubic": return t * t * t;
			case "Quart": return t * t * t * t;
			case "Quint": return t * t * t * t * t;
			case "Expo": return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
			case "Circ": return 1 - (float)Math.Sqrt(1 - t * t);
			case "Back": if (a == 0) a = 1.70158f; return t * t * ((a + 1) * t - a);
			case "Elastic": return 1 - ElasticOut(1 - t, a, p);
			case "Bounce": return 1 - BounceOut(1 - t);
			}
			throw new ArgumentException("Unknown ease " + curve);
		}

		static float ElasticOut(float t, float a, float p) {
			if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
			if (p == 0) p = 0.3f;
			double s = a < 1 ? p / 4 : p / (2 * Math.PI) * Math.Asin(1 / a);
			return Math.Max(a, 1) * (float)(Math.Pow(2, -10 * t) * Math.Sin((t - s) * 2 * Math.PI / p)) + 1;
		}

		static float BounceOut(float t) {
			const float k = 7.5625f, d = 2.75f;
			if (t < 1 / d) return k * t * t;
			if (t < 2 / d) return k * (t -= 1.5f / d) * t + 0.75f;
			if (t < 2.5f / d) return k * (t -= 2.25f / d) * t + 0.9375f;
			return k * (t -= 2.625f / d) * t + 0.984375f;
		}
	}

	public static class DOTween {
		static List<Tween> active = new List<Tween>();

		static DOTween() {
			Engine.Tick += (scaled, unscaled) => Tween.Step(active, scaled, unscaled);
			Engine.Cleared += active.Clear;
		}

		internal static T Add<T>(T t) where T : Tween {
			t.list = active;
			active.Add(t);
			return t;
		}

		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) {
			return Add(new Tweener(null, duration).Bind(() => new float[] { getter() }, v => setter(Mathf.RoundToInt(v[0])), new float[] { endValue }));
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
			return Add(new Tweener(null, duration).Bind(() => new[] { getter() }, v => setter(v[0]), new[] { endValue }));
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) {
			return Add(new Tweener(null, duration).Bind(() => Tweener.F(getter()), v => setter(Tweener.C(v)), Tweener.F(endValue)));
		}

		public static Sequence Sequence() { return Add(new Sequence()); }

		// Kills the tweens whose target or id that is; `complete` puts them at their end first.
		public static int Kill(object targetOrId, bool complete = false) {
			int n = 0;
			foreach (Tween t in active.ToArray()) {
				if (ReferenceEquals(t.target, targetOrId) || t.id != null && t.id.Equals(targetOrId)) {
					t.Kill(complete);
					n++;
				}
			}
			return n;
		}

		public static List<Tween> TweensByTarget(object target) {
			List<Tween> found = active.FindAll(t => ReferenceEquals(t.target, target));
			return found.Count == 0 ? null : found;
		}

		internal static int Pause(object target, bool paused) {
			List<Tween> found = active.FindAll(t => ReferenceEquals(t.target, target));
			foreach (Tween t in found) t.paused = paused;
			return found.Count;
		}
	}

	public static class TweenSettingsExtensions {
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { return t.SetEase(ease, 0, 0); }
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { return t.SetEase(ease, overshoot, 0); }
		public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween {
			t.ease = ease.ToString();
			t.amplitude = amplitude;
			t.period = period;
			t.curve = null;
			return t;
		}
		public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween { t.curve = curve; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
			t.loops = loops;
			t.loopType = loopType == LoopType.Yoyo ? Loop.Yoyo : Loop.Incremental;
			return t;
		}
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
		// true: runs on real time, on while Time.timeScale is 0.
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
		public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T Play<T>(this T t) where T : Tween { t.paused = false; return t; }
	}

	// Shortcut tweens: their target is the component they are called on.
	public static class ShortcutExtensions {
		static Tweener Do(Component target, float duration, Func<float[]> get, Action<float[]> set, float[] end, bool angles = false) {
			return DOTween.Add(new Tweener(target, duration).Bind(get, set, end, angles));
		}

		static Tweener V3(Component target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end) {
			return Do(target, duration, () => Tweener.F(get()), v => set(Tweener.V(v)), Tweener.F(end));
		}

		// The snapping flag (always false in the game) is not carried out.
		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) {
			return V3(t, duration, () => t.position, v => t.position = v, endValue);
		}
		public static Tweener DOMoveX(this Transform t, float endValue, float duration) {
			return Do(t, duration, () => new[] { t.position.x }, v => t.position = new Vector3(v[0], t.position.y, t.position.z), new[] { endValue });
		}
		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) {
			return V3(t, duration, () => t.localPosition, v => t.localPosition = v, endValue);
		}
		public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration) {
			return Do(t, duration, () => new[] { t.localPosition.x }, v => t.localPosition = new Vector3(v[0], t.localPosition.y, t.localPosition.z), new[] { endValue });
		}
		public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) {
			return Do(t, duration, () => new[] { t.localPosition.y }, v => t.localPosition = new Vector3(t.localPosition.x, v[0], t.localPosition.z), new[] { endValue });
		}
		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) {
			return V3(t, duration, () => t.localScale, v => t.localScale = v, endValue);
		}
		public static Tweener DOScale(this Transform t, float endValue, float duration) { return t.DOScale(Vector3.one * endValue, duration); }
		public static Tweener DOScaleX(this Transform t, float endValue, float duration) {
			return Do(t, duration, () => new[] { t.localScale.x }, v => t.localScale = new Vector3(v[0], t.localScale.y, t.localScale.z), new[] { endValue });
		}
		public static Tweener DOScaleY(this Transform t, float endValue, float duration) {
			return Do(t, duration, () => new[] { t.localScale.y }, v => t.localScale = new Vector3(t.localScale.x, v[0], t.localScale.z), new[] { endValue });
		}
		public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) {
			return Do(t, duration, () => Tweener.F(t.eulerAngles), v => t.eulerAngles = Tweener.V(v), Tweener.F(endValue), true);
		}
		// Turns by endValue (Euler angles) about the transform's own axes.
		public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode) {
			Quaternion from = Quaternion.identity;
			return Do(t, duration, () => { from = t.localRotation; return new float[3]; }, v => t.localRotation = from * Quaternion.Euler(Tweener.V(v)), Tweener.F(endValue));
		}
		public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration) {
			return Do(t, duration, () => Tweener.F(t.localEulerAngles), v => t.localEulerAngles = Tweener.V(v), Tweener.F(endValue), true);
		}

		// Oscillations: a path through points (factors of the change for each component) evenly
		// spread over the tween, from the start back to it.
		static Tweener Swing(Component target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 change, Vector3[] points) {
			Tweener tw = new Tweener(target, duration) { ease = "Linear" };
			tw.Bind(() => Tweener.F(get()), v => set(Tweener.V(v)), Tweener.F(change), false, (p, i) => {
				float x = Mathf.Clamp01(p) * (points.Length - 1);
				int k = Math.Min((int)x, points.Length - 2);
				return Mathf.Lerp(Tweener.F(points[k])[i], Tweener.F(points[k + 1])[i], x - k);
			}, true);
			return DOTween.Add(tw);
		}

		// A kick by `punch`, then `vibrato` swings back and forth fading out; elasticity (0..1) is
		// how far they go past the start.
		static Tweener Punch(Transform t, Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity) {
			Vector3[] points = new Vector3[vibrato + 2];
			for (int j = 1; j <= vibrato; j++) points[j] = Vector3.one * ((j % 2 == 1 ? 1 : -Mathf.Clamp01(elasticity)) * (1 - (j - 1f) / vibrato));
			return Swing(t, duration, get, set, punch, points);
		}
		public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity) {
			return Punch(t, () => t.localPosition, v => t.localPosition = v, punch, duration, vibrato, elasticity);
		}
		public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity) {
			return Punch(t, () => t.localScale, v => t.localScale = v, punch, duration, vibrato, elasticity);
		}
		public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity) {
			return Punch(t, () => t.localEulerAngles, v => t.localEulerAngles = v, punch, duration, vibrato, elasticity);
		}

		// Shakes the camera in its plane: `vibrato` moves fading out, each turned back by up to
		// `randomness` degrees.
		public static Tweener DOShakePosition(this Camera camera, float duration, float strength, int vibrato, float randomness) {
			Transform t = camera.transform;
			Vector3[] points = new Vector3[vibrato + 2];
			float angle = UnityEngine.Random.Range(0f, 360f);
			for (int j = 1; j <= vibrato; j++, angle += 180 + UnityEngine.Random.Range(-randomness, randomness)) {
				points[j] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * (1 - (j - 1f) / vibrato);
			}
			return Swing(camera, duration, () => t.localPosition, v => t.localPosition = v, new Vector3(strength, strength), points);
		}

		public static Tweener DOColor(this SpriteRenderer s, Color endValue, float duration) {
			return Do(s, duration, () => Tweener.F(s.color), v => s.color = Tweener.C(v), Tweener.F(endValue));
		}
		public static Tweener DOColor(this tk2dBaseSprite s, Color endValue, float duration) {
			return Do(s, duration, () => Tweener.F(s.color), v => s.color = Tweener.C(v), Tweener.F(endValue));
		}
		public static Tweener DOColor(this tk2dTextMesh s, Color endValue, float duration) {
			return Do(s, duration, () => Tweener.F(s.color), v => s.color = Tweener.C(v), Tweener.F(endValue));
		}

		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
		public static int DOPause(this Component target) { return DOTween.Pause(target, true); }
		public static int DOPlay(this Component target) { return DOTween.Pause(target, false); }
	}
}
