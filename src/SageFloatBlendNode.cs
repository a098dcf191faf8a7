using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// One-dimensional blend: a controller slot whose input value weights the entry slots around
	/// it. A new node holds entries at 0 and 1.
	/// </summary>
	public class SageFloatBlendNode : SageBaseNode
	{
		#region Init/Cleanup

		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.FloatBlend, new SageNodeDefinition(Create));
		}

		private static SageFloatBlendNode Create(SageNodeConfig nodeConfig)
		{
			return new SageFloatBlendNode();
		}

		public override void Init()
		{
			base.Init();

			SageFactory.CreateNodeSlot(this, SageNodeSlotType.FloatBlendController);
			(SageFactory.CreateNodeSlot(this, SageNodeSlotType.FloatBlendEntry) as SageFloatBlendEntryNodeSlot).Value = 0.0f;
			(SageFactory.CreateNodeSlot(this, SageNodeSlotType.FloatBlendEntry) as SageFloatBlendEntryNodeSlot).Value = 1.0f;
		}

		public override SageNodeType NodeType { get { return SageNodeType.FloatBlend; } }

		#endregion
	}
}
