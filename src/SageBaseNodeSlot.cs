/*
 * Provides the default slot between a node and its ports: it holds separate input and output port
 * lists, reaches its graph and library through the parent node, and forwards status changes and
 * activity checks to every port. ReadFromConfig rebuilds the ports through the factory from saved
 * entries, while WriteToConfig stamps the slot type and Guid into Config before snapshotting it
 * with each port's config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace SageInternal
{		
	public class SageBaseNodeSlot : ISageNodeSlot, ISageConfigOwner
{	
	public SageBaseNodeSlot()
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
	
	// notify node slot that the graph status has changed
	// not applicable for all types of node
	public virtual void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus)
	{
		for (int i=0; i<Inputs.Count; i++)
		{
			Inputs[i].OnGraphStatusChanged(oldStatus, newStatus);
		}
		for (int i=0; i<Outputs.Count; i++)
		{
			Outputs[i].OnGraphStatusChanged(oldStatus, newStatus);
		}
	}


	// ensures that all required ports are created
	public virtual void EnsureAllPortsCreated()
	{
	}

	// check to see if any ports are active (ie their graph branch is active)
	// not applicable for all types of node
	public virtual bool IsActive()
	{
		for (int i=0; i<Inputs.Count; i++)
		{
			if (Inputs[i].IsActive())
			{
				return true;
			}
		}
		for (int i=0; i<Outputs.Count; i++)
		{
			if (Outputs[i].IsActive())
			{
				return true;
			}
		}

		return false;
	}

	// called per engine update cycle
	public virtual void Update(float deltaTime)
	{
	}

	public ISageEditorNodeSlot Editor
	{
		get {return m_oEditor; }
		set {m_oEditor = value;}
	}

	public ISageNode Parent
	{
		get {return m_oParent; }
		set {m_oParent = value;}
	}

	/// <summary>
	/// Walks from slot to node to the node's graph, so a slot without a node, or whose node has no
	/// graph, yields null.
	/// </summary>
	public ISageGraph Graph
	{
		get 
		{
			if (Parent != null)
			{
				return Parent.Parent;
			}
			return null;
		}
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

	/// <summary>
	/// WriteToConfig stores this under NodeSlotType, which the owning node reads back to choose
	/// which slot type the factory builds.
	/// </summary>
	public virtual SageNodeSlotType NodeSlotType
	{
		get
		{
			return SageNodeSlotType.Base;
		}
	}

	
	public string Guid
	{
		get
		{
			// An empty Guid, such as one read from a config without a Guid entry, is replaced by a
			// new one on first access and then stays fixed.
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

	public virtual void ReadFromConfig(SageNodeSlotConfig config)
	{
		// While playing with no editor attached the slot keeps the passed dictionary itself, so
		// later Set calls on Config write into the caller's config; otherwise it keeps a Clone.
		m_oConfig = (UnityEngine.Application.isPlaying) && (Editor==null) ? config.NodeSlotConfig : config.NodeSlotConfig.Clone();
		m_oGuid = Config.Strings.Get("Guid", "");

		// Only empties both lists; unlike RemovePort it leaves each old port's Parent as it was.
		ClearAllPorts();
		
		for (int i=0; i<config.NodePortInputs.Count; i++)
		{
			// The direction comes from the entry's own PortDirection value, defaulting to Input,
			// and is passed to the factory with the port and variable types.
			SageNodePortType nodePortType = (SageNodePortType)config.NodePortInputs[i].NodePortConfig.Ints.Get("PortType", (int)SageNodePortType.Base);
			SageVariableType variableType = (SageVariableType)config.NodePortInputs[i].NodePortConfig.Ints.Get("VariableType", (int)SageVariableType.None);
			SageNodePortDirection dir = (SageNodePortDirection)config.NodePortInputs[i].NodePortConfig.Ints.Get("PortDirection", (int)SageNodePortDirection.Input);

			SageFactory.CreateNodePort(this, nodePortType, variableType, dir, config.NodePortInputs[i]);
		}

		for (int i=0; i<config.NodePortOutputs.Count; i++)
		{
			SageNodePortType nodePortType = (SageNodePortType)config.NodePortOutputs[i].NodePortConfig.Ints.Get("PortType", (int)SageNodePortType.Base);
			SageVariableType variableType = (SageVariableType)config.NodePortOutputs[i].NodePortConfig.Ints.Get("VariableType", (int)SageVariableType.None);
			SageNodePortDirection dir = (SageNodePortDirection)config.NodePortOutputs[i].NodePortConfig.Ints.Get("PortDirection", (int)SageNodePortDirection.Input);

			SageFactory.CreateNodePort(this, nodePortType, variableType, dir, config.NodePortOutputs[i]);
		}
	}

	
	public virtual SageNodeSlotConfig WriteToConfig()
	{
		// Type and Guid are set on the live Config before cloning so the snapshot carries them;
		// reading Guid also fixes a new one if none exists.
		Config.Ints.Set("NodeSlotType", (int)NodeSlotType);
		Config.Strings.Set("Guid", Guid);

		SageNodeSlotConfig ret = new SageNodeSlotConfig();
		ret.NodeSlotConfig = Config.Clone();

		for (int i=0; i<Inputs.Count; i++)
		{
			ret.NodePortInputs.Add(Inputs[i].WriteToConfig());
		}
		for (int i=0; i<Outputs.Count; i++)
		{
			ret.NodePortInputs.Add(Outputs[i].WriteToConfig());
		}

		return ret;
	}
	
	
	public void ClearConfig()
	{
		// Afterwards Config is null and WriteToConfig would throw until ReadFromConfig assigns a
		// new dictionary.
		m_oConfig = null;
	}

	// PORTS

	// handle port value changed
	public virtual void OnInputValueChanged(ISageNodePort source, int portIndex, System.Object value)
	{
	}


	// ports accessors
	public List<ISageNodePort> Inputs
	{
		get { return m_oInputs; }
	}
	public List<ISageNodePort> Outputs
	{
		get { return m_oOutputs; }
	}

	public void ClearAllPorts()
	{
		m_oInputs.Clear();
		m_oOutputs.Clear();
	}
	/// <summary>
	/// Adds the port to the list matching its direction and makes this slot its Parent; null, an
	/// already held port, or any other direction returns false.
	/// </summary>
	public bool AddPort(ISageNodePort port)
	{
		if (port != null)
		{
			if (port.PortDirection == SageNodePortDirection.Input)
			{
				if (!m_oInputs.Contains(port))
				{
					m_oInputs.Add(port);
					port.Parent = this;
					return true;
				}
			}
			else if (port.PortDirection == SageNodePortDirection.Output)
			{
				if (!m_oOutputs.Contains(port))
				{
					m_oOutputs.Add(port);
					port.Parent = this;
					return true;
				}
			}
		}

		return false;
	}

	public bool RemovePort(ISageNodePort port)
	{
		if (port != null)
		{
			if (port.PortDirection == SageNodePortDirection.Input)
			{
				if (m_oInputs.Contains(port))
				{
					m_oInputs.Remove(port);
					port.Parent = null;
					return true;
				}
			}
			else if (port.PortDirection == SageNodePortDirection.Output)
			{
				if (m_oOutputs.Contains(port))
				{
					m_oOutputs.Remove(port);
					port.Parent = null;
					return true;
				}
			}
		}

		return false;
	}




	
	
	private ISageEditorNodeSlot m_oEditor;
	private ISageNode m_oParent;

	private SageConfigDictionary m_oConfig = new SageConfigDictionary();

	private List<ISageNodePort> m_oInputs = new List<ISageNodePort>();
	private List<ISageNodePort> m_oOutputs = new List<ISageNodePort>();

	private string m_oGuid="";
};}
