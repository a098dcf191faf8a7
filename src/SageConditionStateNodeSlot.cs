using UnityEngine;


namespace SageInternal
{
	/// <summary>
	/// Condition between states: while a state linked to its input is in play, a value input that
	/// passes the threshold takes the graph directly to the cheapest state its output links to. It
	/// never plays itself.
	/// </summary>
	public class SageConditionStateNodeSlot : SageBaseStateNodeSlot
	{
		private const int mc_nValueInputPortIndex = 1;

		private static SageConditionStateNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageConditionStateNodeSlot();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.ConditionState, new SageNodeSlotDefinition(Create));
		}

		public override SageNodeSlotType NodeSlotType
		{
			get { return SageNodeSlotType.ConditionState; }
		}

		// turned on and off by the states linked to the input
		public bool ReactionActive
		{
			get { return m_bReactionActive; }
			set { m_bReactionActive = value; }
		}

		public float Threshold
		{
			get { return m_fThreshold; }
			set { m_fThreshold = value; }
		}

		// react to values above the threshold, else below it
		public bool Greater
		{
			get { return m_bGreater; }
			set { m_bGreater = value; }
		}

		public override bool IsFinished
		{
			get { return true; }
		}

		public override SageStatus Status
		{
			get { return SageStatus.Stopped; }
		}

		public override float StatusPerc
		{
			get { return 0.0f; }
		}

		public override float InTime
		{
			get { return m_fInTime; }
			set { m_fInTime = value; }
		}
		public override float OutTime
		{
			get { return m_fOutTime; }
			set { m_fOutTime = value; }
		}
		public override float InCost
		{
			get { return m_fInCost; }
			set { m_fInCost = value; }
		}

		public override WrapMode WrapMode
		{
			get { return WrapMode.Default; }
		}

		// input from the states, output to the states, then the value input
		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();
			if (Inputs.Count == 0)
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.None, SageNodePortDirection.Input);
			}
			if (Outputs.Count == 0)
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.None, SageNodePortDirection.Output);
			}
			if (Inputs.Count == 1)
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Input);
			}
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);

			object value = Inputs[mc_nValueInputPortIndex].Value;
			if (m_bReactionActive && value != null && (m_bGreater ? (float)value > m_fThreshold : (float)value < m_fThreshold))
			{
				SageBaseStateNode state = SageStateGraph.FindCheapestLinkedState(Outputs[0]);
				if (state != null)
				{
					(Graph as SageStateGraph).TransitionToState(state, true);
				}
			}
		}

		public override void ReadFromConfig(SageNodeSlotConfig config)
		{
			base.ReadFromConfig(config);
			m_fThreshold = Config.Floats.Get("Threshold", m_fThreshold);
			m_bGreater = Config.Bools.Get("Greater", m_bGreater);
			m_fInTime = Config.Floats.Get("InTime", m_fInTime);
			m_fOutTime = Config.Floats.Get("OutTime", m_fOutTime);
			m_fInCost = Config.Floats.Get("InCost", m_fInCost);
		}

		public override SageNodeSlotConfig WriteToConfig()
		{
			Config.Floats.Set("Threshold", m_fThreshold);
			Config.Bools.Set("Greater", m_bGreater);
			Config.Floats.Set("InTime", m_fInTime);
			Config.Floats.Set("OutTime", m_fOutTime);
			Config.Floats.Set("InCost", m_fInCost);
			return base.WriteToConfig();
		}

		private bool m_bReactionActive;
		private float m_fThreshold;
		private bool m_bGreater = true;

		private float m_fInTime = 0.25f;
		private float m_fOutTime = 0.25f;
		private float m_fInCost = 1.0f;
	}
}
