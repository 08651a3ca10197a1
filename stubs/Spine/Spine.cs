// Stand-in for the Spine runtime (spine-csharp, spine-unity): a skeleton with no art whose skins are
// found by name; animation tracks play each clip for a fixed time and then raise their Complete
// event, looping clips once per loop.
using System.Collections.Generic;
using UnityEngine;

namespace Spine {
	public class Skin {
		public string name;
		public Skin(string name) { this.name = name; }
		public Skin Clone() { return new Skin(name); }
		public void CombineWith(Skin other, string slotNames) { name = name + "+" + other.name; }
	}

	public class SkeletonData {
		/// <summary>
		/// Any non-null name gives a new skin here, unlike Spine, which gives null when the data
		/// has no skin of that name.
		/// </summary>
		public Skin FindSkin(string name) { return name == null ? null : new Skin(name); }
	}

	public class Skeleton {
		public float r = 1, g = 1, b = 1, a = 1;
		public Skin Skin { get; private set; }
		public void SetSkin(Skin skin) { Skin = skin; }
		/// <summary>
		/// Any name becomes a skin here; Spine throws when the data has no skin of that name.
		/// </summary>
		public void SetSkin(string skinName) { Skin = new Skin(skinName); }
		/// <summary>
		/// The body is empty, while Spine puts bones and slots back to their setup pose.
		/// </summary>
		public void SetToSetupPose() { }
	}

	public class TrackEntry {
		public string name;
		internal bool loop;
		internal float delay;
		internal float played;
		internal int loops;
		public event AnimationState.CompleteDelegate Complete;
		internal void RaiseComplete(AnimationState state, int track) { if (Complete != null) Complete(state, track, loops); }
	}

	public class AnimationState {
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
		internal const float ClipLength = 1f;
		Dictionary<int, List<TrackEntry>> tracks = new Dictionary<int, List<TrackEntry>>();

		List<TrackEntry> Track(int index) {
			if (!tracks.ContainsKey(index)) tracks[index] = new List<TrackEntry>();
			return tracks[index];
		}

		/// <summary>
		/// Any animation name is taken here; Spine throws when the data has no such animation.
		/// </summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
			Track(trackIndex).Clear();
			return AddAnimation(trackIndex, animationName, loop, 0);
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay) {
			TrackEntry entry = new TrackEntry { name = animationName, loop = loop, delay = delay };
			Track(trackIndex).Add(entry);
			return entry;
		}

		internal string Current(int trackIndex) { return Track(trackIndex).Count > 0 ? Track(trackIndex)[0].name : null; }

		// A clip ends after its length; a looping one goes on unless another is queued behind it.
		internal void Update(float deltaTime) {
			foreach (var pair in new List<KeyValuePair<int, List<TrackEntry>>>(tracks)) {
				if (pair.Value.Count == 0) continue;
				TrackEntry entry = pair.Value[0];
				entry.played += deltaTime;
				if (entry.played < ClipLength + entry.delay) continue;
				entry.loops++;
				entry.played = 0;
				entry.delay = 0;
				if (!entry.loop || pair.Value.Count > 1) pair.Value.Remove(entry);
				entry.RaiseComplete(this, pair.Key);
			}
		}
	}
}

namespace Spine.Unity {
	public class SkeletonDataAsset : Object {
		SkeletonData data = new SkeletonData();
		public SkeletonData GetSkeletonData(bool quiet) { return data; }
	}

	public class SkeletonRenderer : MonoBehaviour {
		public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();
		public Skeleton skeleton { get; } = new Skeleton();
	}

	public class SkeletonAnimation : SkeletonRenderer {
		public AnimationState state { get; } = new AnimationState();
		public string AnimationName { get { return state.Current(0); } }
		void Update() { state.Update(Time.deltaTime); }
	}
}
