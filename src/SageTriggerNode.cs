/*
 * A node that, when a trigger request matches its name, moves its parent state graph to one of the
 * states its output links to. Names are compared ignoring case under the current culture. Among
 * the linked states it picks the one with the lowest InCost. It then either forces that state at
 * its InTime or starts a normal transition, as the slot's ForceTransition setting says, and
 * returns true only when a state was chosen.
 */
using System;
using UnityEngine;


namespace SageInternal
{
	public class SageTriggerNode : SageBaseNode
	{
		private static SageTriggerNode Create(SageNodeConfig nodeConfig)
		{
			return new SageTriggerNode();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.Trigger, new SageNodeDefinition(Create));
		}
		
		public override SageNodeType NodeType
		{
			get
			{
				return SageNodeType.Trigger;
			}			
		}

		public string TriggerName
		{
			get
			{
				// Empty when the first slot is not a trigger slot; Trigger then returns false for
				// any name.
				if ( Slots.Count > 0 && Slots[0] is SageTriggerNodeSlot )
				{
					return (Slots[0] as SageTriggerNodeSlot).TriggerName;
				}
				return "";
			}
		}
		
				
        public SageTriggerNode()
        {			
        }		
		

		public override void Init()
		{
			base.Init();
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.Trigger);
		}
		

		public bool Trigger(string triggerName)
		{
			// Every check must pass: a trigger slot with at least one linked output, a state graph
			// as parent and a matching name.
			if ( Slots.Count > 0 && Slots[0] is SageTriggerNodeSlot
			     && Slots[0].Outputs.Count > 0 && Slots[0].Outputs[0].Links.Count > 0
			     
			     && Parent != null && Parent is SageStateGraph
			     && (Slots[0] as SageTriggerNodeSlot).TriggerName.Equals(triggerName, StringComparison.CurrentCultureIgnoreCase) )
			{
                SageStateGraph graph = Parent as SageStateGraph;

                // Find connected state with lowest entry cost.
                SageBaseStateNode bestState = null;
                // Because the test is strictly less, a state whose InCost is this value or more is
                // never chosen, and on equal costs the earliest link wins.
                float bestCost = 1000000f;
                for ( int i=0; i<Slots[0].Outputs[0].Links.Count; i++ )
                {
                    // A link whose target sits two levels below something other than a state node
                    // is skipped.
                    if ( Slots[0].Outputs[0].Links[i].Target.Parent.Parent is SageBaseStateNode
                         && (Slots[0].Outputs[0].Links[i].Target.Parent.Parent as SageBaseStateNode).StateSlot.InCost < bestCost )
                    {
                        bestState = Slots[0].Outputs[0].Links[i].Target.Parent.Parent as SageBaseStateNode;
                        bestCost = bestState.StateSlot.InCost;
                    }
                }

                if ( bestState != null )
                {
                    if ((Slots[0] as SageTriggerNodeSlot).ForceTransition)
                    {
                        graph.ForceState(bestState, (bestState.Slots[0] as SageBaseStateNodeSlot).InTime, true);
                    }
                    else
			        {
				        graph.TransitionToState(bestState, true);
			        }
    			    
                    return true;
                }
                return false;
			}
			return false;
		}
	}
}
