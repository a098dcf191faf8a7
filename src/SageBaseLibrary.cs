/*
 * Owns a character's variables, blend graphs and state graphs, each in its own list. The add
 * methods refuse duplicates and set the member's back-reference. Update eases the global weight
 * toward its target, then updates variables, blend graphs and state graphs, in that order. Setting
 * AnimTarget runs Init, which calls PostInit on every member. ReadFromConfig creates members
 * through the factory in that same order, and WriteToConfig writes them back out. A map records
 * which clip slots use which AnimationState.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// Library of variables, blend graphs and state graphs driving one Animation: it updates them
	/// every frame, fades its global weight on suspend and resume, and gathers root motion.
	/// </summary>
	public class SageBaseLibrary : ISageLibrary
	{
		#region Properties
		public List<ISageVariable> Variables
		{
			get { return m_oVariables; }
		}

		public List<ISageBlendGraph> BlendGraphs
		{
			get { return m_oBlendGraphs; }
		}

		public List<ISageStateGraph> StateGraphs
		{
			get { return m_oStateGraphs; }
		}

		// setting a new target runs Init again, so clip slots look their states up on it
		public Animation AnimTarget
		{
			get { return m_oAnimTarget; }
			set
			{
				m_oAnimTarget = value;
				// Init runs on every set, even with the same target. Members loaded by
				// ReadFromConfig only get PostInit once Init runs after the load, for example by
				// setting AnimTarget then.
				Init();
			}
		}

		public float GlobalSpeed
		{
			get { return m_fGlobalSpeed; }
			set { m_fGlobalSpeed = value; }
		}

		public float GlobalWeight
		{
			// Top-level graphs multiply their FinalWeight by this value, so fading it fades every
			// graph at once.
			get { return m_fGlobalWeight; }
		}

		public bool IsSuspended
		{
			get { return m_bSuspended; }
		}

		public Vector3 MovementAccumulator
		{
			get { return m_oMovementAccumulator; }
			set { m_oMovementAccumulator = value; }
		}

		public Vector3 RotationAccumulator
		{
			get { return m_oRotationAccumulator; }
			set { m_oRotationAccumulator = value; }
		}

		public SageConfigDictionary Config
		{
			get { return m_oConfig; }
		}
		#endregion

		#region Members
		public bool AddVariable(ISageVariable variable)
		{
			// A duplicate add returns false and leaves the member's Parent unchanged.
			if (!m_oVariables.Contains(variable))
			{
				m_oVariables.Add(variable);
				variable.Parent = this;
				return true;
			}
			return false;
		}

		public bool RemoveVariable(ISageVariable variable)
		{
			if (m_oVariables.Remove(variable))
			{
				variable.Parent = null;
				return true;
			}
			return false;
		}

		public bool AddBlendGraph(ISageBlendGraph graph)
		{
			if (!m_oBlendGraphs.Contains(graph))
			{
				m_oBlendGraphs.Add(graph);
				graph.Library = this;
				return true;
			}
			return false;
		}

		public bool RemoveBlendGraph(ISageBlendGraph graph)
		{
			if (m_oBlendGraphs.Remove(graph))
			{
				graph.Library = null;
				return true;
			}
			return false;
		}

		public bool AddStateGraph(ISageStateGraph graph)
		{
			if (!m_oStateGraphs.Contains(graph))
			{
				m_oStateGraphs.Add(graph);
				graph.Library = this;
				return true;
			}
			return false;
		}

		public bool RemoveStateGraph(ISageStateGraph graph)
		{
			if (m_oStateGraphs.Remove(graph))
			{
				graph.Library = null;
				return true;
			}
			return false;
		}

		public ISageBlendGraph FindBlendGraphByGuid(string guid)
		{
			// List.Find returns the first graph with that Guid, or null when none matches.
			return m_oBlendGraphs.Find(graph => graph.Guid == guid);
		}

		public ISageStateGraph FindStateGraphByGuid(string guid)
		{
			return m_oStateGraphs.Find(graph => graph.Guid == guid);
		}

		// which clip slots use which animation state
		public void AddUsedAnimation(AnimationState animState, SageAnimationClipNodeSlot slot)
		{
			// The slot list for a state is created on first use. A slot is listed at most once per
			// state.
			if (!m_oUsedAnimations.ContainsKey(animState))
			{
				m_oUsedAnimations[animState] = new List<SageAnimationClipNodeSlot>();
			}
			if (!m_oUsedAnimations[animState].Contains(slot))
			{
				m_oUsedAnimations[animState].Add(slot);
			}
		}

		public void RemoveUsedAnimation(AnimationState animState, SageAnimationClipNodeSlot slot)
		{
			// A state's entry is dropped once its last slot is removed, so a present key always
			// means at least one slot still uses that state.
			if (m_oUsedAnimations.ContainsKey(animState) && m_oUsedAnimations[animState].Remove(slot) && m_oUsedAnimations[animState].Count == 0)
			{
				m_oUsedAnimations.Remove(animState);
			}
		}
		#endregion

		#region Suspend
		// suspended at once; the global weight fades to 0 over blendTime
		public void Suspend(float blendTime)
		{
			m_bSuspended = true;
			// The flag is set at once, so IsSuspended reads true for the whole fade, not only at
			// its end.
			SetTargetGlobalWeight(0.0f, blendTime);
		}

		public void Resume(float blendTime)
		{
			m_bSuspended = false;
			SetTargetGlobalWeight(1.0f, blendTime);
		}

		private void SetTargetGlobalWeight(float targetWeight, float blendTime)
		{
			m_fTargetGlobalWeight = targetWeight;
			if (blendTime <= 0.0f)
			{
				// Zero or a negative time jumps to the target and leaves the old rate in place,
				// where it is unused because weight and target are then equal.
				m_fGlobalWeight = targetWeight;
			}
			else
			{
				// The rate is per whole unit of weight. Resume(0.5) from 0 reaches 1 after 15
				// frames of 1/30 s, but from 0.4 it takes only 0.3 s.
				m_fGlobalWeightRate = 1.0f / blendTime;
			}
		}
		#endregion

		#region Update
		public void Init()
		{
			// PostInit runs on variables first, then blend graphs, then state graphs.
			for (int i = 0; i < m_oVariables.Count; i++)
			{
				m_oVariables[i].PostInit();
			}
			for (int i = 0; i < m_oBlendGraphs.Count; i++)
			{
				m_oBlendGraphs[i].PostInit();
			}
			for (int i = 0; i < m_oStateGraphs.Count; i++)
			{
				m_oStateGraphs[i].PostInit();
			}
		}

		public void Update(float deltaTime)
		{
			// The global weight is eased before any graph updates, so graphs reading FinalWeight
			// this frame see the new value.
			if (m_fGlobalWeight < m_fTargetGlobalWeight)
			{
				m_fGlobalWeight = Mathf.Min(m_fGlobalWeight + m_fGlobalWeightRate * deltaTime, m_fTargetGlobalWeight);
			}
			else if (m_fGlobalWeight > m_fTargetGlobalWeight)
			{
				m_fGlobalWeight = Mathf.Max(m_fGlobalWeight - m_fGlobalWeightRate * deltaTime, m_fTargetGlobalWeight);
			}

			// Variables update before any graph in the same frame, and blend graphs before state
			// graphs.
			for (int i = 0; i < m_oVariables.Count; i++)
			{
				m_oVariables[i].Update(deltaTime);
			}
			for (int i = 0; i < m_oBlendGraphs.Count; i++)
			{
				m_oBlendGraphs[i].Update(deltaTime);
			}
			for (int i = 0; i < m_oStateGraphs.Count; i++)
			{
				m_oStateGraphs[i].Update(deltaTime);
			}
		}
		#endregion

		#region Config
		public void ReadFromConfig(SageLibraryConfig config)
		{
			// During play the library keeps the passed config object itself, and otherwise what
			// Clone returns. Unlike a graph, it does not check for an editor.
			m_oConfig = (Application.isPlaying) ? config.LibraryConfig : config.LibraryConfig.Clone();

			for (int i = 0; i < config.VariableConfigs.Count; i++)
			{
				// Each variable's type comes from "VariableType" in its config, with None as the
				// fallback.
				SageVariableType variableType = (SageVariableType)config.VariableConfigs[i].VariableConfig.Ints.Get("VariableType", (int)SageVariableType.None);
				SageFactory.CreateVariable(this, variableType, config.VariableConfigs[i]);
			}
			for (int i = 0; i < config.BlendGraphConfigs.Count; i++)
			{
				SageFactory.CreateGraph(this, SageGraphType.Blend, config.BlendGraphConfigs[i], false);
			}
			// State graphs are created only after every blend graph from the config.
			for (int i = 0; i < config.StateGraphConfigs.Count; i++)
			{
				SageFactory.CreateGraph(this, SageGraphType.State, config.StateGraphConfigs[i], false);
			}
		}

		// virtual graphs are made again at run time, so they are not saved
		public SageLibraryConfig WriteToConfig()
		{
			SageLibraryConfig ret = new SageLibraryConfig();
			ret.LibraryConfig = Config.Clone();

			for (int i = 0; i < m_oVariables.Count; i++)
			{
				ret.VariableConfigs.Add(m_oVariables[i].WriteToConfig());
			}
			for (int i = 0; i < m_oBlendGraphs.Count; i++)
			{
				if (!m_oBlendGraphs[i].VirtualGraph)
				{
					ret.BlendGraphConfigs.Add(m_oBlendGraphs[i].WriteToConfig());
				}
			}
			for (int i = 0; i < m_oStateGraphs.Count; i++)
			{
				ret.StateGraphConfigs.Add(m_oStateGraphs[i].WriteToConfig());
			}

			return ret;
		}

		public void ClearConfig()
		{
			m_oConfig = null;
		}
		#endregion

		private List<ISageVariable> m_oVariables = new List<ISageVariable>();
		private List<ISageBlendGraph> m_oBlendGraphs = new List<ISageBlendGraph>();
		private List<ISageStateGraph> m_oStateGraphs = new List<ISageStateGraph>();
		/// <summary>
		/// Keyed by AnimationState, with each list holding the clip slots that use that state.
		/// </summary>
		private Dictionary<AnimationState, List<SageAnimationClipNodeSlot>> m_oUsedAnimations = new Dictionary<AnimationState, List<SageAnimationClipNodeSlot>>();

		private Animation m_oAnimTarget;
		private float m_fGlobalSpeed = 1.0f;
		/// <summary>
		/// The global weight and its target both start at 1 with rate 0, so nothing fades until
		/// Suspend or Resume is called with a positive time.
		/// </summary>
		private float m_fGlobalWeight = 1.0f;
		private float m_fTargetGlobalWeight = 1.0f;
		private float m_fGlobalWeightRate;
		private bool m_bSuspended;
		private Vector3 m_oMovementAccumulator = Vector3.zero;
		private Vector3 m_oRotationAccumulator = Vector3.zero;

		private SageConfigDictionary m_oConfig = new SageConfigDictionary();
	}
}
