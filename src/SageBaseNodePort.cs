/*
 * A port on a node slot that holds a value and keeps its links; an output pushes each changed
 * value through every link. Loading takes two passes. ReadFromConfig restores a port's settings
 * and queues it with its config in two static lists. Once the graph's ports exist,
 * ProcessPendingConnections looks up each queued output's saved target guids and creates the
 * links. WriteToConfig saves those target guids from an output's links so a later load can rebuild
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace SageInternal
{
	public class SageBaseNodePort : ISageNodePort
	{
		/// <summary>
		/// Walks both queues in step, so index i in each belongs to the same port. Only outputs
		/// create links, because only outputs save target guids, and a guid with no matching port
		/// is skipped without error. Clearing both queues at the end lets a later load start from
		/// empty.
		/// </summary>
		public static void ProcessPendingConnections(ISageGraph graph)
		{
			for ( int i=0; i<ms_oPendingConnectionPorts.Count; i++ )
			{
				SageBaseNodePort port = ms_oPendingConnectionPorts[i];
				SageNodePortConfig portConfig = ms_oPendingConnectionConfigs[i];
				
				if ( port.PortDirection == SageNodePortDirection.Output )
				{
					for ( int p=0; p<portConfig.NodePortLinkGuids.Count; p++ )
					{
						string guid = portConfig.NodePortLinkGuids[p];

						ISageNodePort targetPort = FindPort(graph, guid);
						if ( targetPort != null )
						{
							SageFactory.CreateNodeLink(SageNodeLinkType.Base, port, targetPort);							
						}
					}
				}
			}
			ms_oPendingConnectionPorts.Clear();
			ms_oPendingConnectionConfigs.Clear();
		}
		
		
		/// <summary>
		/// Linear search over every node and slot, checking inputs before outputs; it returns the
		/// first port with a matching guid, or null. Reading Guid on a port that has none gives
		/// that port a fresh guid as a side effect.
		/// </summary>
		public static ISageNodePort FindPort(ISageGraph graph, string guid)
		{
			for ( int n=0; n<graph.Nodes.Count; n++ )
			{		
                for ( int s=0; s<graph.Nodes[n].Slots.Count; s++ )
                {
                    for ( int i=0; i<graph.Nodes[n].Slots[s].Inputs.Count; i++ )
                    {
                        if (graph.Nodes[n].Slots[s].Inputs[i] != null
                             && graph.Nodes[n].Slots[s].Inputs[i].Guid == guid)
                        {
                            return graph.Nodes[n].Slots[s].Inputs[i];
                        }
                    }
                    for ( int i=0; i<graph.Nodes[n].Slots[s].Outputs.Count; i++ )
                    {
                        if (graph.Nodes[n].Slots[s].Outputs[i] != null
                             && graph.Nodes[n].Slots[s].Outputs[i].Guid == guid)
                        {
                            return graph.Nodes[n].Slots[s].Outputs[i];
                        }
                    }
                }                
			}			
			return null;
		}
		
		public ISageEditorNodePort Editor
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
		
		public ISageNodeSlot Parent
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
		
		/// <summary>
		/// Climbs from the slot two levels up; it is null when the slot or the level above it is
		/// missing.
		/// </summary>
		public ISageGraph Graph
		{
			get
			{
				if ( Parent != null && Parent.Parent != null )
				{
					return Parent.Parent.Parent;	
				}
				return null;
			}
		}
		
		public ISageLibrary Library
		{
			get
			{
				if ( Graph != null )
				{
					return Graph.Library;
				}
				return null;
			}			
		}

		public SageNodePortType PortType
		{
			get
			{
				return m_ePortType;
			}			
		}	
		
		public SageNodePortDirection PortDirection
		{
			get
			{
				return m_ePortDirection;
			}			
		}
		
		public SageVariableType VariableType
		{
			get
			{
				return m_eVariableType;
			}			
		}
		
		public List<ISageNodeLink> Links
		{
			get
			{
				return m_oLinks;
			}
		}
		
		public object Value
		{
			get
			{
				return m_oValue;
			}
			
			set
			{
				// Value is typed object, so this compares references: setting a boxed float equal
				// to the current one still counts as a change, notifies the editor and pushes the
				// value through the links again.
				if ( m_oValue != value )
				{
					m_oValue = value;
					
					if ( m_oEditor != null )
					{
						m_oEditor.OnValueChanged();	
					}
				
					if ( PortDirection == SageNodePortDirection.Output )
					{
						for ( int i=0; i<Links.Count; i++ )
						{
							Links[i].SetValue(this, m_oValue);
						}
					}						
				}	
			}			
		}
		
		public bool SingleLink
		{
			get
			{
				return m_bSingleLink;
			}			
		}	


		private ISageEditorNodePort m_oEditor;		
		private ISageNodeSlot m_oParent;
		private List<ISageNodeLink> m_oLinks = new List<ISageNodeLink>(); 
		private SageNodePortType m_ePortType;
		private SageNodePortDirection m_ePortDirection = SageNodePortDirection.Output;
		private SageVariableType m_eVariableType = SageVariableType.Float;
		private object m_oValue;
		private bool m_bSingleLink;

		private string m_oGuid = "";
		private SageConfigDictionary m_oConfig = new SageConfigDictionary();

		
		/// <summary>
		/// Static queues shared by every port, filled by ReadFromConfig and emptied by
		/// ProcessPendingConnections. The two lists must stay the same length and order.
		/// </summary>
		private static List<SageBaseNodePort> ms_oPendingConnectionPorts = new List<SageBaseNodePort>();
		private static List<SageNodePortConfig> ms_oPendingConnectionConfigs = new List<SageNodePortConfig>();


	    public SageBaseNodePort(
			SageNodePortDirection portDirection,
			SageVariableType variableType,
			bool singleLink)
		{
			m_ePortDirection = portDirection;
			m_eVariableType = variableType;
			m_bSingleLink = singleLink;
		}
        
		
		/// <summary>
		/// Accepts only a port of the other direction on a different slot and a different owner of
		/// that slot, with no existing link between the two ports either way. Variable types are
		/// not compared.
		/// </summary>
		public bool CanLink(ISageNodePort target)
		{
			if ( target == null
				 || target == this // link to itself
				 || target.Parent == this.Parent // same parent
				 || target.Parent.Parent == this.Parent.Parent // same state
				 || target.PortDirection == this.PortDirection) // same direction
			{
				return false;
			}
			
			// Check for duplicates
			ISageNodeLink existingLink = GetLink(target);
			if ( existingLink != null )
			{
				return false;
			}
			
			return true;	
		}
		
		
		public bool AddLink(ISageNodeLink link)
		{
			if ( !m_oLinks.Contains(link) )
			{
				m_oLinks.Add(link);
				return true;
			}
			return false;
		}
		
		public bool RemoveLink(ISageNodeLink link)
		{
			if ( m_oLinks.Contains(link) )
			{
				m_oLinks.Remove(link);
				return true;
			}
			return false;			
		}
		
		
		/// <summary>
		/// Matches a link in either direction, so CanLink rejects a second link between the same
		/// two ports whichever one starts it.
		/// </summary>
		public ISageNodeLink GetLink(ISageNodePort target)
		{
			for ( int i=0; i<m_oLinks.Count; i++ )
			{
				if ( (m_oLinks[i].Source == this && m_oLinks[i].Target == target)
					 || (m_oLinks[i].Source == target && m_oLinks[i].Target == this) )
				{
					return m_oLinks[i];
				}
			}
			return null;
		}

		
		
		public virtual void Init()
		{
		}
		
		
		/// <summary>
		/// Pushes the current value, even null, to every link of an output. Links made after the
		/// value was set would otherwise never receive it.
		/// </summary>
		public virtual void PostInit()
		{
			if ( PortDirection == SageNodePortDirection.Output )
			{
				for ( int i=0; i<Links.Count; i++ )
				{
					Links[i].SetValue(this, m_oValue);
				}
			}			
		}		


		/// <summary>
		/// On a change to Stopped the value is pushed once more before the links hear of the
		/// status. An input port does nothing here.
		/// </summary>
		public virtual void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus)
		{
			// About to stop or transition. Reassert source values one more time.
			if ( PortDirection == SageNodePortDirection.Output )
			{
				if ( newStatus == SageStatus.Stopped )
				{
					for ( int i=0; i<Links.Count; i++ )
					{
						Links[i].SetValue(this, m_oValue);
					}
				} 

				for ( int i=0; i<Links.Count; i++ )
				{
					Links[i].OnGraphStatusChanged(oldStatus, newStatus);
				}
			}
		}

		public virtual bool IsActive()
		{
            if (PortDirection == SageNodePortDirection.Output)
			{
				for ( int i=0; i<Links.Count; i++ )
				{
					if (Links[i].IsActive()) return true;
				}
			}
			return false;
        }


		public string Guid
		{
			get
			{
				// Generate a guid when none has been loaded.
				if ( m_oGuid.Length <= 0 )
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
		

		public virtual void ReadFromConfig(SageNodePortConfig config)
		{			
			// At play time with no editor attached, the loaded dictionary is used directly;
			// otherwise the port works on a clone.
			m_oConfig = Application.isPlaying && Editor == null ? config.NodePortConfig : config.NodePortConfig.Clone();
			
			// Each key that is absent falls back to the port's current setting. A missing Guid
			// leaves the field empty, so the getter will generate one.
			m_oGuid = Config.Strings.Get("Guid", "");
			m_ePortType = (SageNodePortType) Config.Ints.Get("PortType", (int)PortType);
			m_eVariableType = (SageVariableType) Config.Ints.Get("VariableType", (int)VariableType);
			m_ePortDirection = (SageNodePortDirection) Config.Ints.Get("PortDirection", (int)PortDirection);
			m_bSingleLink = Config.Bools.Get("SingleLink", m_bSingleLink);

			// Links are not made here, because their target ports may not have been read yet.
			ms_oPendingConnectionPorts.Add(this);
			ms_oPendingConnectionConfigs.Add(config);
		}
		
		
		public virtual SageNodePortConfig WriteToConfig()
		{
			// Guid is read through its getter, so a port with no guid gets a new one and saves it.
			Config.Strings.Set("Guid", Guid);
			Config.Ints.Set("PortType", (int)PortType);
			Config.Ints.Set("VariableType", (int)VariableType);
			Config.Ints.Set("PortDirection", (int)PortDirection);
			Config.Bools.Set("SingleLink", m_bSingleLink);
			
			SageNodePortConfig portConfig = new SageNodePortConfig();
			portConfig.NodePortConfig = Config.Clone();
			
			// Only outputs save target guids, which matches ProcessPendingConnections; each link
			// is therefore stored once, on its source side.
			if ( PortDirection == SageNodePortDirection.Output )
			{
				for ( int i=0; i<Links.Count; i++ )
				{
					portConfig.NodePortLinkGuids.Add(Links[i].Target.Guid);
				}
			}			
			
			return portConfig;
		}

		public void ClearConfig()
		{
			// After this, Config is null, so WriteToConfig fails until ReadFromConfig sets it
			// again.
			m_oConfig = null;
		}
	}
	
	
	
}
