/*
 * Setting Value only clamps and stores the target. The current value moves through SetValue, which
 * fires OnValueChanged only when the number differs: at once when Rate is 0, otherwise step by
 * step in Update.
 */
using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// Float variable whose value follows its target, clamped to Min..Max, at once or at Rate per
	/// second.
	/// </summary>
	public class SageFloatVariable : SageBaseVariable, ISageFloatVariable
	{
		#region Properties
		public override SageVariableType VariableType
		{
			get { return SageVariableType.Float; }
		}

		private float m_fMin = 0.0f;
		public float Min
		{
			get { return m_fMin; }
			set { m_fMin = value; }
		}

		private float m_fMax = 1.0f;
		public float Max
		{
			get { return m_fMax; }
			set { m_fMax = value; }
		}

		// units per second the value moves toward its target; 0 follows at once
		private float m_fRate = 0.0f;
		public float Rate
		{
			get { return m_fRate; }
			set { m_fRate = value; }
		}

		private float m_fTargetValue = 0.0f;
		public float TargetValue
		{
			get { return m_fTargetValue; }
		}

		private float m_fValue = 0.0f;
		public float Value
		{
			get { return m_fValue; }
			set
			{
				// Clamps to Max, then Min: with range 0..1, 1.5 gives 1 and -2 gives 0. If Min
				// exceeds Max, the result is Min.
				m_fTargetValue = Mathf.Max(m_fMin, Mathf.Min(m_fMax, value));
				if (m_fRate == 0.0f)
				{
					SetValue(m_fTargetValue);
				}
			}
		}
		#endregion

		private void SetValue(float value)
		{
			if (m_fValue != value)
			{
				m_fValue = value;
				OnValueChanged(m_fValue);
			}
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);

			if (m_fValue < m_fTargetValue)
			{
				// Example: value 0, target 1, Rate 2 and deltaTime 0.1 give 0.2; the Min keeps a
				// large step from overshooting the target.
				SetValue(Mathf.Min(m_fValue + m_fRate * deltaTime, m_fTargetValue));
			}
			else if (m_fValue > m_fTargetValue)
			{
				SetValue(Mathf.Max(m_fValue - m_fRate * deltaTime, m_fTargetValue));
			}
		}

		#region Config
		public override void ReadFromConfig(SageVariableConfig config)
		{
			base.ReadFromConfig(config);

			m_fMin = Config.Floats.Get("Min", m_fMin);
			m_fMax = Config.Floats.Get("Max", m_fMax);
			m_fRate = Config.Floats.Get("Rate", m_fRate);
			// Value and target both take the stored number, so the variable starts at rest and
			// fires no change event.
			m_fValue = m_fTargetValue = Config.Floats.Get("Value", m_fValue);
		}

		public override SageVariableConfig WriteToConfig()
		{
			Config.Floats.Set("Min", m_fMin);
			Config.Floats.Set("Max", m_fMax);
			Config.Floats.Set("Rate", m_fRate);
			// The target is written, so a value still moving is saved where it was heading.
			Config.Floats.Set("Value", m_fTargetValue);

			return base.WriteToConfig();
		}
		#endregion
	}
}
