/*
 * Defines a state node kind that registers its construction with the factory. Its Init runs the
 * base state node setup first and then adds a condition state slot.
 */
using UnityEngine;


namespace SageInternal
{
	public class SageConditionStateNode : SageBaseStateNode
	{
		private static SageConditionStateNode Create(SageNodeConfig nodeConfig)
		{
			return new SageConditionStateNode();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.ConditionState, new SageNodeDefinition(Create));
		}
		
		public override SageNodeType NodeType
		{
			get
			{
				return SageNodeType.ConditionState;
			}			
		}		
		
				
        public SageConditionStateNode()
        {			
        }
		

		public override void Init()
		{
			base.Init();
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.ConditionState);
		}
        
	}
}
