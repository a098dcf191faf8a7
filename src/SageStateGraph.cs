using System.Collections.Generic;
using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// State machine graph: plays one current state at a time (plus its parallel state machines),
	/// fading states in over their InTime and out over their OutTime, and moves between states
	/// directly, along the cheapest path of links, or on its own when the current state finishes.
	/// Its layer, blend mode and mixing transforms apply to the animation states of its clips.
	/// </summary>
	public class SageStateGraph : SageBaseGraph, ISageStateGraph
	{
		public SageStateGraph() : base(SageGraphType.State)
		{
		}

		#region Properties
		public int Layer
		{
			get { return m_nLayer; }
			set { m_nLayer = value; }
		}

		public AnimationBlendMode BlendMode
		{
			get { return m_eBlendMode; }
			set { m_eBlendMode = value; }
		}

		// the current state's name, "" when none
		public string CurrentState
		{
			get { return (m_oCurrentState != null) ? m_oCurrentState.Name : ""; }
		}
		#endregion

		#region Mixing transforms
		public void AddMixingTransforms(AnimationState animState)
		{
			if (animState != null)
			{
				for (int i = 0; i < m_oMixingTransforms.Count; i++)
				{
					animState.AddMixingTransform(m_oMixingTransforms[i].m_oTransform, m_oMixingTransforms[i].m_bRecursive);
				}
			}
		}

		public void RemoveMixingTransforms(AnimationState animState)
		{
			if (animState != null)
			{
				for (int i = 0; i < m_oMixingTransforms.Count; i++)
				{
					animState.RemoveMixingTransform(m_oMixingTransforms[i].m_oTransform);
				}
			}
		}
		#endregion

		#region Status
		// not stopped
		public override bool IsActive()
		{
			return Status != SageStatus.Stopped;
		}

		// any node active
		public bool IsAnyChildActive()
		{
			return base.IsActive();
		}

		// a stopped graph enters its entry state and starts its parallel state machines
		public override void Start(float startTime)
		{
			bool wasStopped = (Status == SageStatus.Stopped);
			base.Start(startTime);
			if (!wasStopped)
			{
				return;
			}

			SageBaseStateNode entryState = null;
			for (int i = 0; i < Nodes.Count; i++)
			{
				if (Nodes[i] is SageParallelStateMachineStateNode)
				{
					EnterState(Nodes[i] as SageBaseStateNode, 0.0f);
				}
				else if (entryState == null && Nodes[i] is SageBaseStateNode && !(Nodes[i] is SageConditionStateNode))
				{
					entryState = Nodes[i] as SageBaseStateNode;
				}
			}
			if (entryState != null)
			{
				ChangeState(entryState, 0.0f, 0.0f);
			}
		}

		// once stopped, every started state is stopped and current state, path and fades forgotten
		public override void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus)
		{
			base.OnGraphStatusChanged(oldStatus, newStatus);
			if (newStatus == SageStatus.Stopped)
			{
				for (int i = 0; i < Nodes.Count; i++)
				{
					SageBaseStateNode state = Nodes[i] as SageBaseStateNode;
					if (state != null && state.StateSlot != null && state.StateSlot.StateStarted)
					{
						state.StateSlot.Stop(0.0f);
					}
				}
				m_oCurrentState = null;
				m_oPath.Clear();
				m_oLeavingStates.Clear();
				m_oLeavingTimes.Clear();
			}
		}
		#endregion

		#region Transitions
		/// <summary>
		/// Goes straight to the state when direct or when no path of links leads there, else follows
		/// the cheapest path. Nothing happens while stopped or when the state is current.
		/// </summary>
		public bool TransitionToState(SageBaseStateNode state, bool direct)
		{
			if (Status == SageStatus.Stopped || state == null || state == m_oCurrentState)
			{
				return false;
			}

			m_oPath.Clear();
			if (!direct && m_oCurrentState != null)
			{
				FindPath(state);
			}

			SageBaseStateNode next = state;
			if (m_oPath.Count > 0)
			{
				next = m_oPath[0];
				m_oPath.RemoveAt(0);
			}
			MoveToState(next);
			return true;
		}

		// drops any path and changes state at once, restarting a current state when asked
		public void ForceState(SageBaseStateNode state, float transitionTime, bool restart)
		{
			m_oPath.Clear();
			if (restart && state == m_oCurrentState)
			{
				state.StateSlot.Stop(0.0f);
			}
			ChangeState(state, transitionTime, transitionTime);
		}

		// the linked state with the lowest InCost, conditions aside; ties keep the first link
		public static SageBaseStateNode FindCheapestLinkedState(ISageNodePort output)
		{
			SageBaseStateNode bestState = null;
			float bestCost = 1000000f;
			for (int i = 0; i < output.Links.Count; i++)
			{
				SageBaseStateNode state = output.Links[i].Target.Parent.Parent as SageBaseStateNode;
				if (state != null && !(state is SageConditionStateNode) && state.StateSlot.InCost < bestCost)
				{
					bestState = state;
					bestCost = state.StateSlot.InCost;
				}
			}
			return bestState;
		}

		// fills the path with the states after the current one up to the target, each costing its
		// InCost, or leaves it empty when the target can't be reached
		private void FindPath(SageBaseStateNode target)
		{
			Dictionary<SageBaseStateNode, float> costs = new Dictionary<SageBaseStateNode, float>();
			Dictionary<SageBaseStateNode, SageBaseStateNode> cameFrom = new Dictionary<SageBaseStateNode, SageBaseStateNode>();
			SageHeap<SageBaseStateNode> open = new SageHeap<SageBaseStateNode>(Nodes.Count, Comparer<SageBaseStateNode>.Create((a, b) => costs[a].CompareTo(costs[b])));

			costs[m_oCurrentState] = 0.0f;
			open.Push(m_oCurrentState);
			while (open.Count > 0)
			{
				SageBaseStateNode state = open.Pop();
				if (state == target)
				{
					break;
				}
				for (int o = 0; o < state.StateSlot.Outputs.Count; o++)
				{
					List<ISageNodeLink> links = state.StateSlot.Outputs[o].Links;
					for (int i = 0; i < links.Count; i++)
					{
						SageBaseStateNode next = links[i].Target.Parent.Parent as SageBaseStateNode;
						if (next != null && !(next is SageConditionStateNode) && (!costs.ContainsKey(next) || costs[state] + next.StateSlot.InCost < costs[next]))
						{
							open.Remove(next);
							costs[next] = costs[state] + next.StateSlot.InCost;
							cameFrom[next] = state;
							open.Push(next);
						}
					}
				}
			}

			if (cameFrom.ContainsKey(target))
			{
				for (SageBaseStateNode state = target; state != m_oCurrentState; state = cameFrom[state])
				{
					m_oPath.Insert(0, state);
				}
			}
		}

		// enters the state over its InTime while the current one fades over its OutTime
		private void MoveToState(SageBaseStateNode state)
		{
			ChangeState(state, state.StateSlot.InTime, (m_oCurrentState != null) ? m_oCurrentState.StateSlot.OutTime : 0.0f);
		}

		private void ChangeState(SageBaseStateNode state, float inTime, float outTime)
		{
			if (m_oCurrentState != null && m_oCurrentState != state)
			{
				m_oCurrentState.StateSlot.SetTargetInputWeight(0.0f, outTime);
				m_oLeavingStates.Add(m_oCurrentState);
				m_oLeavingTimes.Add(outTime);
			}
			EnterState(state, inTime);
			m_oCurrentState = state;
		}

		// a state not started starts at weight 0; a state still leaving just fades back in
		private void EnterState(SageBaseStateNode state, float time)
		{
			int index = m_oLeavingStates.IndexOf(state);
			if (index >= 0)
			{
				m_oLeavingStates.RemoveAt(index);
				m_oLeavingTimes.RemoveAt(index);
			}

			SageBaseStateNodeSlot slot = state.StateSlot;
			if (!slot.StateStarted)
			{
				slot.SetTargetInputWeight(0.0f, 0.0f);
				slot.Start(0.0f);
			}
			slot.SetTargetInputWeight(1.0f, time);
		}
		#endregion

		#region Update
		public override void PostInit()
		{
			m_oMixingTransforms.Clear();
			if (Library != null && Library.AnimTarget != null)
			{
				for (int i = 0; i < m_oMixingTransformConfigs.Count; i++)
				{
					Transform transform = Library.AnimTarget.transform.Find(m_oMixingTransformConfigs[i].m_szName);
					if (transform != null)
					{
						m_oMixingTransforms.Add(new SageMixingTransfrom(transform, m_oMixingTransformConfigs[i].m_bRecursive));
					}
				}
			}

			base.PostInit();
		}

		// stops the states whose fade-out has passed, then moves on from a finished current state:
		// to the next state of the path, else to the cheapest state it links to. The fades are
		// counted before base.Update, where conditions change state, so a state left there
		// fades from the next frame on.
		public override void Update(float deltaTime)
		{
			for (int i = m_oLeavingStates.Count - 1; i >= 0; i--)
			{
				m_oLeavingTimes[i] -= deltaTime;
				if (m_oLeavingTimes[i] <= 0.0f)
				{
					SageBaseStateNode state = m_oLeavingStates[i];
					m_oLeavingStates.RemoveAt(i);
					m_oLeavingTimes.RemoveAt(i);
					state.StateSlot.Stop(0.0f);
				}
			}

			base.Update(deltaTime);

			if (m_oCurrentState != null && m_oCurrentState.StateSlot.IsFinished)
			{
				SageBaseStateNode next = null;
				if (m_oPath.Count > 0)
				{
					next = m_oPath[0];
					m_oPath.RemoveAt(0);
				}
				else if (m_oCurrentState.StateSlot.Outputs.Count > 0)
				{
					next = FindCheapestLinkedState(m_oCurrentState.StateSlot.Outputs[0]);
				}

				if (next != null)
				{
					MoveToState(next);
				}
			}
		}
		#endregion

		#region Config
		public override void ReadFromConfig(SageGraphConfig config, bool pasteOperation)
		{
			base.ReadFromConfig(config, pasteOperation);
			if (!pasteOperation)
			{
				m_nLayer = Config.Ints.Get("Layer", m_nLayer);
				m_eBlendMode = (AnimationBlendMode)Config.Ints.Get("BlendMode", (int)m_eBlendMode);

				m_oMixingTransformConfigs.Clear();
				int count = Config.Ints.Get("MixingTransformCount", 0);
				for (int i = 0; i < count; i++)
				{
					m_oMixingTransformConfigs.Add(new SageMixingTransfromConfig(Config.Strings.Get("MixingTransform" + i, ""), Config.Bools.Get("MixingTransformRecursive" + i, true)));
				}
			}
		}

		public override SageGraphConfig WriteToConfig()
		{
			Config.Ints.Set("Layer", m_nLayer);
			Config.Ints.Set("BlendMode", (int)m_eBlendMode);

			Config.Ints.Set("MixingTransformCount", m_oMixingTransformConfigs.Count);
			for (int i = 0; i < m_oMixingTransformConfigs.Count; i++)
			{
				Config.Strings.Set("MixingTransform" + i, m_oMixingTransformConfigs[i].m_szName);
				Config.Bools.Set("MixingTransformRecursive" + i, m_oMixingTransformConfigs[i].m_bRecursive);
			}
			return base.WriteToConfig();
		}
		#endregion

		private int m_nLayer;
		private AnimationBlendMode m_eBlendMode = AnimationBlendMode.Blend;
		private List<SageMixingTransfromConfig> m_oMixingTransformConfigs = new List<SageMixingTransfromConfig>();
		private List<SageMixingTransfrom> m_oMixingTransforms = new List<SageMixingTransfrom>();

		private SageBaseStateNode m_oCurrentState;
		private List<SageBaseStateNode> m_oPath = new List<SageBaseStateNode>();
		private List<SageBaseStateNode> m_oLeavingStates = new List<SageBaseStateNode>();
		private List<float> m_oLeavingTimes = new List<float>();
	}
}
