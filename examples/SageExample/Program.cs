using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using SageInternal;

/// <summary>
/// Does the engine's part for one character: builds its scene and library asset, adds the Sage
/// components, then runs frames through SendMessage, clicking the testing panel's buttons and
/// printing what a person would look at.
/// </summary>
public static class Program
{
	const float mc_fDeltaTime = 1.0f / 30.0f;

	public static void Main()
	{
		// The scene: a character with clips and a renderer, and the main camera.
		GameObject aCharacter = new GameObject("Character");
		Animation aAnimation = aCharacter.AddComponent<Animation>();
		foreach ((string aName, float aLength) in new[] { ("Idle", 2.0f), ("Walk", 1.0f), ("Run", 0.8f), ("Sit", 1.2f), ("Wave", 1.5f) })
		{
			aAnimation.AddClip(new AnimationClip(aName, aLength), aName);
		}
		aCharacter.AddComponent<Renderer>().bounds = new Bounds(Vector3.zero, new Vector3(1, 2, 1));
		GameObject aCameraObject = new GameObject("Camera");
		Camera.mainCamera = aCameraObject.AddComponent<Camera>();

		// The asset, made as the editor makes it, then the components that load it.
		SageLibraryAsset aAsset = ScriptableObject.CreateInstance<SageLibraryAsset>();
		aAsset.Config = BuildLibraryConfig();
		SageBaseController aController = aCharacter.AddComponent<SageBaseController>();
		aController.libraryAsset = aAsset;
		aCharacter.AddComponent<SageTestingGUI>().targetController = aController;

		// What the panel is made to do, by frame.
		Dictionary<int, string> aClicks = new Dictionary<int, string>
		{
			{ 5, "Start" }, { 30, "Move" }, { 45, "Speed slider to 1" }, { 90, "Suspend" }, { 105, "Resume" },
			{ 120, "Idle" }, { 135, "Show" }, { 140, "Wave" }, { 200, "Sit" }, { 260, "Stop" },
		};

		for (int aFrame = 0; aFrame <= 300; ++aFrame)
		{
			Time.deltaTime = mc_fDeltaTime;
			if (aFrame == 0)
			{
				aCharacter.SendMessage("Awake");
				aCharacter.SendMessage("Start");
			}
			aCharacter.SendMessage("Update");
			aCharacter.SendMessage("LateUpdate");

			if (aClicks.TryGetValue(aFrame, out string aClick))
			{
				// Slider 0 is the global speed, slider 1 the first variable.
				if (aClick.StartsWith("Speed"))
				{
					GUILayout.SetSlider(1, 1.0f);
				}
				else
				{
					GUILayout.Click(aClick);
				}
				Console.WriteLine(">>> frame " + aFrame + ": " + aClick);
			}
			GUILayout.Clear();
			aCharacter.SendMessage("OnGUI");

			if (aFrame % 15 == 0)
			{
				Print(aFrame, aController, aAnimation);
			}
		}

		aCharacter.SendMessage("OnDestroy");
	}

	static void Print(int frame, SageBaseController controller, Animation animation)
	{
		CultureInfo aInv = CultureInfo.InvariantCulture;
		ISageLibrary aLibrary = controller.LibraryRuntime;
		string aStates = string.Join(", ", aLibrary.StateGraphs.Select(g => g.Name + "=" + (g.CurrentState == "" ? "-" : g.CurrentState) + " (" + g.Status + ")"));
		Console.WriteLine(string.Format(aInv, "t={0:F2}s  {1}  suspended={2} globalWeight={3:F2}  character {4} camera {5}",
			frame * mc_fDeltaTime, aStates, aLibrary.IsSuspended, aLibrary.GlobalWeight, controller.transform.position, Camera.mainCamera.transform.position));
		List<string> aClips = new List<string>();
		foreach (AnimationState aState in animation)
		{
			aClips.Add(string.Format(aInv, "{0} w={1:F2} t={2:F2}{3}", aState.name, aState.weight, aState.time, aState.enabled ? "" : " off"));
		}
		Console.WriteLine("    clips: " + string.Join(" | ", aClips));
		Console.WriteLine("    panel: " + string.Join(" | ", GUILayout.Drawn.Where(s => s.Trim() != "")));
	}

