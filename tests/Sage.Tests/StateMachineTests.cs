/*
 * Tests of state graphs: each builds graphs in a TestScene, drives them either directly after
 * Attach or through a SageBaseController loaded from the written config, advances frames with
 * Step, and asserts on CurrentState and on the Animation's clip states. Every clip lasts one
 * second and a default step is 0.1 seconds, so frame counts in the asserts follow from those two
 * numbers. The Paths and Conditions helpers each build a graph shared by several tests.
 */
using System.Collections.Generic;
using SageInternal;
using UnityEngine;
using Xunit;

namespace Sage.Tests
{
	public class StateMachineTests
	{
		/// <summary>
		/// Takes the first state node whose Name matches; with no match Find gives null and the
		/// cast keeps it null.
		/// </summary>
		private static SageBaseStateNode Node(ISageGraph graph, string name)
		{
			return (SageBaseStateNode)graph.Nodes.Find(node => node is SageBaseStateNode && ((SageBaseStateNode)node).Name == name);
		}

		// a controller on the character, loading the config as the engine loads its asset
		private static SageBaseController Run(TestScene scene, SageLibraryConfig config)
		{
			SageLibraryAsset asset = ScriptableObject.CreateInstance<SageLibraryAsset>();
			asset.Config = config;
			SageBaseController controller = scene.Character.AddComponent<SageBaseController>();
			controller.libraryAsset = asset;
			// Nothing else calls Awake here, so it is sent by hand before the controller is used.
			scene.Character.SendMessage("Awake");
			return controller;
		}

		// A loops; A->C(cost 5)->D and A->B(1)->E(1)->D, linked C first; B, C and E play once
		private static SageStateGraph Paths(TestScene scene)
		{
			SageStateGraph graph = scene.StateGraph("Paths");
			foreach (string name in new[] { "A", "C", "B", "E", "D" })
			{
				SageBlendGraph blendGraph = scene.BlendState(graph, name, name);
				// A once state ends after its one-second clip, ten default steps, and the path
				// test's 40-step loop leaves room for B and E in turn; D loops so it stays at the
				// end.
				blendGraph.WrapMode = (name == "A" || name == "D") ? WrapMode.Loop : WrapMode.Once;
			}
			// Via C the path costs 5 plus D's cost, via B and E it costs 1 plus 1 plus D's cost,
			// so the longer path is the cheaper one.
			Node(graph, "C").StateSlot.InCost = 5f;
			// C is linked before B, so a choice by link order would go through C; the path test
			// asserts C is never enabled.
			TestScene.Link(Node(graph, "A"), Node(graph, "C"));
			TestScene.Link(Node(graph, "A"), Node(graph, "B"));
			TestScene.Link(Node(graph, "C"), Node(graph, "D"));
			TestScene.Link(Node(graph, "B"), Node(graph, "E"));
			TestScene.Link(Node(graph, "E"), Node(graph, "D"));
			return graph;
		}

		// Idle -> condition on the variable "Speed" -> Run, or Jump at a higher cost
		private static SageStateGraph Conditions(TestScene scene, bool greater, out SageFloatVariable speed)
		{
			speed = (SageFloatVariable)SageFactory.CreateVariable(scene.Library, SageVariableType.Float);
			speed.Name = "Speed";
			SageStateGraph graph = scene.StateGraph("Conditions");
			// The condition node is created before Idle, which is why the start test checks that
			// Start passes over it and enters Idle.
			SageConditionStateNode condition = TestScene.State<SageConditionStateNode>(graph, SageNodeType.ConditionState, "Fast");
			SageConditionStateNodeSlot slot = (SageConditionStateNodeSlot)condition.StateSlot;
			slot.Threshold = 0.5f;
			// With greater true, 0.4 leaves the machine in Idle and 1 moves it; with greater
			// false, 1 leaves it and 0.2 moves it.
			slot.Greater = greater;
			ISageNode variableNode = SageFactory.CreateNode(graph, SageNodeType.FloatVariable);
			((SageFloatVariableNodeSlot)variableNode.Slots[0]).VariableGuid = speed.Guid;
			// The variable feeds input 1; input 0 is where Link between two state nodes attaches
			// the incoming state.
			TestScene.Link(variableNode.Slots[0].Outputs[0], slot.Inputs[1]);
			foreach (string name in new[] { "Idle", "Run", "Jump" })
			{
				scene.BlendState(graph, name, name);
			}
			// Jump costs 2, so a met condition goes to Run, whose cost is left as created.
			Node(graph, "Jump").StateSlot.InCost = 2f;
			TestScene.Link(Node(graph, "Idle"), condition);
			TestScene.Link(condition, Node(graph, "Jump"));
			TestScene.Link(condition, Node(graph, "Run"));
			return graph;
		}

