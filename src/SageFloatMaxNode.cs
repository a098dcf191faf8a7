/*
 * Defines a node kind that registers its construction with the factory. Its Init runs the base
 * node setup and then adds a float max slot, which does the computing.
 */
using UnityEngine;


namespace SageInternal
{
	public class SageFloatMaxNode : SageBaseNode
	{
		private static SageFloatMaxNode Create(SageNodeConfig nodeConfig)
		{
			return new SageFloatMaxNode();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.FloatMax, new SageNodeDefinition(Create));
		}
		
		public override SageNodeType NodeType
		{
			get
			{
				return SageNodeType.FloatMax;
			}			
		}		
		
				
        public SageFloatMaxNode()
        {			
        }		
		

		public override void Init()
		{
			base.Init();
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.FloatMax);
		}
	}
}
