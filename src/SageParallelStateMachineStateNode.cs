using UnityEngine;


namespace SageInternal
{
	/// <summary>
	/// State node whose single parallel state machine slot runs a nested state graph alongside the
	/// states of its graph, started and stopped with that graph. The node config is not used when
	/// creating it.
	/// </summary>
	public class SageParallelStateMachineStateNode : SageStateMachineStateNode
	{
		private static SageParallelStateMachineStateNode Create(SageNodeConfig nodeConfig)
		{
			return new SageParallelStateMachineStateNode();
		}
		
		public new static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.ParallelStateMachineState, new SageNodeDefinition(Create));
		}
		
		public override SageNodeType NodeType
		{
			get
			{
				return SageNodeType.ParallelStateMachineState;
			}			
		}		
		
				
        public SageParallelStateMachineStateNode()
        {			
        }		
		

		public override void Init()
		{
			// Replaces the state machine slot of the base node.
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.ParallelStateMachineState);
		}
        
	}
}
