using SageInternal;
using UnityEngine;
using Xunit;

namespace Sage.Tests
{
	public class ControllerTests
	{
		// "Locomotion": Idle (clip Idle) <-> Move (clip Walk, moving 2 units a second forward), and
		// "Other", never started; loaded by a controller on the character as the engine loads it
		private static SageBaseController Controller(TestScene scene)
		{
			SageStateGraph graph = scene.StateGraph("Locomotion");
			scene.BlendState(graph, "Idle", "Idle");
			SageBlendGraph move = scene.BlendState(graph, "Move", "Walk");
			SageAnimationClipNodeSlot walk = (SageAnimationClipNodeSlot)move.Nodes[0].Slots[0];
			// ApplyMovement makes the clip's movement amount move the character, which the
			// root-movement test measures.
			walk.ApplyMovement = true;
			walk.MovementAmount = new Vector3(0f, 0f, 2f);
			// These two links let the Idle and Move states transition into each other.
			TestScene.Link(graph.Nodes[0], graph.Nodes[1]);
			TestScene.Link(graph.Nodes[1], graph.Nodes[0]);
			scene.BlendState(scene.StateGraph("Other"), "Still", "Wave");

			SageLibraryAsset asset = ScriptableObject.CreateInstance<SageLibraryAsset>();
			asset.Config = scene.Library.WriteToConfig();
			SageBaseController controller = scene.Character.AddComponent<SageBaseController>();
			controller.libraryAsset = asset;
			// Awake has the controller load the library from the asset and take the character's
			// Animation as its target.
			scene.Character.SendMessage("Awake");
			return controller;
		}

		// the engine's frame: Update of every component (the Animation's step first), then LateUpdate
		private static void Frames(TestScene scene, int frames, float deltaTime = 0.1f)
		{
			for (int i = 0; i < frames; i++)
			{
				// Time.deltaTime is set before Update, because the Animation component and the
				// controller both read it during that frame.
				Time.deltaTime = deltaTime;
				scene.Character.SendMessage("Update");
				scene.Character.SendMessage("LateUpdate");
			}
		}

		private static void Click(TestScene scene, string button)
		{
			// GUILayout keeps its clicks and drawn items between calls, so it is cleared first.
			// Only the named button reports a click during this OnGUI.
			GUILayout.Clear();
			GUILayout.Click(button);
			scene.Character.SendMessage("OnGUI");
		}

		[Fact]
		public void ControllerPlaysAStateMachineOnItsClipsAndAStateChangeByNameReachesTheStates()
		{
			TestScene scene = new TestScene("Idle", "Walk", "Wave");
			SageBaseController controller = Controller(scene);
			Assert.Same(scene.Animation, controller.LibraryRuntime.AnimTarget);
			// Loading the library starts no state machine.
			Assert.Empty(controller.ActiveStateMachines);

			controller.StartStateMachine("Locomotion", 0f);
			Frames(scene, 1);
			Assert.Equal(new[] { controller.LibraryRuntime.StateGraphs[0] }, controller.ActiveStateMachines);
			Assert.Equal(1f, scene.Animation["Idle"].weight);
			// Walk's state is not enabled while Move has no weight.
			Assert.False(scene.Animation["Walk"].enabled);

			controller.TransistionToState("Locomotion", "Move");
			Frames(scene, 1);
			// After one 0.1 s frame the transition to Move is still partway through.
			Assert.InRange(scene.Animation["Walk"].weight, 0.01f, 0.99f);
			Frames(scene, 4);
			Assert.Equal("Move", controller.LibraryRuntime.StateGraphs[0].CurrentState);
			Assert.Equal(1f, scene.Animation["Walk"].weight);
			// After the transition, Idle's clip state is turned off, not left at weight 0.
			Assert.False(scene.Animation["Idle"].enabled);
		}

		[Fact]
		public void UnknownStateMachineOrStateNamesChangeNothing()
		{
			TestScene scene = new TestScene("Idle", "Walk", "Wave");
			SageBaseController controller = Controller(scene);
			// Unknown names in start, transition and stop calls are ignored; nothing is started,
			// changed or stopped.
			controller.StartStateMachine("Nothing", 0f);
			controller.TransistionToState("Nothing", "Move");
			Assert.Empty(controller.ActiveStateMachines);

			controller.StartStateMachine("Locomotion", 0f);
			controller.TransistionToState("Locomotion", "Nothing");
			controller.StopStateMachine("Nothing", 0f);
			Frames(scene, 1);
			Assert.Equal("Idle", controller.LibraryRuntime.StateGraphs[0].CurrentState);
			Assert.Single(controller.ActiveStateMachines);
		}

