/*
 * Declares the shared enums, the event delegate signatures and the factory definition structs of
 * the graph system. Each definition struct wraps one creation function. The runtime ones build a
 * graph, node or slot from its config, and the editor ones build an editor view from a runtime
 * object. Node and slot classes register their definition under a type value through SageFactory,
 * as SageStateMachineStateNode and SageTriggerNodeSlot do in their static Register methods.
 */
using System;

namespace SageInternal
{
	/// <summary>
	/// Playing status of a graph; Playing is reported once when a stopped graph starts.
	/// </summary>
	public enum SageStatus
	{
		Stopped,
		Playing,
		Starting,
		Active,
		Stopping
	}

	public enum SageGraphType
	{
		Blend,
		State
	}

	public enum SageNodeType
	{
		Base,
		DirectionBlend,
		StateMachineState,
		ParallelStateMachineState,
		FloatVariable,
		AnimationClip,
		FloatBlend,
		BlendGraphState,
		AnimListState,
		FloatMin,
		FloatMax,
		ConditionState,
		Trigger
	}

	/// <summary>
	/// Slot types parallel node types but are not one-to-one, so their numbers differ and casting
	/// one enum to the other gives the wrong member. Node FloatBlend is 6, while slot
	/// FloatBlendController is 6 and FloatBlendEntry is 7, so node BlendGraphState (7) lines up
	/// with slot FloatBlendEntry rather than slot BlendGraphState (8).
	/// </summary>
	public enum SageNodeSlotType
	{
		Base,
		DirectionBlend,
		StateMachineState,
		ParallelStateMachineState,
		FloatVariable,
		AnimationClip,
		FloatBlendController,
		FloatBlendEntry,
		BlendGraphState,
		AnimListState,
		AnimListStateCollection,
		FloatMin,
		FloatMax,
		ConditionState,
		Trigger
	}

	public enum SageNodePortType
	{
		Base
	}

	public enum SageNodePortDirection
	{
		Input,
		Output
	}

	public enum SageVariableType
	{
		/// <summary>
		/// Marks a port that carries no variable value, such as the output port SageTriggerNodeSlot
		/// creates for its state links.
		/// </summary>
		None,
		Float,
		Input
	}

	public enum SageNodeLinkType
	{
		Base
	}

	public delegate void LibraryAddedDelegate(ISageLibrary library);
	public delegate void LibraryRemovedDelegate(ISageLibrary library);
	public delegate ISageLibrary RequestLibraryDebugStartDelegate(SageLibraryAsset libraryAsset, ISageLibrary library);
	public delegate bool RequestLibraryDebugStopDelegate(SageLibraryAsset libraryAsset, ISageLibrary library);
	public delegate void VariableAddedDelegate(ISageVariable variable);
	public delegate void VariableRemovedDelegate(ISageVariable variable);
	public delegate void GraphAddedDelegate(ISageGraph graph, bool forceActiveGraph);
	public delegate void GraphRemovedDelegate(ISageGraph graph);
	public delegate void NodeAddedDelegate(ISageNode node);
	public delegate void NodeRemovedDelegate(ISageNode node);
	public delegate void NodeSlotAddedDelegate(ISageNodeSlot nodeSlot);
	public delegate void NodeSlotRemovedDelegate(ISageNodeSlot nodeSlot);
	public delegate void NodePortAddedDelegate(ISageNodePort nodePort);
	public delegate void NodePortRemovedDelegate(ISageNodePort nodePort);
	public delegate void NodeLinkAddedDelegate(ISageNodeLink nodeLink);
	public delegate void NodeLinkRemovedDelegate(ISageNodeLink nodeLink);
	/// <summary>
	/// The value arrives as object, so a handler must cast it according to type; a float value is
	/// boxed on the way.
	/// </summary>
	public delegate void OnSageVariableChangedDelegate(SageVariableType type, object value);

	/// <summary>
	/// Factory definition of a graph type.
	/// </summary>
	public struct SageGraphDefinition
	{
		/// <summary>
		/// The field is public and settable, and default(SageGraphDefinition) leaves it null, so
		/// invoking an unset definition throws NullReferenceException.
		/// </summary>
		public Func<SageGraphConfig, ISageGraph> createFunc;

		public SageGraphDefinition(Func<SageGraphConfig, ISageGraph> createFunc)
		{
			this.createFunc = createFunc;
		}
	}

	/// <summary>
	/// Factory definition of a node type.
	/// </summary>
	public struct SageNodeDefinition
	{
		/// <summary>
		/// A create function may ignore its config, as SageStateMachineStateNode's Create does;
		/// that node adds its slot later, in Init.
		/// </summary>
		public Func<SageNodeConfig, ISageNode> createFunc;

		public SageNodeDefinition(Func<SageNodeConfig, ISageNode> createFunc)
		{
			this.createFunc = createFunc;
		}
	}

	/// <summary>
	/// Factory definition of a node slot type.
	/// </summary>
	public struct SageNodeSlotDefinition
	{
		public Func<SageNodeSlotConfig, ISageNodeSlot> createFunc;

		public SageNodeSlotDefinition(Func<SageNodeSlotConfig, ISageNodeSlot> createFunc)
		{
			this.createFunc = createFunc;
		}
	}

	/// <summary>
	/// Editor view definition of a graph type.
	/// </summary>
	public struct SageEditorGraphDefinition
	{
		public Func<ISageGraph, ISageEditorGraph> createFunc;

		public SageEditorGraphDefinition(Func<ISageGraph, ISageEditorGraph> createFunc)
		{
			this.createFunc = createFunc;
		}
	}

	/// <summary>
	/// Editor view definition of a node type.
	/// </summary>
	public struct SageEditorNodeDefinition
	{
		public Func<ISageNode, int, ISageEditorNode> createFunc;

		public SageEditorNodeDefinition(Func<ISageNode, int, ISageEditorNode> createFunc)
		{
			this.createFunc = createFunc;
		}
	}

	/// <summary>
	/// Editor view definition of a node slot type.
	/// </summary>
	public struct SageEditorNodeSlotDefinition
	{
		public Func<ISageNodeSlot, ISageEditorNodeSlot> createFunc;

		public SageEditorNodeSlotDefinition(Func<ISageNodeSlot, ISageEditorNodeSlot> createFunc)
		{
			this.createFunc = createFunc;
		}
	}
}