		[Fact]
		public void StartEntersTheFirstStateThatIsNotAConditionAndFadesIn()
		{
			TestScene scene = new TestScene("Idle", "Run", "Jump");
			SageStateGraph graph = Conditions(scene, true, out SageFloatVariable speed);
			scene.Attach();

			// A half-second fade in: after two 0.1 steps, 0.2 seconds, Idle's weight is partway;
			// after five more it is 1.
			graph.Start(0.5f);
			scene.Step(2);

			Assert.Equal("Idle", graph.CurrentState);
			Assert.InRange(scene.Animation["Idle"].weight, 0.01f, 0.99f);
			Assert.False(scene.Animation["Run"].enabled);
			scene.Step(5);
			Assert.Equal(1f, scene.Animation["Idle"].weight);
		}

		[Fact]
		public void TransitionByNameFollowsTheCheapestPathPlayingEachStateInTurn()
		{
			TestScene scene = new TestScene("A", "B", "C", "D", "E");
			Paths(scene);
			// The graph is written to a config and rebuilt by the controller, so the asserts read
			// the runtime graph, not the one built here.
			SageBaseController controller = Run(scene, scene.Library.WriteToConfig());
			ISageStateGraph graph = controller.LibraryRuntime.StateGraphs[0];
			controller.StartStateMachine("Paths", 0f);
			scene.Step(1);

			controller.TransistionToState("Paths", "D");
			// Recording starts right after the call, so A is already left and the list begins with
			// B.
			List<string> visited = new List<string> { graph.CurrentState };
			for (int i = 0; i < 40; i++)
			{
				scene.Step(1);
				if (visited[visited.Count - 1] != graph.CurrentState)
				{
					visited.Add(graph.CurrentState);
				}
				// C stays disabled on every frame of the walk, not just at its end.
				Assert.False(scene.Animation["C"].enabled);
			}

			Assert.Equal(new[] { "B", "E", "D" }, visited);
			Assert.False(scene.Animation["B"].enabled);
			Assert.Equal(1f, scene.Animation["D"].weight);
		}

		[Fact]
		public void DirectOrUnlinkedTransitionGoesStraightThereAndStoppedOrCurrentDoNothing()
		{
			TestScene scene = new TestScene("A", "B", "C", "D", "E");
			SageStateGraph graph = Paths(scene);
			scene.Attach();
			// Before Start no transition is made and false comes back.
			Assert.False(graph.TransitionToState(Node(graph, "D"), true));

			graph.Start(0f);
			// Asking for the current state returns false.
			Assert.False(graph.TransitionToState(Node(graph, "A"), false));
			// With the direct flag the machine jumps to D at once and B never plays.
			Assert.True(graph.TransitionToState(Node(graph, "D"), true));
			Assert.Equal("D", graph.CurrentState);
			scene.Step(1);
			Assert.False(scene.Animation["B"].enabled);

			// nothing links out of D: no path, so straight back to A, still fading out
			Assert.True(graph.TransitionToState(Node(graph, "A"), false));
			Assert.Equal("A", graph.CurrentState);
			scene.Step(5);
			// Five steps later A has faded in fully and D has faded out and been disabled.
			Assert.Equal((true, 1f, false), (scene.Animation["A"].enabled, scene.Animation["A"].weight, scene.Animation["D"].enabled));
		}

