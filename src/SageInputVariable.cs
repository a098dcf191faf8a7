using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// Float variable that takes its value each update from the input axis of its name.
	/// </summary>
	public class SageInputVariable : SageFloatVariable
	{
		public override SageVariableType VariableType
		{
			get { return SageVariableType.Input; }
		}

		public override void Update(float deltaTime)
		{
			Value = Input.GetAxis(Name);
			base.Update(deltaTime);
		}
	}
}
