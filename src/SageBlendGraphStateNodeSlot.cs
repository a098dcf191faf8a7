using System;
using UnityEngine;


namespace SageInternal
{			
	/// <summary>
	/// State slot that runs a nested blend graph, found by guid, and hands on its start, stop and
	/// weight changes to that graph.
	/// </summary>
	public class SageBlendGraphStateNodeSlot : SageBaseStateNodeSlot
	{	
		public SageBlendGraphStateNodeSlot()
		{
		}

		private static SageBlendGraphStateNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageBlendGraphStateNodeSlot();
		}
		public static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.BlendGraphState, new SageNodeSlotDefinition(Create));
		}
		
		// the guid of this blend graph
		public string BlendGraphGuid
		{
			get { return m_oBlendGraphGuid; }
			set 
			{
				// assign the guid to this
				m_oBlendGraphGuid = value; 
				
				// reset the blend graph we want to look up
				m_oBlendGraph = null;
			}
		}
		// the blend graph
		// search for the guid if we don't already have it
		public ISageBlendGraph BlendGraph
		{
			get
			{
				// if we don't have a blend graph instance cached
				// look it up!
				if (m_oBlendGraph == null)
				{
					// With no library the result is null and nothing is cached, so the lookup is
					// tried again on each read.
					m_oBlendGraph = (Library != null) ? Library.FindBlendGraphByGuid(BlendGraphGuid) : null;
				}
				return m_oBlendGraph;
			}
		}



		
		public override SageNodeSlotType NodeSlotType
		{
			get
			{
				return SageNodeSlotType.BlendGraphState;
			}
		}

		
		// has this state finished
		public override bool IsFinished
		{
			get
			{
				if ((BlendGraph != null) && (BlendGraph.IsActive()))
				{
					// Looping and held wrap modes never finish by themselves.
					if ((BlendGraph.WrapMode == WrapMode.Loop) ||
						(BlendGraph.WrapMode == WrapMode.PingPong) ||
						(BlendGraph.WrapMode == WrapMode.ClampForever))
					{
						return false;
					}

					// Counts as finished once the remaining time fits inside the out transition,
					// so the blend out can start before the end. Example: MaxTime 2.0, CurrentTime
					// 1.8, OutTime 0.25 gives 0.2 left, so it is finished.
					if ((BlendGraph.MaxTime - BlendGraph.CurrentTime) > OutTime)
					{
						return false;
					}
				}

				return true;
			}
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

		// the current status
		public override SageStatus Status
		{
			get
			{
				if (BlendGraph != null)
				{
					return BlendGraph.Status;
				}
				return SageStatus.Stopped;
			}
		}
		// the percentage through the current status
		public override float StatusPerc
		{
			get
			{
				if (BlendGraph != null)
				{
					return BlendGraph.StatusPerc;
				}
				return 0.0f;
			}
		}

		// wrap mode
		public override WrapMode WrapMode
		{
			get
			{
				if (BlendGraph != null)
				{
					return BlendGraph.WrapMode;
				}
				return WrapMode.Default;
			}
		}


		// ensures that all required ports are created
		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();
			
			// State graphs get one untyped input and one untyped output; blend graphs get only a
			// float input that drives the weight.
			if (Graph.GraphType == SageGraphType.State)
			{
				if (Inputs.Count == 0)
				{
					SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.None, SageNodePortDirection.Input);
				}
				if (Outputs.Count == 0)
				{
					SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.None, SageNodePortDirection.Output);
				}
			}
			else if (Graph.GraphType == SageGraphType.Blend)
			{
				if (Inputs.Count == 0)
				{
					SageFactory.CreateNodePort(this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Input);
				}
			}
		}

		// start the state
		public override void Start(float startTime)
		{
			base.Start(startTime);
			
			if (BlendGraph != null)
			{
				BlendGraph.Start(startTime);
			}
		}
		// stop the state
		public override void Stop(float stopTime)
		{
			base.Stop(stopTime);

			ISageBlendGraph blendGraph = BlendGraph;
			if (blendGraph != null)
			{
				if ((blendGraph.Status == SageStatus.Active) ||		// certainly do not want to stop if the graph is already stopped or un initialised
					(blendGraph.Status == SageStatus.Stopping))
				{
					blendGraph.Stop(stopTime);
				}
			}
		}


		// set the target input weight for the transition
		public override void SetTargetInputWeight(float targetInputWeight, float fullTransitionTime)
		{
			base.SetTargetInputWeight(targetInputWeight, fullTransitionTime);
			
			if (BlendGraph != null)
			{
				BlendGraph.SetTargetInputWeight(targetInputWeight, fullTransitionTime);
			}
		}

		// post initialization
		// not applicable for all types of node
		public override void PostInit()
		{
			if (BlendGraph != null)
			{
				BlendGraph.ParentGraph = Graph;
			}

			// if our blend graph node slot Input Node Port is a float - then we use this for input
			if ((BlendGraph != null) && (Inputs.Count > 0) && (Inputs[0].VariableType == SageVariableType.Float))
			{
				// A null port value gives full weight 1.0.
				BlendGraph.InputWeight = (Inputs[0].Value != null) ? (float)Inputs[0].Value : 1.0f;
			}
			
			base.PostInit();
		}

		// check to see if any ports are active (ie their graph branch is active)
		// not applicable for all types of node
		public override bool IsActive()
		{
			if ((BlendGraph != null) && (BlendGraph.IsActive()))
			{
				return !IsFinished;
			}
			return base.IsActive();
		}

		// notify node slot that the graph status has changed
		// not applicable for all types of node
		public override void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus)
		{
			base.OnGraphStatusChanged(oldStatus, newStatus);

			// Only a top-level blend graph, one with no TopParentBlendGraph, is stopped here when
			// the owning graph stops.
			if ( (BlendGraph != null) &&
				(newStatus == SageStatus.Stopped) &&
				(BlendGraph.TopParentBlendGraph == null))
			{
				BlendGraph.Stop(0.0f);
			}
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);
		}

		// handle port value changed
		public override void OnInputValueChanged(ISageNodePort source, int portIndex, System.Object value)
		{
			base.OnInputValueChanged(source, portIndex, value);
			
			// if our blend graph node slot Input Node Port is a float - then we use this for input
			if ((BlendGraph != null) && (portIndex == 0) && (Inputs.Count > 0) && (Inputs[0].VariableType == SageVariableType.Float))
			{
				// value is unboxed straight to float, so it must be a boxed float.
				BlendGraph.InputWeight = (float)value;
			}
		}

		public override void ReadFromConfig(SageNodeSlotConfig config)
		{
			base.ReadFromConfig(config);

			// Drops any cached graph so that the new guid is looked up.
			m_oBlendGraphGuid = Config.Strings.Get("BlendGraphGuid", "");
			m_oBlendGraph = null;

			// Missing keys keep the current values, which are 0.25, 0.25 and 1.0 on a new slot.
			m_fInTime = Config.Floats.Get("InTime", m_fInTime);
			m_fOutTime = Config.Floats.Get("OutTime", m_fOutTime);
			m_fInCost = Config.Floats.Get("InCost", m_fInCost);
		}
		
		public override SageNodeSlotConfig WriteToConfig()
		{
			// Fields are written into Config first so that base.WriteToConfig copies them into the
			// result.
			Config.Strings.Set("BlendGraphGuid", m_oBlendGraphGuid);

			Config.Floats.Set("InTime", m_fInTime);
			Config.Floats.Set("OutTime", m_fOutTime);
			Config.Floats.Set("InCost", m_fInCost);

			return base.WriteToConfig();
		}
		
		private ISageBlendGraph m_oBlendGraph;

		private string m_oBlendGraphGuid = "";

		private float m_fInTime = 0.25f;
		private float m_fOutTime = 0.25f;
		private float m_fInCost = 1.0f;
	};}
