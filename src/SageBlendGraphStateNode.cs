/*
 * Defines a state node kind that registers its construction with the factory. Its Init runs the
 * base state node setup first and then adds a blend graph state slot.
 */
using UnityEngine;


namespace SageInternal
{
	public class SageBlendGraphStateNode : SageBaseStateNode
	{
		private static SageBlendGraphStateNode Create(SageNodeConfig nodeConfig)
		{
			return new SageBlendGraphStateNode();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.BlendGraphState, new SageNodeDefinition(Create));
		}
		
		public override SageNodeType NodeType
		{
			get
			{
				return SageNodeType.BlendGraphState;
			}			
		}		
		
				
        public SageBlendGraphStateNode()
        {			
        }		
		

		public override void Init()
		{
			base.Init();
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.BlendGraphState);
		}
        
	}
}
