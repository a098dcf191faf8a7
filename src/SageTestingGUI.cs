/*
 * Shows a deprecated on-screen test panel for one SageBaseController and moves the main camera to
 * frame it. LateUpdate places the camera around the controller each frame, scaled by its renderer
 * size. OnGUI draws a scrolling panel on the left third of the screen with global speed controls,
 * sliders for float variables, and start, stop and state buttons for state machines. It can also
 * show a list of animation clips to suspend and play. Only the first instance to run Start becomes
 * the static instance, and the controls appear only when the controller provided a library at that
 * point.
 */
using System.Collections.Generic;
using UnityEngine;
using SageInternal;

[AddComponentMenu("Sage/Deprecated/Sage Testing GUI")]
public class SageTestingGUI : MonoBehaviour
{
	public SageBaseController targetController;
	/// <summary>
	/// This is read once in Start, so a controller assigned later leaves it null and hides the
	/// controls.
	/// </summary>
	private ISageLibrary m_oDebuggingLibrary;

	/// <summary>
	/// These offsets are multiplied by the length of the renderer's bounds diagonal, and rotation
	/// is a yaw in degrees about world up.
	/// </summary>
	public float horizontalOffset;
	public float depthOffset = 2.0f;
	public float verticalOffset = 0.75f;
	public float rotation = 270.0f;

	bool m_bGUIStylesInitialized;
	GUIStyle m_oTitleStyle;
	GUIStyle m_oSubTitleStyle;
	Vector2 m_oScrollPos = Vector2.zero;
	List<string> m_oStateList = new List<string>();

	/// <summary>
	/// Cached clip names; the TemplateAnimList property rebuilds them when the clip count changes.
	/// </summary>
	List<string> m_oTemplateAnimationList = null;

	bool m_bShowSuspendAnimList = false;
	/// <summary>
	/// Name of the clip last started through the panel, used for highlighting; it is cleared once
	/// the controller is no longer suspended.
	/// </summary>
	string m_szLastSuspendAnimation = null;

	#region Properties
	private static SageTestingGUI ms_oInstance;
	public static SageTestingGUI Instance
	{
		get
		{
			return ms_oInstance;
		}
	}

	List<string> TemplateAnimList
	{
		get
		{
			if (targetController != null && targetController.animation != null)
			{
				// Only the clip count is compared, so a list with a matching count is returned
				// unchanged.
				if (m_oTemplateAnimationList == null)
				{
					m_oTemplateAnimationList = new List<string>();
				}
				else if (m_oTemplateAnimationList.Count != targetController.animation.GetClipCount())
				{
					m_oTemplateAnimationList.Clear();
				}
				else
				{
					return m_oTemplateAnimationList;
				}

				foreach (AnimationState state in targetController.animation)
				{
					m_oTemplateAnimationList.Add(state.name);
				}

				// Sorting puts the buttons in alphabetical order.
				m_oTemplateAnimationList.Sort();

				return m_oTemplateAnimationList;
			}

			// Null when there is no controller or Animation component, and then DisplayAnimations
			// draws nothing.
			return null;
		}
	}
	#endregion

	#region Init/Cleanup
	private void InitGUIStyles()
	{
		m_bGUIStylesInitialized = true;

		m_oTitleStyle = new GUIStyle();
		m_oTitleStyle.fontStyle = FontStyle.Bold;
		m_oTitleStyle.fontSize = 15;
		m_oTitleStyle.normal.textColor = Color.white;
		m_oTitleStyle.alignment = TextAnchor.MiddleCenter;

		m_oSubTitleStyle = new GUIStyle();
		m_oSubTitleStyle.fontStyle = FontStyle.Bold;
		m_oSubTitleStyle.fontSize = 13;
		m_oSubTitleStyle.normal.textColor = Color.white;
		m_oSubTitleStyle.alignment = TextAnchor.MiddleCenter;
	}

	private void Start()
	{
		// A second instance logs the error and never registers, so its OnGUI draws only the title
		// block.
		if (ms_oInstance != null)
		{
			Debug.LogError("You can only have one Sage Testing GUI active at a time!");
			return;
		}

		ms_oInstance = this;

		if (targetController != null)
		{
			m_oDebuggingLibrary = targetController.LibraryRuntime;
		}
	}

