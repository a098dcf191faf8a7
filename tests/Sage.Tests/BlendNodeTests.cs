/*
 * Tests for the blend-graph nodes. Each test builds a scene with the helpers below, links variable
 * nodes into clip weight and speed inputs (directly or through blend, min and max nodes), advances
 * the scene and checks the weight, speed or time of the clip states. The usual order is Move (or a
 * hand-built graph), then links, then Play, which attaches and starts the first state graph, then
 * further Step calls after a variable changes. Some tests read node outputs directly, right after
 * setting a variable and without a Step.
 */
using System.Linq;
using SageInternal;
using UnityEngine;
using Xunit;

namespace Sage.Tests
{
	public class BlendNodeTests
	{
		// a state machine "Main" whose first state, "Move", plays a blend graph of these clips and
		// is entered at full weight at once
		private static SageBlendGraph Move(TestScene scene, params string[] clipNames)
		{
			SageStateGraph stateGraph = scene.StateGraph("Main");
			SageBlendGraph blendGraph = scene.BlendState(stateGraph, "Move", clipNames);
			((SageBaseStateNode)stateGraph.Nodes[0]).StateSlot.InTime = 0f;
			return blendGraph;
		}

		private static void Play(TestScene scene, int frames = 1)
		{
			// Attach, Start and Step always run in this order; with frames set to 0 the state
			// graph is started but not advanced, which the editor preview test relies on.
			scene.Attach();
			scene.Library.StateGraphs[0].Start(0f);
			scene.Step(frames);
		}

		private static SageFloatVariable Variable(TestScene scene, float value, float min = 0f, float max = 1f)
		{
			// Min and Max are set before Value because Value is clamped to the range: with the
			// default 0..1 range, a value of 5 becomes a target of 1. For that reason, values such
			// as -1 or 2 need a wider range first.
			SageFloatVariable variable = (SageFloatVariable)SageFactory.CreateVariable(scene.Library, SageVariableType.Float);
			variable.Min = min;
			variable.Max = max;
			variable.Value = value;
			return variable;
		}

		// the output of a new variable node of graph reading the variable
		private static ISageNodePort Read(ISageGraph graph, ISageVariable variable)
		{
			// A FloatVariable node has a single slot; pointing its VariableGuid at the variable
			// makes output 0 carry that variable's value.
			SageFloatVariableNodeSlot slot = (SageFloatVariableNodeSlot)SageFactory.CreateNode(graph, SageNodeType.FloatVariable).Slots[0];
			slot.VariableGuid = variable.Guid;
			return slot.Outputs[0];
		}

		private static ISageNodePort WeightInput(ISageGraph graph, int clip)
		{
			// Clip nodes come first in the blend graph, in the order of the names given to
			// BlendState. On a clip slot, input 0 is the weight and input 1 is the speed, as the
			// first test links them.
			return graph.Nodes[clip].Slots[0].Inputs[0];
		}

		private static (float, float) Weights(TestScene scene, string a, string b)
		{
			// Returning a tuple lets one Assert.Equal check both clips and report both values on
			// failure.
			return (scene.Animation[a].weight, scene.Animation[b].weight);
		}

		private static SageAnimListStateNode AnimList(ISageGraph graph, params string[] anims)
		{
			SageAnimListStateNode node = TestScene.State<SageAnimListStateNode>(graph, SageNodeType.AnimListState, "List");
			((SageAnimListStateCollectionNodeSlot)node.Slots[1]).Anims.AddRange(anims);
			return node;
		}

