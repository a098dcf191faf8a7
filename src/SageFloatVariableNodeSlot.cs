using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// Puts the value of a library float variable, named by its guid, on its float output: once
	/// at PostInit and again on each change of the variable.
	/// </summary>
	public class SageFloatVariableNodeSlot : SageBaseNodeSlot
	{
		private string m_szVariableGuid = "";
		private ISageFloatVariable m_oVariable;

		private static SageFloatVariableNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageFloatVariableNodeSlot();
		}

		public static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.FloatVariable, new SageNodeSlotDefinition(Create));
		}

		public override SageNodeSlotType NodeSlotType { get { return SageNodeSlotType.FloatVariable; } }

		// the guid of the library variable
		public string VariableGuid
		{
			get { return m_szVariableGuid; }
			set { m_szVariableGuid = value; }
		}

		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();

			if (Outputs.Count == 0)
			{
				SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Output);
			}
		}

		public override void PostInit()
		{
			base.PostInit();

			ISageFloatVariable variable = null;
			for (int i = 0; i < Library.Variables.Count; i++)
			{
				if (Library.Variables[i].Guid == m_szVariableGuid && Library.Variables[i] is ISageFloatVariable)
				{
					variable = Library.Variables[i] as ISageFloatVariable;
				}
			}

			if (variable != null)
			{
				// PostInit runs again when the library's target changes: subscribe only once.
				if (variable != m_oVariable)
				{
					if (m_oVariable != null)
					{
						m_oVariable.OnChanged -= OnVariableChanged;
					}
					variable.OnChanged += OnVariableChanged;
					m_oVariable = variable;
				}
				Outputs[0].Value = variable.Value;
			}
		}

		private void OnVariableChanged(SageVariableType type, object value)
		{
			Outputs[0].Value = value;
		}

		public override void ReadFromConfig(SageNodeSlotConfig config)
		{
			base.ReadFromConfig(config);

			m_szVariableGuid = Config.Strings.Get("VariableGuid", m_szVariableGuid);
		}

		public override SageNodeSlotConfig WriteToConfig()
		{
			Config.Strings.Set("VariableGuid", m_szVariableGuid);

			return base.WriteToConfig();
		}
	}
}