	private void LateUpdate()
	{
		if (Camera.mainCamera != null && Camera.mainCamera.transform != null &&
			targetController != null && targetController.transform != null)
		{
			Renderer aRenderer = targetController.GetComponent<Renderer>();
			if (aRenderer == null)
			{
				// The renderer search falls back to children; with no renderer at all the scale
				// stays 1.
				aRenderer = targetController.GetComponentInChildren<Renderer>();
			}

			float aSizeScale = 1.0f;
			if (aRenderer != null)
			{
				// The bounds diagonal sets the scale: for a 1×2×2 box it is 3, so a depthOffset of
				// 2 puts the camera 6 units back.
				aSizeScale = aRenderer.bounds.size.magnitude;
			}

			// Resetting to world axes first means the rotation is applied fresh each frame instead
			// of building up; with rotation 270, forward (0,0,1) becomes (-1,0,0).
			Camera.mainCamera.transform.up = Vector3.up;
			Camera.mainCamera.transform.right = Vector3.right;
			Camera.mainCamera.transform.forward = Vector3.forward;

			Quaternion aAxisRotation = Quaternion.AngleAxis(rotation, Camera.mainCamera.transform.up);
			Vector3 aForward = Camera.mainCamera.transform.forward;
			Camera.mainCamera.transform.forward = aAxisRotation * aForward;

			// Taking the absolute value of depthOffset keeps the camera behind the target along
			// its forward axis whatever the sign.
			Camera.mainCamera.transform.position = targetController.transform.position + Camera.mainCamera.transform.right * aSizeScale * horizontalOffset
												 + Camera.mainCamera.transform.up * aSizeScale * verticalOffset + Camera.mainCamera.transform.forward * aSizeScale * -Mathf.Abs(depthOffset);
		}
	}

	private void OnDestroy()
	{
		// Only the registered instance clears the static, so destroying a rejected duplicate
		// leaves the active one in place.
		if (ms_oInstance == this)
		{
			ms_oInstance = null;
			m_oDebuggingLibrary = null;
		}
	}
	#endregion

