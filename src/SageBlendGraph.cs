/*
 * A graph that plays its nodes together and can keep its animations in step. When syncing is on,
 * each Update of the outermost blend graph walks its clip nodes, anim list nodes and nested state
 * and blend graphs. It weights each playing clip's speed relative to its length and averages the
 * clips' positions in their cycles. The results are stored as SyncNormalizedSpeed and
 * SyncNormalizedTime before the base update runs. Start also starts any state nodes it holds, and
 * Stop stops the enclosing state graph's node that holds this graph.
 */
using UnityEngine;


namespace SageInternal
{
	public class SageBlendGraph : SageBaseGraph, ISageBlendGraph
	{

		/// <summary>
		/// A nested blend graph reports the outermost blend graph's mode. The local value is only
		/// read when there is no outer blend graph.
		/// </summary>
		public WrapMode WrapMode
		{
			get
			{
				if ( TopParentBlendGraph != null )
				{
					return TopParentBlendGraph.WrapMode;
				}
				
				return m_oWrapMode;
			}
			
			set
			{
				m_oWrapMode = value;
			}
		}
		
		public bool SyncAnims
		{
			get
			{
				return m_bSyncAnims;
			}
			
			set
			{
				m_bSyncAnims = value;
			}
		}
		
		public float SyncNormalizedSpeed
		{
			get
			{
				return m_fSyncNormalizedSpeed;
			}			
		}

		public float SyncNormalizedTime
		{
			get
			{
				return m_fSyncNormalizedTime;
			}			
		}
		

		// the longest length among the clip nodes that have a state
		public float MaxTime
		{
			get { return MaxOverClipStates(slot => slot.GetMaxTime()); }
		}

		// the furthest current time among the clip nodes that have a state
		public float CurrentTime
		{
			get { return MaxOverClipStates(slot => slot.GetCurrentTime()); }
		}

		/// <summary>
		/// Only the first slot of each clip node is examined, and clips without an animation state
		/// are skipped. Because the result starts at zero, an empty graph gives 0.
		/// </summary>
		private float MaxOverClipStates(System.Func<SageAnimationClipNodeSlot, float> value)
		{
			float max = 0f;
			for (int i = 0; i < Nodes.Count; i++)
			{
				SageAnimationClipNodeSlot slot = (Nodes[i] is SageAnimationClipNode) ? Nodes[i].Slots[0] as SageAnimationClipNodeSlot : null;
				if (slot != null && slot.AnimState != null)
				{
					max = Mathf.Max(max, value(slot));
				}
			}
			return max;
		}
				
        public SageBlendGraph() : base(SageGraphType.Blend)
        {			            
        }

		public override void ReadFromConfig(SageGraphConfig config, bool pasteOperation)
		{
			base.ReadFromConfig(config, pasteOperation);
			// On a paste only the base data is read, so wrap mode and syncing stay as they were.
			// Absent keys keep the current values.
			if ( !pasteOperation )
			{
				WrapMode = (WrapMode) Config.Ints.Get("WrapMode", (int)WrapMode);
				SyncAnims = Config.Bools.Get("SyncAnims", SyncAnims);
			}
		}

		public override SageGraphConfig WriteToConfig()
		{
			// WrapMode is read through its getter, so a nested graph saves the outer graph's mode.
			Config.Ints.Set("WrapMode", (int)WrapMode);
			Config.Bools.Set("SyncAnims", SyncAnims);
			return base.WriteToConfig();
		}


		// nested graphs in a blend graph are weighted by their float input, not entered, so the
		// state nodes start with this graph
		public override void Start(float startTime)
		{
			base.Start(startTime);

			for (int i = 0; i < Nodes.Count; i++)
			{
				SageBaseStateNode stateNode = Nodes[i] as SageBaseStateNode;
				// The StateStarted check keeps a state that is already running from being started
				// again.
				if (stateNode != null && stateNode.StateSlot != null && !stateNode.StateSlot.StateStarted)
				{
					stateNode.StateSlot.Start(startTime);
				}
			}
		}
				