		[Fact]
		public void ConditionMovesTheMachineWhileItsStateIsCurrentOnly()
		{
			TestScene scene = new TestScene("Idle", "Run", "Jump");
			SageStateGraph graph = Conditions(scene, true, out SageFloatVariable speed);
			scene.Attach();
			graph.Start(0f);
			speed.Value = 0.4f;
			scene.Step(1);
			Assert.Equal("Idle", graph.CurrentState);

			// Jump is current, so the condition fed only by Idle has no effect while speed is 1.
			graph.TransitionToState(Node(graph, "Jump"), true);
			speed.Value = 1f;
			scene.Step(2);
			Assert.Equal("Jump", graph.CurrentState);

			graph.TransitionToState(Node(graph, "Idle"), true);
			scene.Step(1);
			// Back in Idle with speed 1, the condition moves on within one step.
			Assert.Equal("Run", graph.CurrentState);
		}

		[Fact]
		public void ConditionNotGreaterReactsToValuesBelowItsThreshold()
		{
			TestScene scene = new TestScene("Idle", "Run", "Jump");
			SageStateGraph graph = Conditions(scene, false, out SageFloatVariable speed);
			// The value is set before Attach and Start, so it is already above the threshold when
			// Idle is entered.
			speed.Value = 1f;
			scene.Attach();
			graph.Start(0f);
			scene.Step(2);
			Assert.Equal("Idle", graph.CurrentState);

			speed.Value = 0.2f;
			scene.Step(1);
			Assert.Equal("Run", graph.CurrentState);
		}

		[Fact]
		public void ConditionFedByTwoStatesReactsAfterTheFirstIsStoppedAndTheStateItLeavesFadesOutFully()
		{
			TestScene scene = new TestScene("Idle", "Run", "Jump");
			SageStateGraph graph = Conditions(scene, true, out SageFloatVariable speed);
			// The condition now has two states feeding it, Idle and Jump.
			TestScene.Link(Node(graph, "Jump"), Node(graph, "Fast"));
			scene.Attach();
			graph.Start(0f);
			graph.TransitionToState(Node(graph, "Jump"), true);
			// Steps of 0.0625 are exact in binary, so the weights below compare equal without
			// tolerance.
			scene.Step(5, 0.0625f);
			Assert.False(scene.Animation["Idle"].enabled);

			speed.Value = 1f;
			scene.Step(1, 0.0625f);
			Assert.Equal("Run", graph.CurrentState);
			List<float> weights = new List<float>();
			for (int i = 0; i < 4; i++)
			{
				scene.Step(1, 0.0625f);
				weights.Add(scene.Animation["Jump"].enabled ? scene.Animation["Jump"].weight : -1f);
			}
			// Each 0.0625 step removes 0.25 of weight, a quarter-second fade; on the fourth step
			// Jump reaches zero and is disabled, read as -1.
			Assert.Equal(new[] { 0.75f, 0.5f, 0.25f, -1f }, weights);
		}

		[Fact]
		public void TriggerPicksTheCheapestLinkedStateAndForcesARestartWhenSet()
		{
			TestScene scene = new TestScene("Idle", "Far", "Near");
			SageStateGraph graph = scene.StateGraph("Triggers");
			foreach (string name in new[] { "Idle", "Far", "Near" })
			{
				scene.BlendState(graph, name, name);
			}
			// Far costs 3, so the trigger picks Near.
			Node(graph, "Far").StateSlot.InCost = 3f;
			SageTriggerNode trigger = (SageTriggerNode)SageFactory.CreateNode(graph, SageNodeType.Trigger);
			SageTriggerNodeSlot slot = (SageTriggerNodeSlot)trigger.Slots[0];
			slot.TriggerName = "Jump";
			TestScene.Link(trigger, Node(graph, "Far"));
			TestScene.Link(trigger, Node(graph, "Near"));
			scene.Attach();
			graph.Start(0f);

			// The slot holds "Jump" and "jump" still fires, so the name match ignores case.
			Assert.True(trigger.Trigger("jump"));
			Assert.Equal("Near", graph.CurrentState);
			scene.Step(3);
			float time = scene.Animation["Near"].time;
			Assert.True(time > 0f);

			trigger.Trigger("Jump");
			// Triggering while Near is already current leaves its time unchanged: no restart.
			Assert.Equal(time, scene.Animation["Near"].time);

			slot.ForceTransition = true;
			Assert.True(trigger.Trigger("Jump"));
			// With ForceTransition set, Near restarts at time 0 and stays enabled.
			Assert.Equal(("Near", 0f, true), (graph.CurrentState, scene.Animation["Near"].time, scene.Animation["Near"].enabled));
		}