	#region Main update loop
	void OnGUI()
	{
		if (!m_bGUIStylesInitialized)
		{
			InitGUIStyles();
		}

		// The panel is a third of the screen wide, with 10-pixel margins.
		Rect aGroupRect = new Rect(10, 10, Screen.width * 0.33f, Screen.height - 20);
		Rect aLocalRect = new Rect(0, 0, aGroupRect.width, aGroupRect.height);

		GUI.BeginGroup(aGroupRect);
		GUI.Box(aLocalRect, "");

		this.m_oScrollPos = GUILayout.BeginScrollView(m_oScrollPos, false, false, GUILayout.Height(aLocalRect.height), GUILayout.Width(aLocalRect.width));
		GUILayout.BeginVertical(GUILayout.ExpandWidth(true));

		GUILayout.Space(3);

		//Title
		GUILayout.Label("Sage Testing GUI", m_oTitleStyle, GUILayout.ExpandWidth(true));
		GUI.color = Color.red;
		GUILayout.Label("Deprecated", m_oSubTitleStyle, GUILayout.ExpandWidth(true));
		GUILayout.Label("This no longer debugs graphs!", m_oSubTitleStyle, GUILayout.ExpandWidth(true));
		GUILayout.Label("Use the debug feature in the editor.", m_oSubTitleStyle, GUILayout.ExpandWidth(true));
		GUI.color = Color.white;

		GUILayout.Space(6);

		if (ms_oInstance == this && m_oDebuggingLibrary != null)
		{
			//Global speed
			GUILayout.BeginHorizontal();
			GUILayout.Label("Global Speed");
			GUILayout.FlexibleSpace();
			// This is read before the buttons, so the label shows the speed from before any click
			// in this pass.
			float aGlobalSpeed = targetController.GetGlobalSpeed();
			{
				GUILayout.Label(aGlobalSpeed.ToString("F3"));

				if (GUILayout.Button("Reset"))
				{
					targetController.SetGlobalSpeed(1.0f);
				}


				if (!targetController.IsSuspended())
				{
					if (GUILayout.Button("Suspend"))
					{
						targetController.Suspend(0.25f);
					}
				}
				else
				{
					if (GUILayout.Button("Resume"))
					{
						targetController.Resume(0.25f);
					}
				}
			}
			GUILayout.EndHorizontal();

			GUILayout.Space(3);
			// SetGlobalSpeed is called on every GUI pass, even when the slider has not moved.
			targetController.SetGlobalSpeed(GUILayout.HorizontalSlider(targetController.GetGlobalSpeed(), 0.0f, 5.0f, GUILayout.ExpandWidth(true)));

			GUILayout.Space(3);
			GUILayout.Label("Variables", m_oSubTitleStyle, GUILayout.ExpandWidth(true));
			GUILayout.Space(3);

			//List: Variables
			List<ISageVariable> aVariables = m_oDebuggingLibrary.Variables;
			for (int aVariableIdx = 0; aVariableIdx < aVariables.Count; ++aVariableIdx)
			{
				// Only float variables get a row; other variable types are skipped.
				if (aVariables[aVariableIdx] is ISageFloatVariable)
				{
					ISageFloatVariable aVariable = aVariables[aVariableIdx] as ISageFloatVariable;
					
					GUILayout.BeginHorizontal();
					GUILayout.Label(aVariable.Name);
					GUILayout.FlexibleSpace();
					float aVariableValue = aVariable.Value;
					GUILayout.Label(aVariableValue.ToString("F3"));
					GUILayout.EndHorizontal();
					
					// The slider starts from TargetValue and writes to Value, while the label
					// above shows the current Value.
					aVariable.Value = GUILayout.HorizontalSlider(aVariable.TargetValue, aVariable.Min, aVariable.Max, GUILayout.ExpandWidth(true));
				}
			}

			GUILayout.Space(3);
			GUILayout.Label("State Machines", m_oSubTitleStyle, GUILayout.ExpandWidth(true));
			GUILayout.Space(3);

			//List: State machines
			for (int aStateGraphIdx = 0; aStateGraphIdx < m_oDebuggingLibrary.StateGraphs.Count; ++aStateGraphIdx)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label(m_oDebuggingLibrary.StateGraphs[aStateGraphIdx].Name);
				GUILayout.FlexibleSpace();
				float aFinalWeight = m_oDebuggingLibrary.StateGraphs[aStateGraphIdx].FinalWeight;
				GUILayout.Label(aFinalWeight.ToString("F3"));
				// Both branches call EndHorizontal to close the row begun at the graph name,
				// before the state grid or after the Start button.
				if (targetController.ActiveStateMachines.Contains(m_oDebuggingLibrary.StateGraphs[aStateGraphIdx]))
				{
					if (GUILayout.Button("Stop"))
					{
						targetController.StopStateMachine(m_oDebuggingLibrary.StateGraphs[aStateGraphIdx].Name, 1.0f);
					}
					GUILayout.EndHorizontal();

					//Generate list of states
					m_oStateList.Clear();
					// Condition nodes are skipped, and only SageBaseStateNode names become
					// buttons.
					for (int aNodeIdx = 0; aNodeIdx < m_oDebuggingLibrary.StateGraphs[aStateGraphIdx].Nodes.Count; ++aNodeIdx)
					{
						if (m_oDebuggingLibrary.StateGraphs[aStateGraphIdx].Nodes[aNodeIdx] is SageConditionStateNode)
						{
							continue;
						}

						ISageNode aNode = m_oDebuggingLibrary.StateGraphs[aStateGraphIdx].Nodes[aNodeIdx];
						if (aNode is SageBaseStateNode)
						{
							SageBaseStateNode aStateNode = aNode as SageBaseStateNode;
							m_oStateList.Add(aStateNode.Name);
						}
					}

					int aStateCount = m_oStateList.Count;
					// Grid example: a 400-pixel panel fits 5 buttons per row; 12 states give 12/5
					// = 2 with a remainder, so 3 rows and 3*5-12 = 3 filler cells. With no states
					// there is 1 row of 5 fillers.
					int aMaxButtonsPerRow = (int)(aLocalRect.width / 75.0f);
					if (aMaxButtonsPerRow <= 0)
					{
						aMaxButtonsPerRow = 1;
					}
					int aRowCount = aStateCount / aMaxButtonsPerRow;
					if (aRowCount <= 0)
					{
						aRowCount = 1;
					}
					else if (aStateCount % aMaxButtonsPerRow != 0)
					{
						++aRowCount;
					}
					int aRemainingButtons = aRowCount * aMaxButtonsPerRow - aStateCount;

					GUILayout.BeginHorizontal(GUILayout.Height(20 * aRowCount));

					GUILayout.Space(10);
					GUILayout.Label("States");
					GUILayout.Space(5);

					GUILayout.BeginVertical();

					GUILayout.BeginHorizontal();
					for (int aStateIdx = 0; aStateIdx < aStateCount; ++aStateIdx)
					{
						// A new horizontal row starts after every aMaxButtonsPerRow buttons.
						if (aStateIdx != 0 && aStateIdx % aMaxButtonsPerRow == 0)
						{
							GUILayout.EndHorizontal();
							GUILayout.BeginHorizontal();
						}

						// The current state is matched by name.
						bool bCurrentState = m_oDebuggingLibrary.StateGraphs[aStateGraphIdx].CurrentState == m_oStateList[aStateIdx];
						Color aOldBackgroundColor = GUI.backgroundColor;
						GUI.backgroundColor = bCurrentState ? Color.green : aOldBackgroundColor;

						if (GUILayout.Button(m_oStateList[aStateIdx], GUILayout.MinWidth(1.0f), GUILayout.ExpandWidth(true)))
						{
							targetController.TransistionToState(m_oDebuggingLibrary.StateGraphs[aStateGraphIdx].Name, m_oStateList[aStateIdx]);
						}

						// The background colour is restored so the green highlight does not spill
						// onto later buttons.
						GUI.backgroundColor = aOldBackgroundColor;
					}

					// Filler labels make the last row hold as many cells as the others, so its
					// buttons stay the same width.
					for (int aEmptyButton = 0; aEmptyButton < aRemainingButtons; ++aEmptyButton)
					{
						GUILayout.Label("      ", GUILayout.MinWidth(1.0f), GUILayout.ExpandWidth(true));
					}
					GUILayout.EndHorizontal();

					GUILayout.EndVertical();

					GUILayout.Space(5);

					GUILayout.EndHorizontal();
				}
				else
				{
					if (GUILayout.Button("Start"))
					{
						targetController.StartStateMachine(m_oDebuggingLibrary.StateGraphs[aStateGraphIdx].Name, 0.25f);
					}
					GUILayout.EndHorizontal();
				}
			}

			GUILayout.Space(3);

			GUILayout.BeginHorizontal(GUILayout.Height(30));

			GUILayout.Label("Suspend and Play Animation", m_oSubTitleStyle, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
			string aShowButtonText = m_bShowSuspendAnimList ? "Hide" : "Show";
			// Toggling only changes whether the clip grid is drawn from the next pass on.
			if (GUILayout.Button(aShowButtonText, GUILayout.ExpandHeight(true)))
				m_bShowSuspendAnimList = !m_bShowSuspendAnimList;

			GUILayout.Space(6);

			GUILayout.EndHorizontal();

			if (m_bShowSuspendAnimList)
			{
				DisplayAnimations(aLocalRect);
			}
		}

		GUILayout.EndVertical();
		GUILayout.EndScrollView();

		GUI.EndGroup();
	}