		/// <summary>
		/// After the base stop, it climbs parent graphs until it reaches the one whose parent is
		/// the enclosing state graph. It then stops the first started node in that state graph
		/// whose slot holds that graph. Example: for a blend graph inside a blend graph inside a
		/// state graph, the node holding the outer blend graph is stopped.
		/// </summary>
		public override void Stop(float stopTime)
		{
			base.Stop(stopTime);
			
			ISageStateGraph graph = ParentStateGraph;	
			
			ISageGraph currentGraph = this;
			while (currentGraph.ParentGraph != graph)
			{
				currentGraph = currentGraph.ParentGraph;
			}

            if (graph != null)
			for (int i = 0; i < graph.Nodes.Count; i++)
			{
				ISageNode node = graph.Nodes[i];
				if (node is SageStateMachineStateNode)
				{
					SageStateMachineStateNode stateMachineNode = node as SageStateMachineStateNode;
					SageStateMachineStateNodeSlot slot = stateMachineNode.StateSlot as SageStateMachineStateNodeSlot;
					if (slot.StateGraph == currentGraph && slot.StateStarted)
					{
						slot.Stop(stopTime);
						return;
					}
				}
				else if (node is SageBlendGraphStateNode)
				{
					SageBlendGraphStateNode blendGraphNode = node as SageBlendGraphStateNode;
					SageBlendGraphStateNodeSlot slot = blendGraphNode.StateSlot as SageBlendGraphStateNodeSlot;
					if (slot.BlendGraph == currentGraph && slot.StateStarted)
					{
						slot.Stop(stopTime);
						return;
					}
				}				
			}			
		}
		
		public override void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus)
		{
			base.OnGraphStatusChanged(oldStatus, newStatus);
		}
		
		
		