		[Fact]
		public void SuspendFadesTheLibraryOutAndResumeFadesItBackIn()
		{
			TestScene scene = new TestScene("Idle", "Walk", "Wave");
			SageBaseController controller = Controller(scene);
			controller.StartStateMachine("Locomotion", 0f);
			Frames(scene, 1);

			controller.Suspend(0.5f);
			Assert.True(controller.IsSuspended());
			// At 0.1 s a frame, two frames put a 0.5 s fade partway, and six frames complete it,
			// disabling the clip.
			Frames(scene, 2);
			Assert.InRange(scene.Animation["Idle"].weight, 0.01f, 0.99f);
			Frames(scene, 4);
			Assert.Equal(0f, scene.Animation["Idle"].weight);
			Assert.False(scene.Animation["Idle"].enabled);

			// Resume fades the library back in over the same 0.5 s.
			controller.Resume(0.5f);
			Assert.False(controller.IsSuspended());
			Frames(scene, 2);
			Assert.InRange(scene.Animation["Idle"].weight, 0.01f, 0.99f);
			Frames(scene, 4);
			Assert.Equal(1f, scene.Animation["Idle"].weight);
		}

		[Fact]
		public void SuspendAndPlayAnimationPlaysTheClipAndResumesTheLibraryNearItsEnd()
		{
			TestScene scene = new TestScene("Idle", "Walk", "Wave");
			SageBaseController controller = Controller(scene);
			controller.StartStateMachine("Locomotion", 0f);
			Frames(scene, 1);

			// 1 s clip at speed 2: 0.2 a frame, blended out once within 0.2 of its end
			controller.SuspendAndPlayAnimation("Wave", 2f, 0.2f, 0.2f);
			Assert.True(controller.IsSuspended());
			Frames(scene, 3);
			Assert.Equal(1f, scene.Animation["Wave"].weight);
			Assert.Equal(0.6f, scene.Animation["Wave"].time, 3);
			Assert.False(scene.Animation["Idle"].enabled);
			Assert.True(controller.IsSuspended());

			Frames(scene, 2);
			Assert.False(controller.IsSuspended());
			Frames(scene, 3);
			// Three more frames let Wave blend out over its 0.2 s and let Idle return to full
			// weight.
			Assert.False(scene.Animation["Wave"].enabled);
			Assert.Equal(1f, scene.Animation["Idle"].weight);

			// a clip the library plays: its state is turned off when the library's weight reaches 0
			controller.SuspendAndPlayAnimation("Idle", 1f, 0.2f, 0.2f);
			Frames(scene, 4);
			Assert.False(controller.IsSuspended());
			Assert.Equal(1f, scene.Animation["Idle"].weight);
		}

		[Fact]
		public void ClipWithMovementMovesAndTurnsTheCharacterInItsOwnSpaceAndTheAccumulatorsAreCleared()
		{
			TestScene scene = new TestScene("Idle", "Walk", "Wave");
			SageBaseController controller = Controller(scene);
			// A 90-degree turn about up maps the character's local forward (0,0,1) to world +x.
			scene.Character.transform.rotation = Quaternion.AngleAxis(90f, Vector3.up);
			controller.StartStateMachine("Locomotion", 0f);
			Frames(scene, 3);
			// Idle has no movement, so the character stays at the origin.
			Assert.Equal(0f, scene.Character.transform.position.magnitude);

			controller.TransistionToState("Locomotion", "Move");
			// Thirteen frames let the transition to Move finish; the five frames after that run at
			// full weight.
			Frames(scene, 13);
			Vector3 position = scene.Character.transform.position;
			Frames(scene, 5);

			// local forward is world +x: 2 units a second at full weight, 0.5 s
			Assert.Equal(1f, scene.Character.transform.position.x - position.x, 3);
			Assert.Equal(0f, scene.Character.transform.position.z, 3);

			// turning 90 degrees a second about up for 0.5 s, standing still: forward at 135 degrees
			ISageGraph move = controller.LibraryRuntime.BlendGraphs.Find(graph => graph.Name == "Move");
			SageAnimationClipNodeSlot walk = (SageAnimationClipNodeSlot)move.Nodes[0].Slots[0];
			walk.MovementAmount = Vector3.zero;
			walk.RotationAmount = new Vector3(0f, 90f, 0f);
			Frames(scene, 5);
			// Forty-five more degrees over 0.5 s take the heading from 90 to 135 degrees, so
			// forward is (sin 135, 0, cos 135) = (0.7071, 0, -0.7071).
			Assert.Equal(0.7071f, scene.Character.transform.forward.x, 3);
			Assert.Equal(-0.7071f, scene.Character.transform.forward.z, 3);
			// Both accumulators are zero after the frame, meaning the movement and rotation
			// gathered were applied to the transform and reset.
			Assert.Equal(Vector3.zero, controller.LibraryRuntime.MovementAccumulator);
			Assert.Equal(Vector3.zero, controller.LibraryRuntime.RotationAccumulator);
		}

