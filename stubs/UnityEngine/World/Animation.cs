// Stand-in for the engine's animation types (Animator with parameters, layers and played states; legacy Animation): no playback; each played state is reported, for its clip's events.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

	public class AnimationClip : Object
	{
		/// <summary>
		/// Every clip's length is 1 here; Unity gives the clip's real length.
		/// </summary>
		public float length { get; } = 1f;
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; }
	}

	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }
		public int shortNameHash { get; internal set; }
		public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash;
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, float> m_params = new Dictionary<int, float>();
		readonly List<string> m_layers = new List<string> { "Base Layer" };
		readonly List<float> m_weights = new List<float> { 1f };
		readonly List<AnimatorStateInfo> m_states = new List<AnimatorStateInfo> { default(AnimatorStateInfo) };

		public float speed { get; set; } = 1f;
		/// <summary>The start's part: raised with a state's name hash as it is played, so that its clip's events follow.</summary>
		public event System.Action<int> statePlayed;
		[field: SerializeField] public AnimatorCullingMode cullingMode { get; set; }

		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name ?? "") h = (h ^ c) * 16777619;
				return h;
			}
		}

		float Get(int id) => m_params.TryGetValue(id, out float v) ? v : 0f;
		public void SetFloat(string name, float value) => m_params[StringToHash(name)] = value;
		public void SetBool(string name, bool value) => m_params[StringToHash(name)] = value ? 1f : 0f;
		public bool GetBool(string name) => Get(StringToHash(name)) != 0f;
		/// <summary>
		/// The trigger stays set until SetBool clears it; Unity resets a consumed trigger.
		/// </summary>
		public void SetTrigger(string name) => SetBool(name, true);

		public int layerCount => m_layers.Count;

		/// <summary>
		/// An unknown name adds a layer of weight 0 here, where Unity returns -1.
		/// </summary>
		public int GetLayerIndex(string layerName)
		{
			int i = m_layers.IndexOf(layerName);
			if (i >= 0) return i;
			m_layers.Add(layerName);
			m_weights.Add(0f);
			m_states.Add(default(AnimatorStateInfo));
			return m_layers.Count - 1;
		}

		public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex >= 0 && layerIndex < m_weights.Count) m_weights[layerIndex] = weight; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);

		/// <summary>
		/// normalizedTime is ignored and nothing plays here; Unity starts the state there.
		/// </summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (layer < 0) layer = 0;
			while (m_layers.Count <= layer) GetLayerIndex("Layer " + m_layers.Count);
			m_states[layer] = new AnimatorStateInfo
			{
				fullPathHash = stateNameHash, shortNameHash = stateNameHash
			};
			statePlayed?.Invoke(stateNameHash);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
			layerIndex >= 0 && layerIndex < m_states.Count ? m_states[layerIndex] : default(AnimatorStateInfo);

		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
	}

	public class AnimationState
	{
		public float speed { get; set; } = 1f;
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();
		public IEnumerator GetEnumerator() => m_states.GetEnumerator();
	}
}
