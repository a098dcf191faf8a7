using System.Collections.Generic;
using UnityEngine;
using SageInternal;

/// <summary>
/// Loads libraryAsset into a runtime library on Awake, drives the GameObject's Animation with it
/// every frame and moves the transform by the library's accumulated movement and rotation. It
/// can also suspend the library to play a single clip on its own.
/// </summary>
[AddComponentMenu("Sage/Sage Base Controller")]
public class SageBaseController : MonoBehaviour
{
	public SageLibraryAsset libraryAsset;
	private ISageLibrary m_oLibraryRuntime;

	List<ISageStateGraph> m_oActiveStateMachines = new List<ISageStateGraph>();

	string m_szSuspendAnimation = null;
	float m_fSuspendFadeOutTime;

	#region Properties
	public ISageLibrary LibraryRuntime
	{
		get
		{
			return m_oLibraryRuntime;
		}
	}

	/// <summary>
	/// The state graphs that are not stopped, refilled on each read.
	/// </summary>
	public List<ISageStateGraph> ActiveStateMachines
	{
		get
		{
			m_oActiveStateMachines.Clear();
			for (int aStateGraphIdx = 0; aStateGraphIdx < m_oLibraryRuntime.StateGraphs.Count; ++aStateGraphIdx)
			{
				if (m_oLibraryRuntime.StateGraphs[aStateGraphIdx].Status != SageStatus.Stopped)
				{
					m_oActiveStateMachines.Add(m_oLibraryRuntime.StateGraphs[aStateGraphIdx]);
				}
			}

			return m_oActiveStateMachines;
		}
	}
	#endregion

	#region Init/Cleanup
	private void Awake()
	{
		m_oLibraryRuntime = SageFactory.CreateLibrary(libraryAsset.Config, false);
		m_oLibraryRuntime.AnimTarget = animation;
	}

	private void OnDestroy()
	{
		SageFactory.RemoveLibrary(m_oLibraryRuntime);
		m_oLibraryRuntime = null;
	}
	#endregion

	#region Main update loop
	private void Update()
	{
		m_oLibraryRuntime.Update(Time.deltaTime);

		transform.Translate(m_oLibraryRuntime.MovementAccumulator);
		transform.Rotate(m_oLibraryRuntime.RotationAccumulator);
		m_oLibraryRuntime.MovementAccumulator = Vector3.zero;
		m_oLibraryRuntime.RotationAccumulator = Vector3.zero;

		// The clip played by SuspendAndPlayAnimation is blended out once it is within its fade out
		// time of its end, or once its state is off (the library turns off a clip it uses when its
		// weight reaches 0), and the library fades back in over the same time.
		if (m_szSuspendAnimation != null)
		{
			AnimationState aState = animation[m_szSuspendAnimation];
			if (!aState.enabled || aState.time >= aState.length - m_fSuspendFadeOutTime)
			{
				animation.Blend(m_szSuspendAnimation, 0.0f, m_fSuspendFadeOutTime);
				m_oLibraryRuntime.Resume(m_fSuspendFadeOutTime);
				m_szSuspendAnimation = null;
			}
		}
	}
	#endregion

	#region Library control
	public float GetGlobalSpeed()
	{
		return m_oLibraryRuntime.GlobalSpeed;
	}

	public void SetGlobalSpeed(float globalSpeed)
	{
		m_oLibraryRuntime.GlobalSpeed = globalSpeed;
	}

	public bool IsSuspended()
	{
		return m_oLibraryRuntime.IsSuspended;
	}

	public void Suspend(float blendTime)
	{
		m_oLibraryRuntime.Suspend(blendTime);
	}

	public void Resume(float blendTime)
	{
		m_oLibraryRuntime.Resume(blendTime);
	}

	/// <summary>
	/// Suspends the library over fadeInTime and blends the clip in over the same time, from its
	/// start at the given speed. Update blends it out and resumes the library near its end.
	/// </summary>
	public void SuspendAndPlayAnimation(string animName, float speed, float fadeInTime, float fadeOutTime)
	{
		m_oLibraryRuntime.Suspend(fadeInTime);

		AnimationState aState = animation[animName];
		aState.speed = speed;
		aState.time = 0.0f;
		animation.Blend(animName, 1.0f, fadeInTime);

		m_szSuspendAnimation = animName;
		m_fSuspendFadeOutTime = fadeOutTime;
	}
	#endregion

	#region State machines
	private ISageStateGraph FindStateMachine(string name)
	{
		for (int aStateGraphIdx = 0; aStateGraphIdx < m_oLibraryRuntime.StateGraphs.Count; ++aStateGraphIdx)
		{
			if (m_oLibraryRuntime.StateGraphs[aStateGraphIdx].Name == name)
			{
				return m_oLibraryRuntime.StateGraphs[aStateGraphIdx];
			}
		}

		return null;
	}

	public void StartStateMachine(string name, float blendTime)
	{
		ISageStateGraph aStateGraph = FindStateMachine(name);
		if (aStateGraph != null)
		{
			aStateGraph.Start(blendTime);
		}
	}

	public void StopStateMachine(string name, float blendTime)
	{
		ISageStateGraph aStateGraph = FindStateMachine(name);
		if (aStateGraph != null)
		{
			aStateGraph.Stop(blendTime);
		}
	}

	/// <summary>
	/// Follows the cheapest path of state links to the named state (straight there without one).
	/// Does nothing when the state machine or the state isn't found.
	/// </summary>
	public void TransistionToState(string stateMachineName, string stateName)
	{
		SageStateGraph aStateGraph = FindStateMachine(stateMachineName) as SageStateGraph;
		if (aStateGraph == null)
		{
			return;
		}

		for (int aNodeIdx = 0; aNodeIdx < aStateGraph.Nodes.Count; ++aNodeIdx)
		{
			SageBaseStateNode aStateNode = aStateGraph.Nodes[aNodeIdx] as SageBaseStateNode;
			if (aStateNode != null && aStateNode.Name == stateName)
			{
				aStateGraph.TransitionToState(aStateNode, false);
				return;
			}
		}
	}
	#endregion
}
