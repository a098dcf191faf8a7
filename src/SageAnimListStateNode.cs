/*
 * Defines a state node kind that registers its construction with the factory. Its Init does not
 * run the base setup; instead it adds an anim list state slot and then an anim list collection
 * slot.
 */
using UnityEngine;


namespace SageInternal
{
	public class SageAnimListStateNode : SageBlendGraphStateNode
	{
		private static SageAnimListStateNode Create(SageNodeConfig nodeConfig)
		{
			return new SageAnimListStateNode();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.AnimListState, new SageNodeDefinition(Create));
		}
		
		public override SageNodeType NodeType
		{
			get
			{
				return SageNodeType.AnimListState;
			}			
		}		
		
				
        public SageAnimListStateNode()
        {			
        }		
		

		public override void Init()
		{
			// Need to override BlendGraphState
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.AnimListState); // Override BlendGraphState
			
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.AnimListStateCollection);
		}
        
	}
}
