/*
 * Defines a node kind that registers its construction with the factory. Its Init runs the base
 * node setup and then adds a float min slot, which does the computing.
 */
using UnityEngine;


namespace SageInternal
{
	public class SageFloatMinNode : SageBaseNode
	{
		private static SageFloatMinNode Create(SageNodeConfig nodeConfig)
		{
			return new SageFloatMinNode();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.FloatMin, new SageNodeDefinition(Create));
		}
		
		public override SageNodeType NodeType
		{
			get
			{
				return SageNodeType.FloatMin;
			}			
		}		
		
				
        public SageFloatMinNode()
        {			
        }		
		

		public override void Init()
		{
			base.Init();
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.FloatMin);
		}
	}
}