		[Fact]
		public void ClipWeightAndSpeedInputsReachItsStateWithTheSpeedScaledByGlobalSpeed()
		{
			TestScene scene = new TestScene("Walk");
			SageBlendGraph move = Move(scene, "Walk");
			// Syncing is turned off so the clip keeps its own computed speed.
			move.SyncAnims = false;
			TestScene.Link(Read(move, Variable(scene, 0.5f)), WeightInput(move, 0));
			// speed input 0.25 between BaseSpeed 1 and MaxSpeed 2 gives 1.25, times global speed 2
			TestScene.Link(Read(move, Variable(scene, 0.25f)), move.Nodes[0].Slots[0].Inputs[1]);
			scene.Library.GlobalSpeed = 2f;

			// At speed 2.5 the time reaches 0.5 over the two steps, or 0.25 of clip time per step.
			Play(scene, 2);

			AnimationState walk = scene.Animation["Walk"];
			Assert.Equal((true, 0.5f, 2.5f), (walk.enabled, walk.weight, walk.speed));
			Assert.Equal(0.5f, walk.time, 4);
		}

		[Fact]
		public void VariableMovingTowardItsTargetDrivesAClipWeightThroughAVariableNode()
		{
			TestScene scene = new TestScene("Walk");
			SageBlendGraph move = Move(scene, "Walk");
			SageFloatVariable blend = Variable(scene, 0f);
			// At a rate of 2, each step moves the value 0.2 toward its target, so one step gives
			// 0.2 and five steps give 1.
			blend.Rate = 2f;
			TestScene.Link(Read(move, blend), WeightInput(move, 0));
			Play(scene);
			// The variable starts at 0, so the weight is 0 until the target changes.
			Assert.Equal(0f, scene.Animation["Walk"].weight);

			blend.Value = 1f;
			scene.Step(1);
			Assert.Equal(0.2f, scene.Animation["Walk"].weight, 5);
			scene.Step(4);
			Assert.Equal(1f, scene.Animation["Walk"].weight);
		}

		[Fact]
		public void FloatBlendNodeWeightsItsTwoEntriesByTheInputValue()
		{
			TestScene scene = new TestScene("Walk", "Run");
			SageBlendGraph move = Move(scene, "Walk", "Run");
			// A new FloatBlend node has the input slot 0 and two entry slots, 1 and 2; entry 1
			// feeds the Walk weight and entry 2 the Run weight.
			ISageNode blendNode = SageFactory.CreateNode(move, SageNodeType.FloatBlend);
			SageFloatVariable speed = Variable(scene, 0.25f);
			TestScene.Link(Read(move, speed), blendNode.Slots[0].Inputs[0]);
			TestScene.Link(blendNode.Slots[1].Outputs[0], WeightInput(move, 0));
			TestScene.Link(blendNode.Slots[2].Outputs[0], WeightInput(move, 1));
			Play(scene);
			// An input of 0.25 between entries 0 and 1 gives the lower entry 1 - 0.25 = 0.75 and
			// the upper 0.25.
			Assert.Equal((0.75f, 0.25f), Weights(scene, "Walk", "Run"));

			speed.Value = 0.6f;
			scene.Step(1);
			Assert.Equal(0.4f, scene.Animation["Walk"].weight, 5);
			Assert.Equal(0.6f, scene.Animation["Run"].weight, 5);
		}

		[Fact]
		public void FloatBlendGivesTheNearestEntryFullWeightOutsideTheEntriesAndAnExactMatchAlone()
		{
			TestScene scene = new TestScene();
			ISageGraph graph = SageFactory.CreateGraph(scene.Library, SageGraphType.Blend);
			ISageNode blendNode = SageFactory.CreateNode(graph, SageNodeType.FloatBlend);
			((SageFloatBlendEntryNodeSlot)SageFactory.CreateNodeSlot(blendNode, SageNodeSlotType.FloatBlendEntry)).Value = 2f;
			SageFloatVariable value = Variable(scene, -1f, -1f, 3f);
			TestScene.Link(Read(graph, value), blendNode.Slots[0].Inputs[0]);
			// Only Attach is called, with no Start or Step; the outputs are read right after each
			// value is set.
			scene.Attach();

			// The cases are: -1, below every entry, gives the lowest entry everything; 1.5,
			// halfway between 1 and 2, splits 0.5/0.5; 1 matches entry 1 exactly, so it takes the
			// full weight alone; 3, above every entry, gives the highest entry everything.
			foreach ((float input, float[] weights) in new[] { (-1f, new[] { 1f, 0f, 0f }), (1.5f, new[] { 0f, 0.5f, 0.5f }), (1f, new[] { 0f, 1f, 0f }), (3f, new[] { 0f, 0f, 1f }) })
			{
				value.Value = input;
				Assert.Equal(weights, blendNode.Slots.Skip(1).Select(slot => (float)slot.Outputs[0].Value));
			}
		}

