/*
 * Provides the base for named library variables whose settings live in a SageConfigDictionary.
 * ReadFromConfig loads the dictionary and then takes the name and guid from it. WriteToConfig puts
 * the current fields back and returns a cloned config. Subclasses override VariableType and the
 * Init, PostInit and Update hooks, and call OnValueChanged to raise OnChanged.
 */
using System;
using UnityEngine;

namespace SageInternal
{
	public class SageBaseVariable : ISageVariable, ISageConfigOwner
	{
		#region Properties
		private ISageEditorVariable m_oEditor;
		public ISageEditorVariable Editor
		{
			get
			{
				return m_oEditor;
			}
			set
			{
				m_oEditor = value;
			}
		}

		private string m_szName = "Default";
		public string Name
		{
			get
			{
				return m_szName;
			}
			set
			{
				if (m_szName != value)
				{
					m_szName = value;
				}
			}
		}

		private ISageLibrary m_oParent;
		public ISageLibrary Parent
		{
			get
			{
				return m_oParent;
			}
			set
			{
				m_oParent = value;
			}
		}

		public virtual SageVariableType VariableType
		{
			get
			{
				return SageVariableType.None;
			}
		}
		#endregion

		#region SageConfigOwner Properties

		private string m_oGuid = "";
		public string Guid
		{
			get
			{
				// A guid is made on first read when the stored one is empty; ReadFromConfig sets
				// it to "" when the config has no "Guid" key, so such variables get a fresh guid
				// here.
				if (m_oGuid.Length <= 0)
				{
					m_oGuid = System.Guid.NewGuid().ToString();
				}
				return m_oGuid;
			}
		}

		private SageConfigDictionary m_oConfig = new SageConfigDictionary();
		public SageConfigDictionary Config
		{
			get
			{
				return m_oConfig;
			}
		}

		public virtual void ReadFromConfig(SageVariableConfig config)
		{
			// While playing with no editor attached, the incoming dictionary is used directly; in
			// any other case this variable works on its own clone.
			m_oConfig = (Application.isPlaying && Editor == null) ? config.VariableConfig : config.VariableConfig.Clone();

			m_oGuid = Config.Strings.Get("Guid", "");
			m_szName = Config.Strings.Get("Name", "Default");
		}

		public virtual SageVariableConfig WriteToConfig()
		{
			// The fields are written into Config first, so the clone below carries the current
			// type, name and guid.
			Config.Ints.Set("VariableType", (int)VariableType);
			Config.Strings.Set("Name", Name);
			Config.Strings.Set("Guid", Guid);

			//Generate output config
			SageVariableConfig aReturn = new SageVariableConfig();
			aReturn.VariableConfig = Config.Clone();

			return aReturn;
		}

		public void ClearConfig()
		{
			// Config stays null until ReadFromConfig assigns a dictionary again.
			m_oConfig = null;
		}
		#endregion

		#region SageVariable Implementation
		public override string ToString()
		{
			return Name;
		}

		public virtual void Init()
		{
		}

		public virtual void PostInit()
		{
		}

		public event OnSageVariableChangedDelegate OnChanged;
		protected void OnValueChanged(System.Object value)
		{
			// The event is null when nothing is subscribed.
			if (OnChanged != null)
			{
				OnChanged(VariableType, value);
			}
		}

		public virtual void Update(float deltaTime)
		{
		}
		#endregion
	}
}
