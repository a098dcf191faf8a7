using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// An entry of a float blend node: the input value it sits at, and one float output carrying
	/// the weight the controller gives it.
	/// </summary>
	public class SageFloatBlendEntryNodeSlot : SageBaseNodeSlot
	{
		private float m_fValue;

		private static SageFloatBlendEntryNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageFloatBlendEntryNodeSlot();
		}

		public static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.FloatBlendEntry, new SageNodeSlotDefinition(Create));
		}

		public override SageNodeSlotType NodeSlotType { get { return SageNodeSlotType.FloatBlendEntry; } }

		// the input value at which this entry has full weight
		public float Value
		{
			get { return m_fValue; }
			set { m_fValue = value; }
		}

		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();

			if (Outputs.Count == 0)
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Output);
			}
		}

		public override void ReadFromConfig(SageNodeSlotConfig config)
		{
			base.ReadFromConfig(config);

			m_fValue = Config.Floats.Get("Value", m_fValue);
		}

		public override SageNodeSlotConfig WriteToConfig()
		{
			Config.Floats.Set("Value", m_fValue);

			return base.WriteToConfig();
		}
	}
}
