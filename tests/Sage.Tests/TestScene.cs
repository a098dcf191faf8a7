using SageInternal;
using UnityEngine;
using Xunit;

// The library, the factory and the engine stand-in keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.Tests
{
	/// <summary>
	/// A character with an Animation of one-second clips and a runtime library for it, built
	/// through SageFactory as the editor builds one; Step runs frames as the engine does.
	/// </summary>
	public class TestScene
	{
		public readonly GameObject Character = new GameObject("Character");
		public readonly Animation Animation;
		public readonly ISageLibrary Library;

		public TestScene(params string[] clipNames)
		{
			Application.isPlaying = true;
			Animation = Character.AddComponent<Animation>();
			foreach (string clipName in clipNames)
			{
				Animation.AddClip(new AnimationClip(clipName, 1f), clipName);
			}
			Library = SageFactory.CreateLibrary(false);
		}

		public SageStateGraph StateGraph(string name)
		{
			ISageGraph graph = SageFactory.CreateGraph(Library, SageGraphType.State);
			graph.Name = name;
			return (SageStateGraph)graph;
		}

		public static T State<T>(ISageGraph graph, SageNodeType nodeType, string name) where T : SageBaseStateNode
		{
			T node = (T)SageFactory.CreateNode(graph, nodeType);
			node.Name = name;
			return node;
		}

		// a blend-graph state of graph whose blend graph holds one clip node per name
		public SageBlendGraph BlendState(ISageGraph graph, string name, params string[] clipNames)
		{
			SageBlendGraph blendGraph = (SageBlendGraph)SageFactory.CreateGraph(Library, SageGraphType.Blend);
			blendGraph.Name = name;
			SageBlendGraphStateNode node = State<SageBlendGraphStateNode>(graph, SageNodeType.BlendGraphState, name);
			((SageBlendGraphStateNodeSlot)node.StateSlot).BlendGraphGuid = blendGraph.Guid;
			foreach (string clipName in clipNames)
			{
				Clip(blendGraph, clipName);
			}
			return blendGraph;
		}

		public static SageAnimationClipNodeSlot Clip(ISageGraph blendGraph, string clipName)
		{
			SageAnimationClipNodeSlot slot = (SageAnimationClipNodeSlot)SageFactory.CreateNode(blendGraph, SageNodeType.AnimationClip).Slots[0];
			slot.Name = clipName;
			return slot;
		}

		public static ISageNodeLink Link(ISageNodePort output, ISageNodePort input)
		{
			return SageFactory.CreateNodeLink(SageNodeLinkType.Base, output, input);
		}

		// links two state nodes, output to input
		public static ISageNodeLink Link(ISageNode from, ISageNode to)
		{
			return Link(from.Slots[0].Outputs[0], to.Slots[0].Inputs[0]);
		}

		// the library targets the Animation, which runs its Init
		public void Attach()
		{
			Library.AnimTarget = Animation;
		}

		// each frame: the library, then the Animation's own step
		public void Step(int frames, float deltaTime = 0.1f)
		{
			for (int i = 0; i < frames; i++)
			{
				Time.deltaTime = deltaTime;
				Library.Update(deltaTime);
				Character.SendMessage("Update");
			}
		}
	}
}