		[Fact]
		public void DirectionBlendNodeWeightsTheLinkedDirectionsAroundTheValueAcrossTheFullTurn()
		{
			TestScene scene = new TestScene("Walk", "Strafe");
			SageBlendGraph move = Move(scene, "Walk", "Strafe");
			// Outputs 0 and 2 are directions at 0/8 and 2/8 of a turn; input 1 is a weight
			// multiplier, fed a constant 2 whose range is widened to allow it.
			ISageNodeSlot direction = SageFactory.CreateNode(move, SageNodeType.DirectionBlend).Slots[0];
			TestScene.Link(direction.Outputs[0], WeightInput(move, 0));
			TestScene.Link(direction.Outputs[2], WeightInput(move, 1));
			SageFloatVariable heading = Variable(scene, 0f);
			ISageNodePort readHeading = Read(move, heading);
			TestScene.Link(Read(move, Variable(scene, 2f, 0f, 2f)), direction.Inputs[1]);
			Play(scene);
			// a multiplier that comes before any direction weights nothing
			Assert.Equal((0f, 0f), Weights(scene, "Walk", "Strafe"));

			// The heading is linked only now, after the first frame has shown the unlinked case.
			TestScene.Link(readHeading, direction.Inputs[0]);
			heading.Value = 0.125f;
			scene.Step(1);
			// 0.125 lies halfway between the linked directions 0 (at 0) and 2 (at 0.25): each gets
			// 0.5, which the multiplier of 2 turns into 1.
			Assert.Equal((1f, 1f), Weights(scene, "Walk", "Strafe"));

			// past the highest linked direction (2/8) it blends on toward direction 0 at a full turn
			heading.Value = 0.8125f;
			scene.Step(1);
			// The span from 0.25 to a full turn (1.0, direction 0 again) is 0.75, and 0.8125 is
			// 0.5625 into it, or 0.75 of the way. Walk therefore gets 0.75 × 2 = 1.5 and Strafe
			// gets 0.25 × 2 = 0.5.
			Assert.Equal((1.5f, 0.5f), Weights(scene, "Walk", "Strafe"));
		}

		[Fact]
		public void FloatMinAndMaxNodesCombineTheirInputs()
		{
			TestScene scene = new TestScene("Walk", "Run");
			SageBlendGraph move = Move(scene, "Walk", "Run");
			ISageNodeSlot min = SageFactory.CreateNode(move, SageNodeType.FloatMin).Slots[0];
			ISageNodeSlot max = SageFactory.CreateNode(move, SageNodeType.FloatMax).Slots[0];
			SageFloatVariable a = Variable(scene, 0.3f, -3f, 3f);
			SageFloatVariable b = Variable(scene, 0.8f, -3f, 3f);
			ISageNodePort readA = Read(move, a);
			ISageNodePort readB = Read(move, b);
			// Both nodes take a on input 0 and b on input 1; min feeds the Walk weight and max the
			// Run weight.
			for (int i = 0; i < 2; i++)
			{
				TestScene.Link(i == 0 ? readA : readB, min.Inputs[i]);
				TestScene.Link(i == 0 ? readA : readB, max.Inputs[i]);
			}
			TestScene.Link(min.Outputs[0], WeightInput(move, 0));
			TestScene.Link(max.Outputs[0], WeightInput(move, 1));
			Play(scene);
			Assert.Equal((0.3f, 0.8f), Weights(scene, "Walk", "Run"));

			a.Value = 0.9f;
			scene.Step(1);
			// With a = 0.9 and b = 0.8, min is 0.8 and max is 0.9, so the two weights cross over.
			Assert.Equal((0.8f, 0.9f), Weights(scene, "Walk", "Run"));

			// neither is bounded by 0 or 1
			(a.Value, b.Value) = (-2f, -1f);
			// These outputs are read right after setting the values, without a Step; the -3..3
			// range keeps the values from being clamped.
			Assert.Equal((-2f, -1f), ((float)min.Outputs[0].Value, (float)max.Outputs[0].Value));
			(a.Value, b.Value) = (2f, 3f);
			Assert.Equal((2f, 3f), ((float)min.Outputs[0].Value, (float)max.Outputs[0].Value));
		}

