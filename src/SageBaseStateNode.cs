using UnityEngine;


namespace SageInternal
{
	/// <summary>
	/// Node of a state graph whose first slot is its state slot, known to the graph by its name.
	/// </summary>
	public abstract class SageBaseStateNode : SageBaseNode
	{
		// the state slot, null while the node has no slots
		public SageBaseStateNodeSlot StateSlot
		{
			get
			{
				if (Slots.Count > 0)
				{
					return Slots[0] as SageBaseStateNodeSlot;
				}
				return null;
			}
		}

		public string Name
		{
			get { return m_szName; }
			set { m_szName = value; }
		}

		public override void ReadFromConfig(SageNodeConfig config)
		{
			base.ReadFromConfig(config);
			m_szName = Config.Strings.Get("Name", m_szName);
		}

		public override SageNodeConfig WriteToConfig()
		{
			Config.Strings.Set("Name", m_szName);
			return base.WriteToConfig();
		}

		private string m_szName = "Default";
	}
}
