/*
 * Turns a direction value into blend weights across eight float outputs. Each output stands for a
 * direction at index/8 of a full turn, and a value of 1.0 wraps back to output 0. Input port 0
 * carries the direction and input port 1 a multiplier. OnInputValueChanged stores each one and
 * calls UpdateBlendOutputs, which finds the linked outputs on either side of the direction, splits
 * the weight between them linearly and writes zero to every other linked output. SageFactory
 * builds this type only after Register has run, and PostInit marks the direction as not yet
 * received.
 */
using System;

using UnityEngine;

namespace SageInternal
{
	public class SageDirectionBlendNodeSlot : SageBaseNodeSlot
	{
		/// <summary>
		/// The config is ignored here; SageFactory.CreateNodeSlot reads it into the new slot after
		/// construction.
		/// </summary>
		private static SageDirectionBlendNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageDirectionBlendNodeSlot();
		}

		public static void Register()
		{
			// Called from SageFactory.RegisterAll; the factory refuses a second registration of
			// DirectionBlend and keeps the first one.
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.DirectionBlend, new SageNodeSlotDefinition(Create));
		}

		public override SageNodeSlotType NodeSlotType { get { return SageNodeSlotType.DirectionBlend; } }
		
		/// <summary>
		/// Scales every nonzero weight written by UpdateBlendOutputs. It is set from input port 1
		/// and starts at 1, so weights pass through unchanged.
		/// </summary>
		private float m_fOutputMultiplier = 1f;
		private const int mc_nOutputBlendPortIndex = 0;

		/// <summary>
		/// Direction from input port 0, as a fraction of a full turn; output i sits at i/8, so 0.25
		/// is output 2.
		/// </summary>
		private float m_fValue;

		public SageDirectionBlendNodeSlot()
			: base()
		{

		}

		public override void Init()
		{
			base.Init();
		}

		public override void PostInit()
		{
			base.PostInit();

			// Reset after base setup, so a multiplier that arrives before any direction does not
			// blend an unset value.
			m_fValue = Single.NegativeInfinity;
		}

		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();

			// These loops only top up the counts, so ports already restored from config are kept.
			// Input 0 is the direction and input 1 the multiplier.
			while (Inputs.Count < 2)
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Input);
			}

			// UpdateBlendOutputs indexes outputs 0 to 7 directly and relies on all eight existing.
			while (Outputs.Count < 8)
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Output);
			}
		}

		public void UpdateBlendOutputs()
		{
			float blendValue = m_fValue;

			int directionAIndex = int.MinValue;
			int directionBIndex = int.MaxValue;

			// The lowest and highest linked outputs, used below to wrap a direction that falls
			// outside them.
			int outputLowestIndex = int.MaxValue;
			int outputHighestIndex = int.MinValue;

			for (int index = 0; index < 8; ++index)
			{
				if (Outputs[index].Links.Count > 0)
				{
					if (index < outputLowestIndex)
					{
						outputLowestIndex = index;
					}

					if (index > outputHighestIndex)
					{
						outputHighestIndex = index;
					}
				}
			}

			// Runs to 8 inclusive, so value 1.0 checks output 0 again as the end of the turn. A
			// becomes the highest linked index at or below the value; B becomes the lowest linked
			// index above A that is at or above the value. With outputs 0, 2 and 4 linked and
			// value 0.3, A ends at 2 (0.25) and B at 4 (0.5).
			for (int index = 0; index <= 8; ++index)
			{
				int tempIndex = index;

				while (tempIndex >= 8)
				{
					tempIndex -= 8;
				}

				if (Outputs[tempIndex].Links.Count > 0)
				{
					float indexValue = index / 8f;

					// An exact hit gives a single output: A is cleared, so the B-only branch below
					// writes the full multiplier to it and zero elsewhere.
					if (blendValue == indexValue)
					{
						//it's dead on!
						directionAIndex = int.MinValue;
						directionBIndex = index;
						break;
					}

					if (blendValue >= indexValue)
					{
						//it's at or higher than this index, this is our lower range
						if (index > directionAIndex)
						{
							directionAIndex = index;
						}
					}

					if (blendValue <= indexValue)
					{
						//it's at or lower than this index, this is our upper range
						if (index < directionBIndex && index > directionAIndex && directionAIndex >= 0)
						{
							directionBIndex = index;
						}
					}
				}
			}

			// No upper neighbour was found. The pair becomes the highest linked output and the
			// lowest linked output shifted up a full turn.
			if (directionBIndex == int.MaxValue)
			{
				float lowestIndexValue = outputLowestIndex / 8f;
				float highestIndexValue = outputHighestIndex / 8f;

				if (blendValue < lowestIndexValue || blendValue > highestIndexValue)
				{
					//if the blend direction is out of bounds, we want to interpolate between these values
					directionAIndex = outputHighestIndex;
					directionBIndex = outputLowestIndex + 8;
				}

				// Example with outputs 2 and 4 linked and value 0.1: A is 4 (0.5), B is 10 (1.25)
				// and the value becomes 1.1. That gives B a weight of (1.1 - 0.5) / 0.75 = 0.8, on
				// output 2, and output 4 a weight of 0.2.
				if (blendValue < lowestIndexValue)
				{
					//if the blend direction is less than the lowest index value, add one so we get the correct direction
					blendValue += 1f;
				}
			}

			if (directionAIndex != int.MinValue && directionBIndex != int.MaxValue)
			{
				float directionAValue = directionAIndex / 8f;
				float directionBValue = directionBIndex / 8f;

				// Fraction of the way from A to B; with A at 0.25, B at 0.5 and value 0.3 this is
				// 0.2, so A gets 0.8 and B gets 0.2.
				float directionValue = (blendValue - directionAValue) / (directionBValue - directionAValue);

				float directionAOutputValue = 1f - directionValue;
				float directionBOutputValue = directionValue;
				
				// Folds indices shifted by a full turn back onto real outputs, for example 10 to 2
				// or 8 to 0.
				while (directionAIndex >= 8)
				{
					directionAIndex -= 8;
				}

				while (directionBIndex >= 8)
				{
					directionBIndex -= 8;
				}

				// Unlinked outputs are left untouched; every linked output other than the pair is
				// set to 0.
				for (int index = 0; index < Outputs.Count; ++index)
				{
					if (Outputs[index].Links.Count > 0)
					{
						if (index == directionAIndex)
						{
							Outputs[index].Value = directionAOutputValue * m_fOutputMultiplier;
						}
						else if (index == directionBIndex)
						{
							Outputs[index].Value = directionBOutputValue * m_fOutputMultiplier;
						}
						else
						{
							Outputs[index].Value = 0f;
						}
					}
				}
			}
			else if (directionAIndex != int.MinValue)
			{
				// Only a lower neighbour is known, so that output takes the full multiplier.
				while (directionAIndex >= 8)
				{
					directionAIndex -= 8;
				}

				for (int index = 0; index < Outputs.Count; ++index)
				{
					if (Outputs[index].Links.Count > 0)
					{
						Outputs[index].Value = index == directionAIndex ? 1f * m_fOutputMultiplier : 0f;
					}
				}
			}
			else if (directionBIndex != int.MaxValue)
			{
				// Reached on an exact hit; index 8 folds back to output 0.
				while (directionBIndex >= 8)
				{
					directionBIndex -= 8;
				}

				for (int index = 0; index < Outputs.Count; ++index)
				{
					if (Outputs[index].Links.Count > 0)
					{
						Outputs[index].Value = index == directionBIndex ? 1f * m_fOutputMultiplier : 0f;
					}
				}
			}
			else //directionAIndex and directionBIndex are invalid
			{
				// Neither neighbour is known, so the raw direction times the multiplier goes to
				// every linked output.
				for (int index = 0; index < Outputs.Count; ++index)
				{
					if (Outputs[index].Links.Count > 0)
					{
						Outputs[index].Value = m_fValue * m_fOutputMultiplier;
					}
				}
			}
		}

		public override void OnInputValueChanged(ISageNodePort source, int portIndex, object value)
		{
			// Only float sources are handled. Each port triggers a recalculation only when its
			// value actually changes.
			if (source != null && source.VariableType == SageVariableType.Float)
			{
				if (portIndex == 0)
				{
					float newValue = (float)value;

					if (newValue != m_fValue)
					{
						m_fValue = newValue;

						UpdateBlendOutputs();
					}
				}
				else if (portIndex == 1)
				{
					float newValue = (float)value;

					if (newValue != m_fOutputMultiplier)
					{
						m_fOutputMultiplier = newValue;

						// No direction has arrived yet while the value is still negative infinity.
						if (m_fValue != Single.NegativeInfinity)
							UpdateBlendOutputs();
					}
				}
			}
		}
	}
}
