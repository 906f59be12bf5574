// Part of the engine stand-in: the legacy Animation component and the animation assets (plain: no pose is animated;
// an Animation answers for any clip name with a clip of no length, so playing it is over at once).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public void SampleAnimation(GameObject go, float time) { }
	}

	public sealed class AnimationState
	{
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float speed { get; set; } = 1f;
	}

	public class RuntimeAnimatorController : Object { }

	public sealed class Avatar : Object { }

	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				if (!m_states.TryGetValue(name, out AnimationState s))
					m_states[name] = s = new AnimationState { name = name, clip = new AnimationClip { name = name } };
				return s;
			}
		}

		public AnimationClip GetClip(string name) => this[name].clip;
		public bool Play() => false;
		public bool Play(string animation) => this[animation] != null;
		public AnimationState PlayQueued(string animation) => this[animation];
		public bool IsPlaying(string name) => false;
		public void Stop() { }

		public IEnumerator GetEnumerator() => new List<AnimationState>(m_states.Values).GetEnumerator();
	}
}
