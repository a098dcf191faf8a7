/*
 * Adds the DirectionBlend node type: Register puts Create into SageFactory, and Init gives each
 * new node one DirectionBlend slot after the base setup.
 */
using UnityEngine;

namespace SageInternal
{
	public class SageDirectionBlendNode : SageBaseNode
	{
		#region Properties

		#endregion

		#region Init/Cleanup

		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.DirectionBlend, new SageNodeDefinition(Create));
		}

		/// <summary>
		/// The node config is not read; each call returns a fresh, unconfigured node.
		/// </summary>
		private static SageDirectionBlendNode Create(SageNodeConfig nodeConfig)
		{
			return new SageDirectionBlendNode();
		}

		public override void Init()
		{
			base.Init();

			SageFactory.CreateNodeSlot(this, SageNodeSlotType.DirectionBlend);
		}

		public override SageNodeType NodeType { get { return SageNodeType.DirectionBlend; } }

		#endregion
	}
}