		[Fact]
		public void NestedStatesWithNoGraphYetInABlendGraphAndAClipNamedOutsideOneThrowNothing()
		{
			// A slot not yet in any node keeps the name it is given.
			Assert.Equal("Walk", new SageAnimationClipNodeSlot { Name = "Walk" }.Name);

			TestScene scene = new TestScene("Walk");
			SageBlendGraph move = Move(scene, "Walk");
			SageFloatVariable weight = Variable(scene, 0.5f);
			ISageNodePort read = Read(move, weight);
			foreach (SageNodeType nodeType in new[] { SageNodeType.BlendGraphState, SageNodeType.StateMachineState })
			{
				// Each state node created here has no graph assigned, yet its input 0 is linked to
				// the weight variable; playing must not throw.
				TestScene.Link(read, SageFactory.CreateNode(move, nodeType).Slots[0].Inputs[0]);
			}
			Play(scene);
			weight.Value = 1f;
			scene.Step(1);
			// The clip weight still follows the variable even with those incomplete nodes in the
			// same graph.
			Assert.Equal(1f, scene.Animation["Walk"].weight);
		}

		[Fact]
		public void SyncedClipsOfDifferentLengthsPlayACycleInTheSameTime()
		{
			TestScene scene = new TestScene("Walk");
			// Walk keeps the scene's default length, while Stride is 2 s long.
			scene.Animation.AddClip(new AnimationClip("Stride", 2f), "Stride");
			SageBlendGraph move = Move(scene, "Walk", "Stride");
			// New blend graphs sync their clips by default.
			Assert.True(move.SyncAnims);

			Play(scene, 4);

			// the weighted mean of 1 and 0.5 cycles per second
			AnimationState walk = scene.Animation["Walk"];
			AnimationState stride = scene.Animation["Stride"];
			// Walk at 1 cycle a second and Stride at 0.5 average to 0.75 cycles a second. Walk,
			// assumed to be 1 s long, runs at speed 0.75, and the 2 s Stride runs at speed 1.5 to
			// match.
			Assert.Equal((0.75f, 1.5f), (walk.speed, stride.speed));
			Assert.Equal(0.3f, walk.normalizedTime, 4);
			// 0.3 of a cycle at 0.75 cycles a second means 0.4 s of play over the four steps, and
			// both clips sit at the same point in their cycle.
			Assert.Equal(0.3f, stride.normalizedTime, 4);
		}

		[Fact]
		public void AnimListStatePlaysItsAnimationsInTurnOnSuccessiveEntries()
		{
			TestScene scene = new TestScene("Walk", "Run");
			SageStateGraph main = scene.StateGraph("Main");
			SageAnimListStateNode list = AnimList(main, "Walk", "Run");
			Play(scene);

			string[] played = new string[3];
			for (int i = 0; i < 3; i++)
			{
				if (i > 0)
				{
					// Forcing the list state again re-enters it, and each entry moves on to the
					// next name, wrapping after the last.
					main.ForceState(list, 0f, true);
					scene.Step(1);
				}
				// The played animation is the one that is enabled at full weight after the step.
				played[i] = string.Join(",", scene.Animation.Cast<AnimationState>().Where(state => state.enabled && state.weight == 1f).Select(state => state.name));
			}

			Assert.Equal(new[] { "Walk", "Run", "Walk" }, played);
			// The list plays through a blend graph that it makes itself, which is marked virtual.
			Assert.True(((SageAnimListStateNodeSlot)list.StateSlot).BlendGraph.VirtualGraph);
		}

