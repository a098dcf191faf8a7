using UnityEngine;


namespace SageInternal
{
	/// <summary>
	/// State node whose single state machine slot runs a nested state graph. The node config is not
	/// used when creating it.
	/// </summary>
	public class SageStateMachineStateNode : SageBaseStateNode
	{
		private static SageStateMachineStateNode Create(SageNodeConfig nodeConfig)
		{
			return new SageStateMachineStateNode();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.StateMachineState, new SageNodeDefinition(Create));
		}
		
		public override SageNodeType NodeType
		{
			get
			{
				return SageNodeType.StateMachineState;
			}			
		}		
		
				
        public SageStateMachineStateNode()
        {			
        }		
		

		public override void Init()
		{
			base.Init();
			// The slot is created after the base init has run.
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.StateMachineState);
		}
        
	}
}
