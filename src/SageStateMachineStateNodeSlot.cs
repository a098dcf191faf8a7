/*
 * A node slot that stands in for a child state graph identified by GUID. The graph is resolved
 * lazily through Library and cached until the GUID changes. Starting, stopping and input-weight
 * changes are forwarded to the child, and status, progress, activity and finished state are read
 * from it. The GUID and timing values are read from and written to Config under fixed keys.
 */
using UnityEngine;
using SageInternal;

namespace SageInternal
{
	public class SageStateMachineStateNodeSlot : SageBaseStateNodeSlot
	{
		private string m_oStateGraphGuid = "";
		private ISageStateGraph m_oStateGraph;
		
		private float m_fInTime = 0.25f;
		private float m_fOutTime = 0.25f;
		private float m_fInCost = 1;
	
		private static SageStateMachineStateNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageStateMachineStateNodeSlot();
		}
		
		public static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.StateMachineState, new SageNodeSlotDefinition(Create));
		}
		
		public string StateGraphGuid
		{
			get
			{
				return m_oStateGraphGuid;
			}
			set
			{
				m_oStateGraphGuid = value;
				// Clearing the cache makes the next StateGraph read look up the new GUID.
				m_oStateGraph = null;
			}
		}
		
		public ISageStateGraph StateGraph
		{
			get
			{
				// A null result is not cached as a miss, so the lookup runs again on every access
				// until a graph is found.
				if(m_oStateGraph == null)
				{
					if(Library != null)
						m_oStateGraph = Library.FindStateGraphByGuid(StateGraphGuid);
					else
						m_oStateGraph = null;
				}
				return m_oStateGraph;
			}
		}
		
		public override SageNodeSlotType NodeSlotType
		{
			get{ return SageNodeSlotType.StateMachineState; }
		}
		/// <summary>
		/// Without a child graph, the slot counts as finished at once.
		/// </summary>
		public override bool IsFinished
		{
			get
			{
				if(StateGraph != null)
				{
					if(StateGraph.IsAnyChildActive())
						return false;
				}
				return true;
			}
		}
		
		public override float InTime
		{
			get{ return m_fInTime; }
			set{ m_fInTime = value; }
		}
		public override float OutTime
		{
			get{ return m_fOutTime; }
			set{ m_fOutTime = value; }
		}
		public override float InCost
		{
			get{ return m_fInCost; }
			set{ m_fInCost = value; }
		}
		
		public override SageStatus Status
		{
			get
			{
				if(StateGraph != null)
					return StateGraph.Status;
				else
					return SageStatus.Stopped;
			}
		}
		
	
		public override float StatusPerc
		{
			get
			{
				if(StateGraph != null)
					return StateGraph.StatusPerc;
				else
					return 0;
			}
		}
	
		public override WrapMode WrapMode
		{
		    get { return WrapMode.Loop; }
		}
		
		/// <summary>
		/// Keeps existing ports and creates at most one of each missing kind. In a state graph that
		/// is an untyped input and output; in a blend graph it is a float input that feeds the
		/// child's input weight.
		/// </summary>
		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();
			
			if(NodeSlotType == SageNodeSlotType.ParallelStateMachineState)
				return;
			
			if(Graph.GraphType == SageGraphType.State)
			{
				if(Inputs.Count == 0)
					SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.None, SageNodePortDirection.Input);
				if(Outputs.Count == 0)
					SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.None, SageNodePortDirection.Output);
			}
			else if(Graph.GraphType == SageGraphType.Blend)
			{
				if(Inputs.Count == 0)
					SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Input);
			}
		}
		
		public override void Start(float startTime)
		{
			base.Start(startTime);
			
			if(StateGraph != null)
				StateGraph.Start(startTime);
		}
		
		public override void Stop(float stopTime)
		{
			base.Stop(stopTime);
			
			// Captured once so the status checks and Stop act on the same graph. A child that is
			// not Active or Starting is left as it is.
			ISageStateGraph stateGraph = StateGraph;
			if(stateGraph != null)
			{
				if(stateGraph.Status == SageStatus.Active || stateGraph.Status == SageStatus.Starting)
					stateGraph.Stop(stopTime);
			}
		}
		
		public override void SetTargetInputWeight(float targetInputWeight, float fullTransitionTime)
		{
			base.SetTargetInputWeight(targetInputWeight, fullTransitionTime);
			
			if(StateGraph != null)
				StateGraph.SetTargetInputWeight(targetInputWeight, fullTransitionTime);
		}
		
		public override void PostInit()
		{
			if(StateGraph != null)
				StateGraph.ParentGraph = Graph;
			
			// The child's weight starts at the first input's current value, or at 1 when that
			// value is null. The value must be a boxed float for the cast to succeed.
			if(StateGraph != null && Inputs.Count > 0 && Inputs[0].VariableType == SageVariableType.Float)
				StateGraph.InputWeight = (Inputs[0].Value != null) ? (float)Inputs[0].Value : 1;
			
			base.PostInit();
		}
		
		public override bool IsActive()
		{
			if(StateGraph != null)
			{
				if(StateGraph.IsActive())
					return true;
			}
			return base.IsActive();
		}
		
		public override void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus)
		{
			base.OnGraphStatusChanged(oldStatus, newStatus);
			
			// When the owning graph stops and the child has no blend graph above it, the child is
			// stopped immediately with time 0.
			if(StateGraph != null && StateGraph.TopParentBlendGraph == null && newStatus == SageStatus.Stopped)
				StateGraph.Stop(0);
		}
		
		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);
		}
		
		public override void OnInputValueChanged(ISageNodePort source, int portIndex, object value)
		{
			base.OnInputValueChanged(source, portIndex, value);
			
			// Only port 0 drives the weight, and only when it is a float port.
			if(StateGraph != null && portIndex == 0 && Inputs.Count > 0 && Inputs[0].VariableType == SageVariableType.Float)
				StateGraph.InputWeight = (float)value;
		}
		
		public override void ReadFromConfig(SageNodeSlotConfig config)
		{
			base.ReadFromConfig(config);
			
			// Assigned to the field rather than through the setter, so the cache has to be cleared
			// explicitly afterwards.
			m_oStateGraphGuid = Config.Strings.Get("StateGraphGuid", "");
			m_oStateGraph = null;
			
			// The current field values act as defaults, so a config lacking a key keeps the
			// initial 0.25, 0.25 and 1.
			m_fInTime = Config.Floats.Get("InTime", m_fInTime);
			m_fOutTime = Config.Floats.Get("OutTime", m_fOutTime);
			m_fInCost = Config.Floats.Get("InCost", m_fInCost);
		}
		
		public override SageNodeSlotConfig WriteToConfig()
		{
			// The fields are written into Config before the base call, so the base works with the
			// current values.
			Config.Strings.Set("StateGraphGuid", m_oStateGraphGuid);
			
			Config.Floats.Set("InTime", m_fInTime);
			Config.Floats.Set("OutTime", m_fOutTime);
			Config.Floats.Set("InCost", m_fInCost);
			
			return base.WriteToConfig();
		}
	}
}