		/// <summary>
		/// Adds into the totals for one graph and recurses into nested state and blend graphs. A
		/// clip counts only with a positive input weight, scaled by its graph's final weight. Its
		/// speed becomes cycles per second. Example: speed 2 on a 4-second clip gives 0.5, and time
		/// 1 gives 0.25, or 0.75 when playing backwards.
		/// </summary>
		private static void CalculateSync(
			ISageGraph graph,
			ref float totalNormalizedSpeed,
			ref float totalWeight,
			ref float totalNormalizedTime,
			ref int totalAnimCount)
		{
			
			// a nested state whose graph is not set yet adds nothing
			if (graph != null)
			for (int i = 0; i < graph.Nodes.Count; i++)
			{
				if (graph.Nodes[i] is SageAnimationClipNode)
				{
					SageAnimationClipNodeSlot slot = graph.Nodes[i].Slots[0] as SageAnimationClipNodeSlot;
					if ( slot.InputWeight > 0f )
					{					
						float animWeight = slot.InputWeight * graph.FinalWeight;
						float absoluteSpeed = Mathf.Abs(slot.FinalSpeed);
						float maxTime = slot.GetMaxTime();
						
						float normalizedSpeed = absoluteSpeed / maxTime;
						float normalizedTime = slot.GetCurrentTime() / maxTime ;
						if (slot.FinalSpeed < 0f)
						{
							normalizedTime = 1f - normalizedTime;
						}
																		
						// Wraps a position past the end back into one cycle: 2.3 becomes 0.3 after
						// two passes. Values below 0 are left as they are.
						while (normalizedTime > 1f)
						{
							normalizedTime = normalizedTime - 1f;
						}
						
						totalNormalizedSpeed += animWeight * normalizedSpeed;
						totalWeight += animWeight;
						totalNormalizedTime += normalizedTime;
						totalAnimCount++;
					}
				}
				else if (graph.Nodes[i] is SageAnimListStateNode)
				{
					SageAnimListStateNodeSlot slot = graph.Nodes[i].Slots[0] as SageAnimListStateNodeSlot;
					// An anim list counts only when its blend graph's first node is a clip, and
					// only that first clip counts.
					if (slot.BlendGraph != null && slot.BlendGraph.Nodes[0] is SageAnimationClipNode)
					{
						SageAnimationClipNodeSlot clipNodeSlot = slot.BlendGraph.Nodes[0].Slots[0] as SageAnimationClipNodeSlot;
						if ( clipNodeSlot.InputWeight > 0f )
						{
							float animWeight = clipNodeSlot.InputWeight * graph.FinalWeight;
							float absoluteSpeed = Mathf.Abs(clipNodeSlot.FinalSpeed);
							float maxTime = clipNodeSlot.GetMaxTime();

							float normalizedSpeed = absoluteSpeed / maxTime;
							float normalizedTime = clipNodeSlot.GetCurrentTime() / maxTime;
							if (clipNodeSlot.FinalSpeed < 0f)
							{
								normalizedTime = 1f - normalizedTime;
							}
																		
							while (normalizedTime > 1f)
							{
								normalizedTime = normalizedTime - 1f;
							}
							
							totalNormalizedSpeed += animWeight * normalizedSpeed;
							totalWeight += animWeight;
							totalNormalizedTime += normalizedTime;
							totalAnimCount++;
						}
					}
				}
				else if (graph.Nodes[i] is SageStateMachineStateNode)
				{
					SageStateMachineStateNodeSlot slot = graph.Nodes[i].Slots[0] as SageStateMachineStateNodeSlot;
					CalculateSync(slot.StateGraph, ref totalNormalizedSpeed, ref totalWeight, ref totalNormalizedTime, ref totalAnimCount);
				}
				else if (graph.Nodes[i] is SageBlendGraphStateNode)
				{
					SageBlendGraphStateNodeSlot slot = graph.Nodes[i].Slots[0] as SageBlendGraphStateNodeSlot;
					CalculateSync(slot.BlendGraph, ref totalNormalizedSpeed, ref totalWeight, ref totalNormalizedTime, ref totalAnimCount);
				}
			}			
		}
		
		private float m_fSyncNormalizedTime;
		
		public override void Update(float deltaTime)
		{
			// Only the outermost blend graph with syncing on computes sync values. A nested one,
			// or one with syncing off, reports speed 1 and time -1.
			if ( SyncAnims && TopParentBlendGraph == null )
			{
				if (Status == SageStatus.Stopped)
				{
					m_fSyncNormalizedSpeed = 0f;
					m_fSyncNormalizedTime = -1f;
				}
				else
				{
					float totalNormalizedSpeed = 0f;
					float totalWeight = 0f;
					float totalNormalizedTime = 0f;
					int totalAnimCount = 0;
					CalculateSync(this, ref totalNormalizedSpeed, ref totalWeight, ref totalNormalizedTime, ref totalAnimCount);
					
					
					if (totalWeight > 0f)
					{
						// The weight is clamped up to 1, so weak blends slow the shared speed
						// rather than being scaled up. Example: one clip at weight 0.5 with
						// normalized speed 0.5 gives 0.25, not 0.5. Time is a plain average over
						// the clip count.
						if (totalWeight < 1f) totalWeight = 1f;
						m_fSyncNormalizedSpeed = totalNormalizedSpeed / totalWeight;
						m_fSyncNormalizedTime = totalNormalizedTime / totalAnimCount;
					}
					else
					{
						m_fSyncNormalizedSpeed = 0f;	
						m_fSyncNormalizedTime = -1f;
					}
				}
			}
			else
			{
				m_fSyncNormalizedSpeed = 1f;
				m_fSyncNormalizedTime = -1f;
			}

			base.Update(deltaTime);
		}


		private WrapMode m_oWrapMode = WrapMode.Loop;
		private bool m_bSyncAnims = true;
		
		private float m_fSyncNormalizedSpeed = 1f;
        
	}
}
