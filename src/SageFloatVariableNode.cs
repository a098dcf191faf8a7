/*
 * Adds the FloatVariable node type: Register puts Create into SageFactory, and Init gives each new
 * node one FloatVariable slot after the base setup.
 */
using UnityEngine;

namespace SageInternal
{
	public class SageFloatVariableNode : SageBaseNode
	{
		#region Properties

		#endregion

		#region Init/Cleanup

		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.FloatVariable, new SageNodeDefinition(Create));
		}

		/// <summary>
		/// The node config is not read; each call returns a fresh, unconfigured node.
		/// </summary>
		private static SageFloatVariableNode Create(SageNodeConfig nodeConfig)
		{
			return new SageFloatVariableNode();
		}

		public override void Init()
		{
			base.Init();

			SageFactory.CreateNodeSlot(this, SageNodeSlotType.FloatVariable);
		}

		#endregion

		public override SageNodeType NodeType { get { return SageNodeType.FloatVariable; } }
	}
}