		[Fact]
		public void TestingGUIFramesTheCameraOnTheCharacterAndItsButtonsStartChangeAndStopAStateMachine()
		{
			TestScene scene = new TestScene("Idle", "Walk", "Wave");
			SageBaseController controller = Controller(scene);
			// The bounds are 1 × 2 × 1, so the diagonal is √6 ≈ 2.449. The GUI uses this to place
			// the camera.
			scene.Character.AddComponent<Renderer>().bounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
			// mainCamera is static; the GUI frames whichever camera is set here.
			Camera.mainCamera = new GameObject("Camera").AddComponent<Camera>();
			scene.Character.transform.position = new Vector3(1f, 0f, 3f);
			scene.Character.AddComponent<SageTestingGUI>().targetController = controller;
			scene.Character.SendMessage("Start");
			try
			{
				Frames(scene, 1);
				// bounds diagonal 2.449: 0.75 of it up, 2 of it behind along forward (-1,0,0)
				Vector3 camera = Camera.mainCamera.transform.position;
				// The character faces +x, so the camera looks along -x. It sits 2 × 2.449 = 4.899
				// from the character's x of 1, at a height of 0.75 × 2.449 = 1.837, with the
				// character's z of 3.
				Assert.Equal(1f + 4.899f, camera.x, 2);
				Assert.Equal(1.837f, camera.y, 2);
				Assert.Equal(3f, camera.z, 2);
				Assert.Equal(-1f, Camera.mainCamera.transform.forward.x, 3);

				ISageStateGraph graph = controller.LibraryRuntime.StateGraphs[0];
				Click(scene, "Start");
				Assert.NotEqual(SageStatus.Stopped, graph.Status);
				// Start starts only the first state graph; "Other" stays stopped.
				Assert.Equal(SageStatus.Stopped, controller.LibraryRuntime.StateGraphs[1].Status);
				Frames(scene, 5);
				Click(scene, "Move");
				Assert.Equal("Move", graph.CurrentState);
				// The GUI draws a button for each state, including the one not current.
				Assert.Contains("Idle", GUILayout.Drawn);
				Click(scene, "Stop");
				// Eleven frames give the stop time to finish, after which Walk's state is
				// disabled.
				Frames(scene, 11);
				Assert.Equal(SageStatus.Stopped, graph.Status);
				Assert.False(scene.Animation["Walk"].enabled);
			}
			finally
			{
				scene.Character.SendMessage("OnDestroy");
			}
			// OnDestroy clears the static instance and the controller's runtime library.
			Assert.Null(SageTestingGUI.Instance);
			Assert.Null(controller.LibraryRuntime);
		}

		[Fact]
		public void PanelAnimationButtonPlaysOnlyWhileNotSuspendedAndTheSpeedSliderAndResetReachTheClips()
		{
			TestScene scene = new TestScene("Idle", "Walk", "Wave");
			SageBaseController controller = Controller(scene);
			scene.Character.AddComponent<SageTestingGUI>().targetController = controller;
			scene.Character.SendMessage("Start");
			try
			{
				controller.StartStateMachine("Locomotion", 0f);
				// Slider 0 is given the value 2 before the panel opens with "Show", and the clip
				// speeds follow it in the next frame; "Reset" puts them back to 1.
				GUILayout.SetSlider(0, 2f);
				Click(scene, "Show");
				Frames(scene, 1);
				Assert.Equal(2f, scene.Animation["Idle"].speed);
				Click(scene, "Reset");
				Frames(scene, 1);
				Assert.Equal(1f, scene.Animation["Idle"].speed);

				Click(scene, "Wave");
				Assert.True(controller.IsSuspended());
				Frames(scene, 2);
				// A second click while the first Wave is still playing suspended does not restart
				// it: after three frames at speed 1 the time is 0.3, not 0.1.
				Click(scene, "Wave");
				Frames(scene, 1);
				Assert.Equal(0.3f, scene.Animation["Wave"].time, 3);

				controller.Suspend(0f);
				Click(scene, "Walk");
				// While suspended, an animation button does not start its clip.
				Assert.False(scene.Animation["Walk"].enabled);
			}
			finally
			{
				scene.Character.SendMessage("OnDestroy");
			}
		}

		[Fact]
		public void SecondTestingGUIGetsNoLibraryAndDestroyingItKeepsTheFirst()
		{
			TestScene scene = new TestScene("Idle", "Walk", "Wave");
			SageBaseController controller = Controller(scene);
			SageTestingGUI first = scene.Character.AddComponent<SageTestingGUI>();
			first.targetController = controller;
			scene.Character.SendMessage("Start");
			GameObject other = new GameObject("Other");
			SageTestingGUI second = other.AddComponent<SageTestingGUI>();
			second.targetController = controller;
			try
			{
				other.SendMessage("Start");
				GUILayout.Clear();
				other.SendMessage("OnGUI");
				// The second GUI is not the instance, so it gets no library and draws only four
				// items.
				Assert.Equal(4, GUILayout.Drawn.Count);
				other.SendMessage("OnDestroy");
				// Destroying the second GUI leaves the first one as the static instance.
				Assert.Same(first, SageTestingGUI.Instance);
			}
			finally
			{
				scene.Character.SendMessage("OnDestroy");
			}
			Assert.Null(SageTestingGUI.Instance);
		}
	}
}
