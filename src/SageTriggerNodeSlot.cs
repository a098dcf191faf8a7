using UnityEngine;


namespace SageInternal
{
	/// <summary>
	/// Slot of a trigger node: its name and one output linked to the states it may move to, and
	/// whether the move is forced.
	/// </summary>
	public class SageTriggerNodeSlot : SageBaseNodeSlot
	{
		private static SageTriggerNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageTriggerNodeSlot();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.Trigger, new SageNodeSlotDefinition(Create));
		}

		public override SageNodeSlotType NodeSlotType
		{
			get
			{
				return SageNodeSlotType.Trigger;
			}			
		}

		public string TriggerName
		{
			get { return m_szTriggerName; }
			set { m_szTriggerName = value; }
		}

		// force the change of state rather than a transition
		public bool ForceTransition
		{
			get { return m_bForceTransition; }
			set { m_bForceTransition = value; }
		}

		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();
			if (Outputs.Count == 0)
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.None, SageNodePortDirection.Output);
			}
		}

		public override void ReadFromConfig(SageNodeSlotConfig config)
		{
			base.ReadFromConfig(config);
			m_szTriggerName = Config.Strings.Get("TriggerName", m_szTriggerName);
			m_bForceTransition = Config.Bools.Get("ForceTransition", m_bForceTransition);
		}

		public override SageNodeSlotConfig WriteToConfig()
		{
			Config.Strings.Set("TriggerName", m_szTriggerName);
			Config.Bools.Set("ForceTransition", m_bForceTransition);
			return base.WriteToConfig();
		}

		private string m_szTriggerName = "";
		private bool m_bForceTransition;
	}
}
