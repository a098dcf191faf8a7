/*
 * Registers a factory for the parallel state-machine slot type. It behaves like its base slot,
 * except that the base skips creating default ports for this type.
 */
using UnityEngine;

namespace SageInternal
{
	public class SageParallelStateMachineStateNodeSlot : SageStateMachineStateNodeSlot
	{
		private static SageParallelStateMachineStateNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageParallelStateMachineStateNodeSlot();
		}
		
		public new static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.ParallelStateMachineState, new SageNodeSlotDefinition(Create));
		}

		public override SageNodeSlotType NodeSlotType
		{
			get{ return SageNodeSlotType.ParallelStateMachineState; }
		}
	}
}