		[Fact]
		public void AnimListLoadedFromConfigKeepsItsNamesAndItsWrapModeDecidesWhetherItMovesOn()
		{
			// With Once the list finishes its animation within the second and follows its link to
			// Idle; with Loop it stays in List.
			foreach ((WrapMode wrapMode, string stateAfterASecond) in new[] { (WrapMode.Once, "Idle"), (WrapMode.Loop, "List") })
			{
				TestScene scene = new TestScene("Walk", "Run", "Idle");
				SageStateGraph main = scene.StateGraph("Main");
				SageAnimListStateNode list = AnimList(main, "Walk", "Run");
				scene.BlendState(main, "Idle", "Idle");
				TestScene.Link(list, main.Nodes[1]);
				SageLibraryConfig config = scene.Library.WriteToConfig();
				// The written config already gives the Once case, so only Loop is set, as an int
				// under "WrapMode" in the list node's first slot config.
				if (wrapMode != WrapMode.Once)
				{
					config.StateGraphConfigs[0].NodeConfigs[0].NodeSlotConfigs[0].NodeSlotConfig.Ints.Set("WrapMode", (int)wrapMode);
				}

				// Loading with false builds a library from the config alone. Its animation target
				// has to be set before Start.
				ISageLibrary library = SageFactory.CreateLibrary(config, false);
				library.AnimTarget = scene.Animation;
				ISageStateGraph loaded = library.StateGraphs[0];
				Assert.Equal(new[] { "Walk", "Run" }, ((SageAnimListStateCollectionNodeSlot)loaded.Nodes[0].Slots[1]).Anims);
				loaded.Start(0f);
				for (int i = 0; i < 10; i++)
				{
					// Time.deltaTime is set before each update so that the Animation component,
					// driven by the Update message, steps by the same 0.1 s as the library. Ten
					// such frames make one second.
					Time.deltaTime = 0.1f;
					library.Update(0.1f);
					scene.Character.SendMessage("Update");
				}
				Assert.Equal(stateAfterASecond, loaded.CurrentState);
			}
		}

		[Fact]
		public void EditorPreviewAdvancesClipStatesInTheBlendGraphUpdate()
		{
			TestScene scene = new TestScene("Walk");
			SageBlendGraph move = Move(scene, "Walk");
			((SageAnimationClipNodeSlot)move.Nodes[0].Slots[0]).BaseSpeed = 2f;
			Play(scene, 0);
			// in play mode the engine advances the states, not the library
			scene.Library.Update(0.1f);
			Assert.Equal(0f, scene.Animation["Walk"].time);

			Application.isPlaying = false;
			SageFactory.OnRequestLibraryDebugStart = (asset, library) => library;
			try
			{
				// The hook returns the library it receives, and the start request passes that
				// result back.
				Assert.Same(scene.Library, SageFactory.RequestLibraryDebugStart(null, scene.Library));
				for (int i = 0; i < 3; i++)
				{
					scene.Library.Update(0.1f);
				}
				// In preview, each 0.1 s library update advances the clip at BaseSpeed 2, so three
				// updates give 0.6.
				Assert.Equal(0.6f, scene.Animation["Walk"].time, 4);
			}
			finally
			{
				// The play flag and the factory hooks are static, so they are restored to keep
				// later tests unaffected. The stop request is run through a hook that returns
				// true, and that hook is then cleared as well.
				Application.isPlaying = true;
				SageFactory.OnRequestLibraryDebugStart = null;
				SageFactory.OnRequestLibraryDebugStop = (asset, library) => true;
				SageFactory.RequestLibraryDebugStop(null, scene.Library);
				SageFactory.OnRequestLibraryDebugStop = null;
			}
		}
	}
}
