using UnityEngine;


namespace SageInternal
{
	/// <summary>
	/// State node whose single parallel state machine slot runs a nested state graph alongside the
	/// states of its graph, started and stopped with that graph. The node config is not used when
	/// creating it.
	/// </summary>
	public class SageParallelStateMachineStateNode : SageBaseStateNode
	{
		private static SageParallelStateMachineStateNode Create(SageNodeConfig nodeConfig)
		{
			return new SageParallelStateMachineStateNode();
		}
		
		public static void Register()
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
			base.Init();
			// The slot is created after the base init has run.
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.ParallelStateMachineState);
		}
        
	}
}