	/// <summary>
	/// Builds the library through the factory as the editor does: a Speed variable and the
	/// Locomotion state machine with Idle, Move (Walk and Run weighted by Speed) and Sit, which
	/// plays once and goes back to Idle.
	/// </summary>
	static SageLibraryConfig BuildLibraryConfig()
	{
		ISageLibrary aLibrary = SageFactory.CreateLibrary(true);

		SageFloatVariable aSpeed = (SageFloatVariable)SageFactory.CreateVariable(aLibrary, SageVariableType.Float);
		aSpeed.Name = "Speed";
		aSpeed.Rate = 1.0f;

		ISageBlendGraph aIdleBlend = BlendGraph(aLibrary, "Idle Blend", WrapMode.Loop);
		Clip(aIdleBlend, "Idle", Vector3.zero);

		ISageBlendGraph aSitBlend = BlendGraph(aLibrary, "Sit Blend", WrapMode.Once);
		Clip(aSitBlend, "Sit", Vector3.zero);

		// Move: Speed 0 plays Walk, 1 plays Run, in between both by weight.
		ISageBlendGraph aMoveBlend = BlendGraph(aLibrary, "Move Blend", WrapMode.Loop);
		ISageNode aSpeedNode = SageFactory.CreateNode(aMoveBlend, SageNodeType.FloatVariable);
		((SageFloatVariableNodeSlot)aSpeedNode.Slots[0]).VariableGuid = aSpeed.Guid;
		ISageNode aFloatBlend = SageFactory.CreateNode(aMoveBlend, SageNodeType.FloatBlend);
		Link(aSpeedNode.Slots[0].Outputs[0], aFloatBlend.Slots[0].Inputs[0]);
		Link(aFloatBlend.Slots[1].Outputs[0], Clip(aMoveBlend, "Walk", new Vector3(0, 0, 1.5f)).Inputs[0]);
		Link(aFloatBlend.Slots[2].Outputs[0], Clip(aMoveBlend, "Run", new Vector3(0, 0, 4.0f)).Inputs[0]);

		ISageGraph aLocomotion = SageFactory.CreateGraph(aLibrary, SageGraphType.State);
		aLocomotion.Name = "Locomotion";
		ISageNodeSlot aIdle = State(aLocomotion, "Idle", aIdleBlend);
		ISageNodeSlot aMove = State(aLocomotion, "Move", aMoveBlend);
		ISageNodeSlot aSit = State(aLocomotion, "Sit", aSitBlend);
		Link(aIdle.Outputs[0], aMove.Inputs[0]);
		Link(aMove.Outputs[0], aIdle.Inputs[0]);
		Link(aIdle.Outputs[0], aSit.Inputs[0]);
		Link(aSit.Outputs[0], aIdle.Inputs[0]);

		SageLibraryConfig aConfig = aLibrary.WriteToConfig();
		SageFactory.RemoveLibrary(aLibrary);
		return aConfig;
	}

	static ISageBlendGraph BlendGraph(ISageLibrary library, string name, WrapMode wrapMode)
	{
		ISageBlendGraph aGraph = (ISageBlendGraph)SageFactory.CreateGraph(library, SageGraphType.Blend);
		aGraph.Name = name;
		aGraph.WrapMode = wrapMode;
		return aGraph;
	}

	static ISageNodeSlot Clip(ISageGraph graph, string name, Vector3 movement)
	{
		SageAnimationClipNodeSlot aSlot = (SageAnimationClipNodeSlot)SageFactory.CreateNode(graph, SageNodeType.AnimationClip).Slots[0];
		aSlot.Name = name;
		aSlot.ApplyMovement = movement.sqrMagnitude > 0.0f;
		aSlot.MovementAmount = movement;
		return aSlot;
	}

	static ISageNodeSlot State(ISageGraph stateGraph, string name, ISageBlendGraph blendGraph)
	{
		SageBaseStateNode aNode = (SageBaseStateNode)SageFactory.CreateNode(stateGraph, SageNodeType.BlendGraphState);
		aNode.Name = name;
		((SageBlendGraphStateNodeSlot)aNode.StateSlot).BlendGraphGuid = blendGraph.Guid;
		return aNode.StateSlot;
	}

	static void Link(ISageNodePort source, ISageNodePort target)
	{
		SageFactory.CreateNodeLink(SageNodeLinkType.Base, source, target);
	}
}