		[Fact]
		public void NestedAndParallelStateMachinesStartAndStopWithTheirParent()
		{
			TestScene scene = new TestScene("Idle", "Breathe");
			SageStateGraph top = scene.StateGraph("Top");
			SageStateGraph nested = scene.StateGraph("Nested");
			SageStateGraph parallel = scene.StateGraph("Parallel");
			scene.BlendState(nested, "Idle", "Idle");
			scene.BlendState(parallel, "Breathe", "Breathe");
			SageBaseStateNode par = TestScene.State<SageParallelStateMachineStateNode>(top, SageNodeType.ParallelStateMachineState, "Par");
			((SageStateMachineStateNodeSlot)par.StateSlot).StateGraphGuid = parallel.Guid;
			SageBaseStateNode sub = TestScene.State<SageStateMachineStateNode>(top, SageNodeType.StateMachineState, "Sub");
			((SageStateMachineStateNodeSlot)sub.StateSlot).StateGraphGuid = nested.Guid;
			scene.Attach();

			top.Start(0f);
			scene.Step(1);
			// Par is created first, yet Sub is current, while the parallel graph runs its own
			// state.
			Assert.Equal(("Sub", "Idle", "Breathe"), (top.CurrentState, nested.CurrentState, parallel.CurrentState));
			Assert.Equal((1f, 1f), (scene.Animation["Idle"].weight, scene.Animation["Breathe"].weight));

			top.Stop(0.2f);
			// Three steps, 0.3 seconds, outlast the 0.2 second fade, so every clip is stopped by
			// the asserts.
			scene.Step(3);
			Assert.Equal((SageStatus.Stopped, SageStatus.Stopped, ""), (nested.Status, parallel.Status, top.CurrentState));
			Assert.False(sub.StateSlot.StateStarted || par.StateSlot.StateStarted);
			Assert.False(scene.Animation["Idle"].enabled || scene.Animation["Breathe"].enabled);
		}

		[Fact]
		public void LayerBlendModeAndMixingTransformsReachTheClipStates()
		{
			TestScene scene = new TestScene("Wave", "Point");
			Transform spine = new GameObject("Spine").transform;
			spine.parent = scene.Character.transform;
			SageStateGraph graph = scene.StateGraph("Upper");
			graph.Layer = 2;
			graph.BlendMode = AnimationBlendMode.Additive;
			ISageNode list = SageFactory.CreateNode(graph, SageNodeType.AnimListState);
			((SageAnimListStateCollectionNodeSlot)list.Slots[1]).Anims.Add("Wave");
			scene.BlendState(graph, "Aim", "Point");
			SageLibraryConfig config = scene.Library.WriteToConfig();
			SageConfigDictionary graphConfig = config.StateGraphConfigs[0].GraphConfig;
			// These keys are written into the config after WriteToConfig, so only the controller's
			// runtime sees them.
			graphConfig.Ints.Set("MixingTransformCount", 2);
			graphConfig.Strings.Set("MixingTransform0", "Spine");
			graphConfig.Bools.Set("MixingTransformRecursive0", false);
			// No transform named Tail exists under the character, and the asserts expect Spine
			// alone on each clip.
			graphConfig.Strings.Set("MixingTransform1", "Tail");

			SageBaseController controller = Run(scene, config);
			controller.StartStateMachine("Upper", 0f);
			scene.Step(1);

			AnimationState wave = scene.Animation["Wave"];
			Assert.Equal((true, 2, AnimationBlendMode.Additive), (wave.enabled, wave.layer, wave.blendMode));
			// Assert.Single returns the one element, which must be the Spine transform itself.
			Assert.Same(spine, Assert.Single(wave.MixingTransforms));

			// a plain blend-graph state's clip, named before its graph had a parent state graph
			controller.TransistionToState("Upper", "Aim");
			scene.Step(1);
			Assert.Same(spine, Assert.Single(scene.Animation["Point"].MixingTransforms));
		}
	}
}
