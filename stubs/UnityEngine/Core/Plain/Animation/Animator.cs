// Part of the engine stand-in: Animator (plain: no pose is animated; the parameters keep what is set, a played state
// becomes the current one and its normalised time runs with the game clock (unscaled in UnscaledTime mode), one unit
// a second).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
	public enum AnimatorUpdateMode { Normal, UnscaledTime = 2 }
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public sealed class AnimatorControllerParameter
	{
		public int nameHash { get; internal set; }
		public AnimatorControllerParameterType type { get; internal set; }
	}

	public struct AnimatorStateInfo
	{
		internal int m_hash;
		internal float m_start;
		internal bool m_unscaled;

		public int fullPathHash => m_hash;
		public int shortNameHash => m_hash;
		public float normalizedTime => m_hash == 0 ? 0f : (m_unscaled ? Time.unscaledTime : Time.time) - m_start;
		// The stand-in has no controller, so no state carries a tag.
		public bool IsTag(string tag) => false;
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; }
		public float weight { get; }
	}

	public sealed class Animator : Behaviour
	{
		sealed class Param { public AnimatorControllerParameterType type; public float value; }

		// Readonly, so that a copy made by Instantiate starts with its own, fresh state.
		readonly Dictionary<int, Param> m_params = new Dictionary<int, Param>();
		readonly Dictionary<int, AnimatorStateInfo> m_states = new Dictionary<int, AnimatorStateInfo>();
		readonly Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public Avatar avatar { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public AnimatorUpdateMode updateMode { get; set; }
		public bool applyRootMotion { get; set; }
		// No controller's layers are known to the stand-in.
		public int layerCount => 0;

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		void SetParam(int hash, AnimatorControllerParameterType type, float value)
		{
			if (!m_params.TryGetValue(hash, out Param p))
				m_params[hash] = p = new Param { type = type };
			p.value = value;
		}
		float GetParam(int hash) => m_params.TryGetValue(hash, out Param p) ? p.value : 0f;

		public void SetFloat(int id, float value) => SetParam(id, AnimatorControllerParameterType.Float, value);
		public float GetFloat(int id) => GetParam(id);
		public void SetInteger(string name, int value) => SetParam(StringToHash(name), AnimatorControllerParameterType.Int, value);
		public void SetInteger(int id, int value) => SetParam(id, AnimatorControllerParameterType.Int, value);
		public int GetInteger(int id) => (int)GetParam(id);
		public void SetBool(string name, bool value) => SetParam(StringToHash(name), AnimatorControllerParameterType.Bool, value ? 1f : 0f);
		public void SetBool(int id, bool value) => SetParam(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
		public bool GetBool(string name) => GetParam(StringToHash(name)) != 0f;
		public bool GetBool(int id) => GetParam(id) != 0f;
		public void SetTrigger(string name) => SetParam(StringToHash(name), AnimatorControllerParameterType.Trigger, 1f);
		public void SetTrigger(int id) => SetParam(id, AnimatorControllerParameterType.Trigger, 1f);
		public void ResetTrigger(int id) => SetParam(id, AnimatorControllerParameterType.Trigger, 0f);

		// The parameters this animator has been given.
		public AnimatorControllerParameter[] parameters
		{
			get
			{
				List<AnimatorControllerParameter> list = new List<AnimatorControllerParameter>();
				foreach (KeyValuePair<int, Param> kv in m_params)
					list.Add(new AnimatorControllerParameter { nameHash = kv.Key, type = kv.Value.type });
				return list.ToArray();
			}
		}

		public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			bool unscaled = updateMode == AnimatorUpdateMode.UnscaledTime;
			float start = (unscaled ? Time.unscaledTime : Time.time) - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
			m_states[layer < 0 ? 0 : layer] = new AnimatorStateInfo { m_hash = stateNameHash, m_start = start, m_unscaled = unscaled };
		}
		public void CrossFade(string stateName, float transitionDuration) => Play(StringToHash(stateName), -1, 0f);
		public void CrossFade(int stateNameHash, float transitionDuration) => Play(stateNameHash, -1, 0f);

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_states.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default(AnimatorStateInfo);
		// States change at once in the stand-in, so there is never a next state.
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default(AnimatorStateInfo);
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

		public string GetLayerName(int layerIndex) => string.Empty;
		public float GetLayerWeight(int layerIndex) => m_layerWeights.TryGetValue(layerIndex, out float w) ? w : (layerIndex == 0 ? 1f : 0f);
		public void SetLayerWeight(int layerIndex, float weight) => m_layerWeights[layerIndex] = weight;

		// Back to the start: parameters to their defaults, no state played.
		public void Rebind()
		{
			foreach (Param p in m_params.Values)
				p.value = 0f;
			m_states.Clear();
		}
	}
}