	private void DisplayAnimations(Rect localRect)
	{
		if (TemplateAnimList == null)
		{
			return;
		}

		int aAnimCount = TemplateAnimList.Count;

		// Each clip button takes 125 pixels, and the rows and fillers are worked out as in the
		// state grid.
		int aMaxButtonsPerRow = (int)(localRect.width / 125.0f);
		if (aMaxButtonsPerRow <= 0)
		{
			aMaxButtonsPerRow = 1;
		}
		int aRowCount = aAnimCount / aMaxButtonsPerRow;
		if (aRowCount <= 0)
		{
			aRowCount = 1;
		}
		else if (aAnimCount % aMaxButtonsPerRow != 0)
		{
			++aRowCount;
		}
		int aRemainingButtons = aRowCount * aMaxButtonsPerRow - aAnimCount;

		GUILayout.BeginHorizontal(GUILayout.Height(20 * aRowCount));

		GUILayout.Space(5);
		
		GUILayout.BeginVertical();

		GUILayout.BeginHorizontal();
		// TemplateAnimList is read again on each access, comparing clip counts every time.
		for (int aAnimIdx = 0; aAnimIdx < TemplateAnimList.Count; ++aAnimIdx)
		{
			if (aAnimIdx != 0 && aAnimIdx % aMaxButtonsPerRow == 0)
			{
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
			}

			var sAnim = TemplateAnimList[aAnimIdx];

			Color aOldBackgroundColor = GUI.backgroundColor;
			// After a clip is chosen it shows green and every other clip red; otherwise the
			// default colour is kept.
			if (m_szLastSuspendAnimation != null)
			{
				GUI.backgroundColor = (sAnim == m_szLastSuspendAnimation) ? Color.green : Color.red;
			}
			else
			{
				GUI.backgroundColor = aOldBackgroundColor;
			}

			if (GUILayout.Button(sAnim, GUILayout.MinWidth(125.0f), GUILayout.ExpandWidth(true)))
			{
				// Clicks are ignored while the controller is suspended.
				if (!targetController.IsSuspended())
				{
					m_szLastSuspendAnimation = sAnim;
					targetController.SuspendAndPlayAnimation( sAnim, 1.0f, 0.2f, 0.2f );
				}
			}
			else if (!targetController.IsSuspended())
			{
				// The highlight is cleared on any pass where a button goes unclicked and the
				// controller is not suspended, so it lasts only while the suspension does.
				if (m_szLastSuspendAnimation != null)
				{
					m_szLastSuspendAnimation = null;
				}
			}

			GUI.backgroundColor = aOldBackgroundColor;
		}

		for (int aEmptyButton = 0; aEmptyButton < aRemainingButtons; ++aEmptyButton)
		{
			GUILayout.Label("      ", GUILayout.MinWidth(1.0f), GUILayout.ExpandWidth(true));
		}
		GUILayout.EndHorizontal();

		GUILayout.EndVertical();

		GUILayout.Space(5);

		GUILayout.EndHorizontal();
	}
	#endregion
}
