using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// State slot base: tracks time spent in the state and turns condition slots linked from its
	/// outputs on and off as the state starts, stops or changes weight.
	/// </summary>
	public abstract class SageBaseStateNodeSlot : SageBaseNodeSlot
	{	
		// has this state finished
		public abstract bool IsFinished
		{
			get;
		}

		// the current status
		public abstract SageStatus Status
		{
			get;
		}
		// the percentage through the current status
		public abstract float StatusPerc
		{
			get;
		}
		

		// transition up time
		public abstract float InTime
		{
			get;
			set;
		}
		
		// transition up cost
		public abstract float InCost
		{
			get;
			set;
		}
		
		// transition down time
		public abstract float OutTime
		{
			get;
			set;
		}

		// wrap mode
		public abstract WrapMode WrapMode
		{
			get;
		}

		// time spent in the state, and has the state been started
		public float TimeInState
		{
			get	{ return m_fTimeInState; }
		}
		public bool StateStarted
		{
			get	{ return m_bStateStarted; }
		}

		// start the state
		public virtual void Start(float startTime)
		{
			m_bStateStarted = true;

			// any connections to conditions connected to our outputs should be set to active
			for(int i=0; i<Outputs.Count; i++)
			{
				for(int j=0; j<Outputs[i].Links.Count; j++)
				{
					// Only links whose target port belongs to a SageConditionStateNodeSlot are
					// changed; all other links are left alone.
					if (Outputs[i].Links[j].Target.Parent is SageConditionStateNodeSlot)
					{
						SageConditionStateNodeSlot condition = (Outputs[i].Links[j].Target.Parent as SageConditionStateNodeSlot);
						condition.ReactionActive = true;
					}
				}
			}
		}
		// stop the state
		public virtual void Stop(float stopTime)
		{
			m_bStateStarted = false;

			// any connections to conditions connected to our outputs should be set to inactive,
			// except conditions that another started state also feeds
			for(int i=0; i<Outputs.Count; i++)
			{
				for(int j=0; j<Outputs[i].Links.Count; j++)
				{
					if (Outputs[i].Links[j].Target.Parent is SageConditionStateNodeSlot && !Outputs[i].Links[j].Target.Links.Exists(link => link.Source.Parent is SageBaseStateNodeSlot && (link.Source.Parent as SageBaseStateNodeSlot).StateStarted))
					{
						SageConditionStateNodeSlot condition = (Outputs[i].Links[j].Target.Parent as SageConditionStateNodeSlot);
						condition.ReactionActive = false;
					}
				}
			}
		}

		// set the target input weight for the transition
		public virtual void SetTargetInputWeight(float targetInputWeight, float fullTransitionTime)
		{
			// A weight of zero or less counts as leaving the state, so linked conditions stop
			// reacting; any positive weight turns them back on.
			if (targetInputWeight <= 0.0f)
			{
				// any connections to conditions connected to our outputs should be set to inactive
				for(int i=0; i<Outputs.Count; i++)
				{
					for(int j=0; j<Outputs[i].Links.Count; j++)
					{
						if (Outputs[i].Links[j].Target.Parent is SageConditionStateNodeSlot)
						{
							SageConditionStateNodeSlot condition = (Outputs[i].Links[j].Target.Parent as SageConditionStateNodeSlot);
							condition.ReactionActive = false;
						}
					}
				}
			}
			else if (targetInputWeight > 0.0f)
			{
				// any connections to conditions connected to our outputs should be set to active
				for(int i=0; i<Outputs.Count; i++)
				{
					for(int j=0; j<Outputs[i].Links.Count; j++)
					{
						if (Outputs[i].Links[j].Target.Parent is SageConditionStateNodeSlot)
						{
							SageConditionStateNodeSlot condition = (Outputs[i].Links[j].Target.Parent as SageConditionStateNodeSlot);
							condition.ReactionActive = true;
						}
					}
				}
			}
		}

		public override void Update(float deltaTime)
		{
			// The time keeps growing while the status is anything but Stopped and goes back to
			// zero once stopped, so it counts from the most recent start.
			if (Status != SageStatus.Stopped)
			{
				m_fTimeInState += deltaTime;
			}
			else
			{
				m_fTimeInState = 0.0f;
			}

			base.Update(deltaTime);
		}

		
		private float m_fTimeInState = 0.0f;
		private bool m_bStateStarted = false;
	};}
