/*
 * A slot that writes the smallest of its float inputs to every float output whenever a float input
 * changes. It starts with two float inputs and one float output, each created only if missing, and
 * registers its construction with the factory.
 */
using UnityEngine;


namespace SageInternal
{
	public class SageFloatMinNodeSlot : SageBaseNodeSlot
	{
		private static SageFloatMinNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageFloatMinNodeSlot();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.FloatMin, new SageNodeSlotDefinition(Create));
		}
		
		public SageFloatMinNodeSlot()
        {
        }

		public override SageNodeSlotType NodeSlotType
		{
			get
			{
				return SageNodeSlotType.FloatMin;
			}			
		}

		/// <summary>
		/// Recomputes from every input, not just the one that changed, and ignores unset inputs. A
		/// change from a non-float source is ignored.
		/// </summary>
		public override void OnInputValueChanged(ISageNodePort source, int portIndex, object value)
		{
			if ( source.VariableType == SageVariableType.Float )
			{
				// Starting at positive infinity lets any input be the smallest. Example: inputs 2
				// and 3 give 2.
				float min = float.PositiveInfinity;
				int count = 0;

				// Collect values.
				for ( int i=0; i<Inputs.Count; i++ )
				{
					if ( Inputs[i].VariableType == SageVariableType.Float && Inputs[i].Value != null )
					{
						min = Mathf.Min(min, (float)Inputs[i].Value);
						count++;
					}
				}
				
				// Update outputs.
				if ( count > 0 )
				{
					for ( int i=0; i<Outputs.Count; i++ )
					{
						if ( Outputs[i].VariableType == SageVariableType.Float )
						{
							Outputs[i].Value = min;
						}
					}
				}
			}
		}		


		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();
			// The two checks run in sequence: zero inputs become two, one becomes two, and a slot
			// loaded with more keeps them all.
			if ( Inputs.Count == 0 )
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Input);
			}
			if ( Inputs.Count == 1 )
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Input);
			}
			if ( Outputs.Count == 0 )
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Output);
			}
		}		
	}
}
