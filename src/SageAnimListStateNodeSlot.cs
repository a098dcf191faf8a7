using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// Blend graph state that plays the next animation of its node's collection each time it
	/// starts, through a virtual blend graph holding one clip node.
	/// </summary>
	public class SageAnimListStateNodeSlot : SageBlendGraphStateNodeSlot
	{
		private WrapMode m_eWrapMode = WrapMode.Once;

		private static SageAnimListStateNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageAnimListStateNodeSlot();
		}

		public static new void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.AnimListState, new SageNodeSlotDefinition(Create));
		}

		public override SageNodeSlotType NodeSlotType { get { return SageNodeSlotType.AnimListState; } }

		public override void PostInit()
		{
			// The configured wrap mode is held by the virtual graph, which the clip and the
			// state's WrapMode read.
			if (BlendGraph == null)
			{
				ISageBlendGraph graph = SageFactory.CreateGraph(Library, SageGraphType.Blend, null, false) as ISageBlendGraph;
				graph.VirtualGraph = true;
				graph.WrapMode = m_eWrapMode;
				SageFactory.CreateNode(graph, SageNodeType.AnimationClip);
				BlendGraphGuid = graph.Guid;
			}

			base.PostInit();
		}

		public override void Start(float startTime)
		{
			string szAnim = (Parent.Slots[1] as SageAnimListStateCollectionNodeSlot).NextAnim();
			if (szAnim != null)
			{
				(BlendGraph.Nodes[0].Slots[0] as SageAnimationClipNodeSlot).Name = szAnim;
			}

			base.Start(startTime);
		}

		public override void ReadFromConfig(SageNodeSlotConfig config)
		{
			base.ReadFromConfig(config);

			m_eWrapMode = (WrapMode)Config.Ints.Get("WrapMode", (int)m_eWrapMode);
		}

		public override SageNodeSlotConfig WriteToConfig()
		{
			Config.Ints.Set("WrapMode", (int)m_eWrapMode);

			return base.WriteToConfig();
		}
	}
}
