/*
 * Gives every graph its shared runtime behaviour. A status goes from Stopped through Playing and
 * Starting to Active and back through Stopping, with StatusPerc as the fade amount, and an input
 * weight eases toward a target. Update advances the fade, then the weight, then the nodes unless
 * the graph is stopped. Each status change goes through SetStatus to every node. FinalWeight
 * multiplies a graph's own factors by its parent's FinalWeight, or by the library's GlobalWeight
 * at the top. Guid, Name and the node configs make the config round trip.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// Base graph: owns its nodes, fades its status in and out, moves its input weight toward a
	/// target, and saves its settings and nodes through a config dictionary.
	/// </summary>
	public class SageBaseGraph : ISageGraph, ISageConfigOwner
	{
		public SageBaseGraph(SageGraphType graphType)
		{
			m_eGraphType = graphType;
		}

		#region Properties
		public string Guid
		{
			get
			{
				// A graph whose Guid is empty gets a new one on first read. ReadFromConfig sets
				// m_szGuid from the saved value, so a loaded graph keeps its Guid unless the saved
				// one is empty.
				if (m_szGuid.Length <= 0)
				{
					m_szGuid = System.Guid.NewGuid().ToString();
				}
				return m_szGuid;
			}
		}

		public string Name
		{
			get { return m_szName; }
			set { m_szName = value; }
		}

		public SageConfigDictionary Config
		{
			get { return m_oConfig; }
		}

		public SageGraphType GraphType
		{
			get { return m_eGraphType; }
		}

		public ISageEditorGraph Editor
		{
			get { return m_oEditor; }
			set { m_oEditor = value; }
		}

		public bool VisualizeImmediately
		{
			get { return m_bVisualizeImmediately; }
			set { m_bVisualizeImmediately = value; }
		}

		public bool VirtualGraph
		{
			get { return m_bVirtualGraph; }
			set { m_bVirtualGraph = value; }
		}

		public ISageLibrary Library
		{
			get { return m_oLibrary; }
			set { m_oLibrary = value; }
		}

		public List<ISageNode> Nodes
		{
			get { return m_oNodes; }
		}

		public ISageGraph ParentGraph
		{
			get { return m_oParentGraph; }
			set { m_oParentGraph = value; }
		}

		public ISageStateGraph ParentStateGraph
		{
			get
			{
				ISageGraph graph = ParentGraph;
				// Returns the nearest state graph above this one, or null when the chain has none.
				while (graph != null && !(graph is ISageStateGraph))
				{
					graph = graph.ParentGraph;
				}
				return graph as ISageStateGraph;
			}
		}

		public ISageStateGraph TopParentStateGraph
		{
			get
			{
				ISageStateGraph top = null;
				// Every state graph found overwrites the last, so the outermost one on the chain
				// is returned.
				for (ISageGraph graph = ParentGraph; graph != null; graph = graph.ParentGraph)
				{
					if (graph is ISageStateGraph)
					{
						top = graph as ISageStateGraph;
					}
				}
				return top;
			}
		}

		public ISageBlendGraph TopParentBlendGraph
		{
			get
			{
				ISageBlendGraph top = null;
				// The loop stops at the first parent that isn't a blend graph. It returns the
				// outermost graph of the unbroken run of blend graphs directly above, or null when
				// the direct parent isn't a blend graph.
				for (ISageGraph graph = ParentGraph; graph is ISageBlendGraph; graph = graph.ParentGraph)
				{
					top = graph as ISageBlendGraph;
				}
				return top;
			}
		}

		public SageStatus Status
		{
			get { return m_eStatus; }
		}

		// how far the graph is faded in: 0 stopped, 1 active
		public float StatusPerc
		{
			get { return m_fStatusPerc; }
		}

		public float InputWeight
		{
			get { return m_fInputWeight; }
			set
			{
				// Setting the target as well ends any easing in progress at the new value.
				m_fInputWeight = value;
				m_fTargetInputWeight = value;
			}
		}

		public float FinalWeight
		{
			get
			{
				float parentWeight = 1.0f;
				if (ParentGraph != null)
				{
					parentWeight = ParentGraph.FinalWeight;
				}
				else if (Library != null)
				{
					parentWeight = Library.GlobalWeight;
				}
				// Example: input weight 0.5, StatusPerc 0.8 midway through a start and a library
				// GlobalWeight of 1 give 0.4. A child graph multiplies its own factors by that
				// 0.4.
				return InputWeight * StatusPerc * parentWeight;
			}
		}
		#endregion

		#region Nodes
		public bool AddNode(ISageNode node)
		{
			if (!m_oNodes.Contains(node))
			{
				m_oNodes.Add(node);
				node.Parent = this;
				return true;
			}
			return false;
		}

		public bool RemoveNode(ISageNode node)
		{
			if (m_oNodes.Remove(node))
			{
				node.Parent = null;
				return true;
			}
			return false;
		}
		#endregion

		#region Status and weight
		// moves the input weight toward the target at 1 / fullTransitionTime per second
		public virtual void SetTargetInputWeight(float targetInputWeight, float fullTransitionTime)
		{
			if (fullTransitionTime <= 0.0f)
			{
				// Zero or a negative time jumps at once through the setter, which also cancels any
				// easing.
				InputWeight = targetInputWeight;
			}
			else
			{
				m_fTargetInputWeight = targetInputWeight;
				// The rate is per whole unit of weight, not per the distance left.
				// SetTargetInputWeight(0.5, 2) from 1.0 gives 0.5 per second, so it reaches 0.5
				// after one second, not two.
				m_fInputWeightRate = 1.0f / fullTransitionTime;
			}
		}

		// a stopped graph reports Playing, then fades in over startTime; a stopping one fades back in
		public virtual void Start(float startTime)
		{
			// From Stopped the graph first passes through Playing, so nodes see that change before
			// Starting or Active. Starting, Active and Playing graphs return at once.
			if (m_eStatus == SageStatus.Stopped)
			{
				m_fStatusPerc = 0.0f;
				SetStatus(SageStatus.Playing);
			}
			else if (m_eStatus != SageStatus.Stopping)
			{
				return;
			}

			if (startTime <= 0.0f)
			{
				m_fStatusPerc = 1.0f;
				SetStatus(SageStatus.Active);
			}
			else
			{
				// The rate covers only what is left, so the fade always takes startTime. Example:
				// a graph stopping at 0.4 restarted with 0.3 gets rate 2 and is Active after 0.3
				// s, about nine frames at 1/30 s.
				m_fStatusRate = (1.0f - m_fStatusPerc) / startTime;
				SetStatus(SageStatus.Starting);
			}
		}

		// fades out over stopTime; a graph already stopping keeps its fade unless stopTime is 0
		public virtual void Stop(float stopTime)
		{
			// A Starting, Active or Playing graph can be stopped. A Stopping graph only stops
			// again when stopTime is 0, which cuts it straight to Stopped.
			if (m_eStatus == SageStatus.Stopped || (m_eStatus == SageStatus.Stopping && stopTime > 0.0f))
			{
				return;
			}

			if (stopTime <= 0.0f)
			{
				m_fStatusPerc = 0.0f;
				SetStatus(SageStatus.Stopped);
			}
			else
			{
				// Example: a fully active graph stopped over 0.5 s gets rate 2 and reaches Stopped
				// after 15 frames of 1/30 s.
				m_fStatusRate = m_fStatusPerc / stopTime;
				SetStatus(SageStatus.Stopping);
			}
		}

		private void SetStatus(SageStatus newStatus)
		{
			// The old status is captured before the field changes, so nodes are told both values.
			SageStatus oldStatus = m_eStatus;
			m_eStatus = newStatus;
			OnGraphStatusChanged(oldStatus, newStatus);
		}

		// hands the status change to every node
		public virtual void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus)
		{
			for (int i = 0; i < m_oNodes.Count; i++)
			{
				m_oNodes[i].OnGraphStatusChanged(oldStatus, newStatus);
			}
		}
		#endregion

		#region Update
		public virtual void Init()
		{
		}

		// nodes and slots don't hand PostInit down themselves
		public virtual void PostInit()
		{
			// Each node gets PostInit, then each of its slots, then that slot's input ports and
			// output ports, in that order.
			for (int n = 0; n < m_oNodes.Count; n++)
			{
				m_oNodes[n].PostInit();
				for (int s = 0; s < m_oNodes[n].Slots.Count; s++)
				{
					ISageNodeSlot slot = m_oNodes[n].Slots[s];
					slot.PostInit();
					for (int i = 0; i < slot.Inputs.Count; i++)
					{
						slot.Inputs[i].PostInit();
					}
					for (int i = 0; i < slot.Outputs.Count; i++)
					{
						slot.Outputs[i].PostInit();
					}
				}
			}
		}

		public virtual void Update(float deltaTime)
		{
			if (m_eStatus == SageStatus.Starting)
			{
				m_fStatusPerc += m_fStatusRate * deltaTime;
				if (m_fStatusPerc >= 1.0f)
				{
					m_fStatusPerc = 1.0f;
					SetStatus(SageStatus.Active);
				}
			}
			else if (m_eStatus == SageStatus.Stopping)
			{
				m_fStatusPerc -= m_fStatusRate * deltaTime;
				if (m_fStatusPerc <= 0.0f)
				{
					m_fStatusPerc = 0.0f;
					SetStatus(SageStatus.Stopped);
				}
			}

			// The input weight eases every frame, whatever the status, including while stopped.
			if (m_fInputWeight < m_fTargetInputWeight)
			{
				m_fInputWeight = Mathf.Min(m_fInputWeight + m_fInputWeightRate * deltaTime, m_fTargetInputWeight);
			}
			else if (m_fInputWeight > m_fTargetInputWeight)
			{
				m_fInputWeight = Mathf.Max(m_fInputWeight - m_fInputWeightRate * deltaTime, m_fTargetInputWeight);
			}

			// The status is checked after the fade step, so on the frame a graph reaches Stopped
			// its nodes are already skipped.
			if (m_eStatus != SageStatus.Stopped)
			{
				for (int i = 0; i < m_oNodes.Count; i++)
				{
					m_oNodes[i].Update(deltaTime);
				}
			}
		}

		public virtual bool IsActive()
		{
			// A graph with no nodes reports inactive.
			for (int i = 0; i < m_oNodes.Count; i++)
			{
				if (m_oNodes[i].IsActive())
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Config
		// a paste only adds the config's nodes and keeps the graph's own settings
		public virtual void ReadFromConfig(SageGraphConfig config, bool pasteOperation)
		{
			if (!pasteOperation)
			{
				// During play with no editor the graph keeps the passed config object itself.
				// Otherwise it keeps what Clone returns.
				m_oConfig = (Application.isPlaying && Editor == null) ? config.GraphConfig : config.GraphConfig.Clone();
				m_szGuid = Config.Strings.Get("Guid", "");
				// The current name is the fallback passed to Get when the config has no "Name".
				m_szName = Config.Strings.Get("Name", m_szName);
			}

			for (int i = 0; i < config.NodeConfigs.Count; i++)
			{
				// Each node's type comes from "NodeType" in its own config, with Base as the
				// fallback. The factory creates the node in this graph, and a paste appends these
				// nodes to the existing ones.
				SageNodeType nodeType = (SageNodeType)config.NodeConfigs[i].NodeConfig.Ints.Get("NodeType", (int)SageNodeType.Base);
				SageFactory.CreateNode(this, nodeType, config.NodeConfigs[i]);
			}
		}

		public virtual SageGraphConfig WriteToConfig()
		{
			// Guid and Name are written into Config before it is cloned, so the saved copy holds
			// them. Reading Guid here also creates one if it is still empty.
			Config.Strings.Set("Guid", Guid);
			Config.Strings.Set("Name", Name);

			SageGraphConfig ret = new SageGraphConfig();
			ret.GraphConfig = Config.Clone();

			for (int i = 0; i < m_oNodes.Count; i++)
			{
				ret.NodeConfigs.Add(m_oNodes[i].WriteToConfig());
			}

			return ret;
		}

		public void ClearConfig()
		{
			m_oConfig = null;
		}
		#endregion

		private SageGraphType m_eGraphType;
		private string m_szGuid = "";
		private string m_szName = "Default";
		private SageConfigDictionary m_oConfig = new SageConfigDictionary();
		private ISageEditorGraph m_oEditor;
		private bool m_bVisualizeImmediately;
		private bool m_bVirtualGraph;
		private ISageLibrary m_oLibrary;
		private ISageGraph m_oParentGraph;
		private List<ISageNode> m_oNodes = new List<ISageNode>();

		/// <summary>
		/// A graph starts Stopped with StatusPerc 0. Its input weight starts at 1 with rate 0, so
		/// no easing happens until SetTargetInputWeight is called with a positive time.
		/// </summary>
		private SageStatus m_eStatus = SageStatus.Stopped;
		private float m_fStatusPerc;
		private float m_fStatusRate;

		private float m_fInputWeight = 1.0f;
		private float m_fTargetInputWeight = 1.0f;
		private float m_fInputWeightRate;
	}
}
