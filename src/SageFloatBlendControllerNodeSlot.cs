using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// Controller of a float blend node: on a new input value, the two entries around it get
	/// weights by linear interpolation between their values, every other entry 0. Below the
	/// lowest entry or above the highest, that entry gets 1.
	/// </summary>
	public class SageFloatBlendControllerNodeSlot : SageBaseNodeSlot
	{
		private static SageFloatBlendControllerNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageFloatBlendControllerNodeSlot();
		}

		public static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.FloatBlendController, new SageNodeSlotDefinition(Create));
		}

		public override SageNodeSlotType NodeSlotType { get { return SageNodeSlotType.FloatBlendController; } }

		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();

			if (Inputs.Count == 0)
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Input);
			}
		}

		public override void OnInputValueChanged(ISageNodePort source, int portIndex, object value)
		{
			float fValue = (float)value;

			// The nearest entries at or below and at or above the value; an exact match is both.
			SageFloatBlendEntryNodeSlot lower = null;
			SageFloatBlendEntryNodeSlot upper = null;
			for (int i = 0; i < Parent.Slots.Count; i++)
			{
				SageFloatBlendEntryNodeSlot entry = Parent.Slots[i] as SageFloatBlendEntryNodeSlot;
				if (entry != null && entry.Value <= fValue && (lower == null || entry.Value > lower.Value))
				{
					lower = entry;
				}
				if (entry != null && entry.Value >= fValue && (upper == null || entry.Value < upper.Value))
				{
					upper = entry;
				}
			}

			// Example: entries at 0 and 1 and a value of 0.25 give 0.75 and 0.25.
			for (int i = 0; i < Parent.Slots.Count; i++)
			{
				SageFloatBlendEntryNodeSlot entry = Parent.Slots[i] as SageFloatBlendEntryNodeSlot;
				if (entry != null)
				{
					float fWeight = 0.0f;
					if (entry == lower)
					{
						fWeight = (upper == null || upper.Value == lower.Value) ? 1.0f : (upper.Value - fValue) / (upper.Value - lower.Value);
					}
					else if (entry == upper)
					{
						fWeight = (lower == null) ? 1.0f : (fValue - lower.Value) / (upper.Value - lower.Value);
					}
					entry.Outputs[0].Value = fWeight;
				}
			}
		}
	}
}
