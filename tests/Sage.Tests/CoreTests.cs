/*
 * Tests for the library core, including config round trips, GUID regeneration, editor events, node
 * ports, value flow, graph status and weight fades, and float variables. BuildConfig makes an
 * editor library holding one variable, a state graph and a blend graph. It links a variable node
 * to a clip weight and writes the result to a config, which tests reload with
 * CreateLibrary(config, false). Tests that set static factory hooks reset them in a finally block.
 */
using System.Collections.Generic;
using SageInternal;
using UnityEngine;
using Xunit;

namespace Sage.Tests
{
	public class CoreTests
	{
		// a state machine with a blend-graph state whose clip weight comes from a variable node
		private static SageLibraryConfig BuildConfig(out ISageLibrary library)
		{
			library = SageFactory.CreateLibrary(true);
			SageFloatVariable speed = (SageFloatVariable)SageFactory.CreateVariable(library, SageVariableType.Float);
			speed.Name = "Speed";
			// Max is set before Value so that 3 stays within range; with the default maximum of 1,
			// it would be clamped.
			speed.Max = 4f;
			speed.Rate = 2f;
			speed.Value = 3f;
			ISageGraph stateGraph = SageFactory.CreateGraph(library, SageGraphType.State);
			stateGraph.Name = "Locomotion";
			ISageGraph blendGraph = SageFactory.CreateGraph(library, SageGraphType.Blend);
			SageBlendGraphStateNode move = (SageBlendGraphStateNode)SageFactory.CreateNode(stateGraph, SageNodeType.BlendGraphState);
			move.Name = "Move";
			((SageBlendGraphStateNodeSlot)move.StateSlot).BlendGraphGuid = blendGraph.Guid;
			move.StateSlot.InTime = 0.5f;
			SageAnimationClipNodeSlot clip = TestScene.Clip(blendGraph, "Walk");
			ISageNode variableNode = SageFactory.CreateNode(blendGraph, SageNodeType.FloatVariable);
			((SageFloatVariableNodeSlot)variableNode.Slots[0]).VariableGuid = speed.Guid;
			// TestScene.Clip adds the clip node before the variable node, so the clip is node 0
			// and the variable node is node 1.
			TestScene.Link(variableNode.Slots[0].Outputs[0], clip.Inputs[0]);
			return library.WriteToConfig();
		}

		[Fact]
		public void LibraryRoundTripKeepsVariablesGraphsNodesSettingsPortsAndLinks()
		{
			SageLibraryConfig config = BuildConfig(out ISageLibrary original);
			// The editor library is removed before the config is loaded, so only the reloaded copy
			// is left.
			SageFactory.RemoveLibrary(original);

			ISageLibrary library = SageFactory.CreateLibrary(config, false);

			SageFloatVariable speed = Assert.IsType<SageFloatVariable>(Assert.Single(library.Variables));
			Assert.Equal(("Speed", 4f, 3f), (speed.Name, speed.Max, speed.Value));
			ISageStateGraph stateGraph = Assert.Single(library.StateGraphs);
			Assert.Equal("Locomotion", stateGraph.Name);
			SageBlendGraphStateNode move = Assert.IsType<SageBlendGraphStateNode>(Assert.Single(stateGraph.Nodes));
			Assert.Equal(("Move", 0.5f), (move.Name, move.StateSlot.InTime));
			ISageBlendGraph blendGraph = ((SageBlendGraphStateNodeSlot)move.StateSlot).BlendGraph;
			Assert.Same(Assert.Single(library.BlendGraphs), blendGraph);
			SageAnimationClipNodeSlot clip = Assert.IsType<SageAnimationClipNodeSlot>(blendGraph.Nodes[0].Slots[0]);
			// A clip slot has two inputs: weight and speed.
			Assert.Equal(("Walk", 2), (clip.Name, clip.Inputs.Count));
			ISageNodeLink link = Assert.Single(clip.Inputs[0].Links);
			Assert.Same(blendGraph.Nodes[1].Slots[0].Outputs[0], link.Source);
			// The loaded variable's value of 3 reaches the clip input through the restored link.
			Assert.Equal(3f, clip.Inputs[0].Value);
		}

		[Fact]
		public void RegeneratedGuidsKeepLinksAndGraphReferencesMatched()
		{
			SageLibraryConfig config = BuildConfig(out ISageLibrary original);
			SageFactory.RemoveLibrary(original);
			// An empty map is passed, and every GUID in the config is replaced while references to
			// it stay consistent.
			config.RegenerateGuids(new Dictionary<string, string>());

			ISageLibrary library = SageFactory.CreateLibrary(config, false);

			ISageBlendGraph blendGraph = ((SageBlendGraphStateNodeSlot)library.StateGraphs[0].Nodes[0].Slots[0]).BlendGraph;
			Assert.NotNull(blendGraph);
			Assert.NotEqual(original.BlendGraphs[0].Guid, blendGraph.Guid);
			Assert.Single(blendGraph.Nodes[0].Slots[0].Inputs[0].Links);
			Assert.Equal(3f, blendGraph.Nodes[0].Slots[0].Inputs[0].Value);
		}

