using System;
using System.Collections.Generic;
using UnityEngine;


namespace SageInternal
{	
	/// <summary>
	/// Base graph node: owns its slots, passes update, status and activity on to them, and saves
	/// its settings and slots through a config dictionary.
	/// </summary>
	public class SageBaseNode : ISageNode, ISageConfigOwner
{		
	public SageBaseNode()
	{
	}

	// initial setup of things
	public virtual void Init()
	{
	}

	// post initialization
	// not applicable for all types of node
	public virtual void PostInit()
	{		
	}
	
	// notify node slots that the graph status has changed
	// not applicable for all types of node
	public virtual void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus)
	{
		for (int i=0; i<Slots.Count; i++)
		{
			Slots[i].OnGraphStatusChanged(oldStatus, newStatus);
		}
	}

	// check to see if any slots are active (ie their graph branch is active)
	// not applicable for all types of node
	public virtual bool IsActive()
	{
		for (int i=0; i<Slots.Count; i++)
		{
			if (Slots[i].IsActive())
			{
				return true;
			}
		}

		return false;
	}

	// called per engine update cycle
	public virtual void Update(float deltaTime)
	{
		for (int i=0; i<m_oSlots.Count; i++)
		{
			m_oSlots[i].Update(deltaTime);
		}
	}


	public ISageEditorNode Editor
	{
		get {return m_oEditor; }
		set {m_oEditor = value;}
	}

	public ISageGraph Parent
	{
		get {return m_oParent; }
		set {m_oParent = value;}
	}

	// if no Parent graph is set, this node has no graph
	public ISageGraph Graph
	{
		get { return Parent;  }
	}
	public ISageLibrary Library
	{
		get
		{
			if (Graph != null)
			{
				return Graph.Library;
			}
			return null;
		}
	}

	public virtual SageNodeType NodeType
	{
		get
		{
			return SageNodeType.Base;
		}
	}

	public List<ISageNodeSlot> Slots
	{
		get
		{
			return m_oSlots;
		}
	}
	public bool AddSlot(ISageNodeSlot slot)
	{
		// The same slot is never added twice; the return value tells whether the list changed.
		if (!m_oSlots.Contains(slot))
		{
			m_oSlots.Add(slot);
			slot.Parent = this;
			return true;
		}

		return false;
	}
	public bool RemoveSlot(ISageNodeSlot slot)
	{
		if (m_oSlots.Contains(slot))
		{
			m_oSlots.Remove(slot);
			slot.Parent = null;
			return true;
		}

		return false;
	}
	public void ClearAllSlots()
	{
		// Walks backwards so the loop stays correct if SageFactory.RemoveNodeSlot takes the slot
		// out of m_oSlots.
		for (int i=m_oSlots.Count-1; i>=0; i--)
		{
			SageFactory.RemoveNodeSlot(m_oSlots[i]);
		}
	}

	
	public string Guid
	{
		get
		{
			if (m_oGuid.Length <= 0)
			{
				m_oGuid = System.Guid.NewGuid().ToString();
			}
			return m_oGuid;
		}
	}

	public SageConfigDictionary Config
	{
		get
		{
			return m_oConfig;
		}
	}

	public virtual void ReadFromConfig(SageNodeConfig config)
	{
		// At play time with no editor attached, the node shares the source config instead of a
		// copy, so Set calls in WriteToConfig also change it.
		m_oConfig = (UnityEngine.Application.isPlaying) && (Editor==null) ? config.NodeConfig : config.NodeConfig.Clone();
		m_oGuid = Config.Strings.Get("Guid", "");

		// Old slots go first so a reload does not keep stale slots next to the new ones.
		ClearAllSlots();

		for (int i=0; i<config.NodeSlotConfigs.Count; i++)
		{
			// The slot type stored by the slot's WriteToConfig chooses the factory; a missing
			// entry falls back to Base.
			SageNodeSlotType slotType = (SageNodeSlotType)config.NodeSlotConfigs[i].NodeSlotConfig.Ints.Get("NodeSlotType", (int)SageNodeSlotType.Base);
			SageFactory.CreateNodeSlot(this, slotType, config.NodeSlotConfigs[i]);
		}
	}
	
	public virtual SageNodeConfig WriteToConfig()
	{
		// The node type is stored for the factory to use when loading.
		Config.Ints.Set("NodeType", (int)NodeType);
		Config.Strings.Set("Guid", Guid);

		SageNodeConfig ret = new SageNodeConfig();
		ret.NodeConfig = Config.Clone();

		for (int i=0; i<m_oSlots.Count; i++)
		{
			ret.NodeSlotConfigs.Add(m_oSlots[i].WriteToConfig());
		}
		
		return ret;
	}
	
	
	public void ClearConfig()
	{
		m_oConfig = null;
	}

	
	private ISageEditorNode m_oEditor;
	private ISageGraph m_oParent;
	
	private List<ISageNodeSlot> m_oSlots = new List<ISageNodeSlot>();
	
	private SageConfigDictionary m_oConfig = new SageConfigDictionary();

	private string m_oGuid="";
};}
