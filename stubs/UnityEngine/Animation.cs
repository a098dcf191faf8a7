// Plain stand-in for the Unity engine, which can't be had here: it holds only the members the
// project calls. Legacy animation: clips, states and the Animation component.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>How a clip behaves past its end.</summary>
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	/// <summary>How a state combines with the ones below it.</summary>
	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1
	}

	/// <summary>An animation clip; only its name and length.</summary>
	public class AnimationClip : Object
	{
		public AnimationClip()
		{
		}

		public AnimationClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}

		public float length { get; set; }
	}

	/// <summary>The playback state of one clip in an Animation.</summary>
	public class AnimationState
	{
		private readonly List<Transform> m_oMixingTransforms = new List<Transform>();
		internal bool m_bFading;
		internal float m_fFadeTarget;
		internal float m_fFadeSpeed;

		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length => clip.length;

		public float normalizedTime
		{
			get => length > 0f ? time / length : 0f;
			set => time = value * length;
		}

		// Stub only: the transforms added by AddMixingTransform.
		public IReadOnlyList<Transform> MixingTransforms => m_oMixingTransforms;

		public void AddMixingTransform(Transform mix, bool recursive = true)
		{
			if (!m_oMixingTransforms.Contains(mix))
				m_oMixingTransforms.Add(mix);
		}

		public void RemoveMixingTransform(Transform mix) => m_oMixingTransforms.Remove(mix);

		internal void StepFade(float deltaTime)
		{
			float aStep = m_fFadeSpeed * deltaTime;
			float aDelta = m_fFadeTarget - weight;
			weight = Mathf.Abs(aDelta) <= aStep ? m_fFadeTarget : weight + (aDelta > 0f ? aStep : -aStep);
			if (weight == m_fFadeTarget)
			{
				m_bFading = false;
				if (weight == 0f)
					enabled = false;
			}
		}
	}

	/// <summary>Plays clips on a GameObject through its states.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		private readonly List<AnimationState> m_oStates = new List<AnimationState>();

		public AnimationState this[string name] => m_oStates.Find(s => s.name == name);

		public void AddClip(AnimationClip clip, string newName)
		{
			m_oStates.RemoveAll(s => s.name == newName);
			m_oStates.Add(new AnimationState { name = newName, clip = clip });
		}

		public AnimationClip GetClip(string name) => this[name]?.clip;
		public int GetClipCount() => m_oStates.Count;
		public IEnumerator GetEnumerator() => m_oStates.GetEnumerator();

		// Enables the state and fades its weight to targetWeight over fadeLength seconds.
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
		{
			AnimationState aState = this[animation];
			if (aState == null)
				return;
			aState.enabled = true;
			aState.m_bFading = true;
			aState.m_fFadeTarget = targetWeight;
			aState.m_fFadeSpeed = fadeLength > 0f ? Mathf.Abs(targetWeight - aState.weight) / fadeLength : float.PositiveInfinity;
			aState.StepFade(fadeLength > 0f ? 0f : 1f);
		}

		// The engine's frame step, called by the host through SendMessage("Update").
		private void Update()
		{
			foreach (AnimationState aState in m_oStates)
			{
				if (!aState.enabled)
				{
					aState.m_bFading = false;
					continue;
				}
				aState.time += aState.speed * Time.deltaTime;
				if (aState.m_bFading)
					aState.StepFade(Time.deltaTime);
			}
		}
	}
}