		[Fact]
		public void EditorEventsFireForTheEditorLibraryOnly()
		{
			List<string> events = new List<string>();
			SageFactory.OnLibraryAdded = library => events.Add("library");
			SageFactory.OnGraphAdded = (graph, force) => events.Add("graph");
			SageFactory.OnNodeAdded = node => events.Add("node");
			SageFactory.OnNodeLinkAdded = link => events.Add("link");
			try
			{
				BuildConfig(out ISageLibrary editorLibrary);
				// The editor library fires one event for itself and one for each of the 2 graphs,
				// 3 nodes (state, clip and variable) and 1 link.
				Assert.Equal(new[] { "library", "graph", "graph", "node", "node", "node", "link" }, events);

				events.Clear();
				ISageLibrary runtime = SageFactory.CreateLibrary(editorLibrary.WriteToConfig(), false);
				// A library loaded with false fires none of these events.
				Assert.Empty(events);
				SageFactory.RemoveLibrary(editorLibrary);
			}
			finally
			{
				SageFactory.OnLibraryAdded = null;
				SageFactory.OnGraphAdded = null;
				SageFactory.OnNodeAdded = null;
				SageFactory.OnNodeLinkAdded = null;
			}
		}

		[Fact]
		public void PortsAreAddedAndRemovedOnceAndTheFactoryReportsIt()
		{
			TestScene scene = new TestScene();
			ISageGraph graph = SageFactory.CreateGraph(scene.Library, SageGraphType.Blend);
			ISageNodeSlot slot = SageFactory.CreateNode(graph, SageNodeType.FloatMin).Slots[0];
			SageBaseNodePort port = new SageBaseNodePort(SageNodePortDirection.Output, SageVariableType.Float, false);

			Assert.True(SageFactory.AddNodePort(slot, port));
			// Adding the same port a second time returns false and adds nothing.
			Assert.False(SageFactory.AddNodePort(slot, port));
			Assert.True(SageFactory.RemoveNodePort(port));
			// After the added port is removed, only the FloatMin node's own output is left.
			Assert.Equal(1, slot.Outputs.Count);
		}

		[Fact]
		public void OutputValueReachesTheLinkedSlotAndNullIsNotPassedOn()
		{
			TestScene scene = new TestScene();
			ISageGraph graph = SageFactory.CreateGraph(scene.Library, SageGraphType.Blend);
			ISageNodeSlot min = SageFactory.CreateNode(graph, SageNodeType.FloatMin).Slots[0];
			ISageNodeSlot max = SageFactory.CreateNode(graph, SageNodeType.FloatMax).Slots[0];
			TestScene.Link(min.Outputs[0], max.Inputs[1]);

			// PostInit with no value set passes nothing on: the linked input stays null, and so
			// does the max output.
			min.Outputs[0].PostInit();
			Assert.Null(max.Inputs[1].Value);
			Assert.Null(max.Outputs[0].Value);

			min.Outputs[0].Value = 0.4f;
			// Setting the output pushes 0.4 into max input 1 at once. With input 0 unset, the max
			// output also reads 0.4.
			Assert.Equal(0.4f, max.Inputs[1].Value);
			Assert.Equal(0.4f, max.Outputs[0].Value);
		}

		[Fact]
		public void GraphStatusAndWeightFadesFollowTheirTimes()
		{
			TestScene scene = new TestScene();
			ISageGraph graph = SageFactory.CreateGraph(scene.Library, SageGraphType.Blend);

			graph.Start(1f);
			// Start with a time of 1 s begins in Starting, not Active.
			Assert.Equal(SageStatus.Starting, graph.Status);
			scene.Step(5);
			// Five steps give half of the 1 s start, so each step is 0.1 s.
			Assert.Equal(0.5f, graph.StatusPerc, 3);
			scene.Step(5);
			Assert.Equal(SageStatus.Active, graph.Status);

			graph.SetTargetInputWeight(0f, 2f);
			scene.Step(5);
			// Half a second of a 2 s fade from 1 to 0 leaves 0.75, and the final weight follows
			// the input weight.
			Assert.Equal(0.75f, graph.InputWeight, 3);
			Assert.Equal(0.75f, graph.FinalWeight, 3);

			graph.Stop(0.4f);
			scene.Step(2);
			// A second Stop, called while stopping, leaves the 0.4 s fade as it was: 0.2 s in, the
			// progress is still 0.5.
			graph.Stop(10f);
			Assert.Equal(0.5f, graph.StatusPerc, 3);
			scene.Step(2);
			Assert.Equal(SageStatus.Stopped, graph.Status);
			// Two more steps finish the 0.4 s stop, and a stopped graph has a final weight of 0.
			Assert.Equal(0f, graph.FinalWeight);
		}

		[Fact]
		public void FloatVariableClampsItsTargetAndMovesAtItsRate()
		{
			SageFloatVariable variable = new SageFloatVariable();
			List<object> changes = new List<object>();
			variable.OnChanged += (type, value) => changes.Add(value);
			variable.Rate = 2f;

			variable.Value = 5f;
			// With a rate set, Value sets the target, clamped from 5 to the default maximum of 1,
			// while the current value stays at 0.
			Assert.Equal((0f, 1f), (variable.Value, variable.TargetValue));
			variable.Update(0.25f);
			// At a rate of 2, 0.25 s moves the value by 0.5.
			Assert.Equal(0.5f, variable.Value);
			variable.Update(1f);
			// A 1 s update would move the value by 2 but stops at the target of 1. The events list
			// only the two moves; setting the target raised none.
			Assert.Equal(new object[] { 0.5f, 1f }, changes);
		}
	}
}
