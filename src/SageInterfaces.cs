using System.Collections.Generic;
using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// An object that keeps its settings in a config dictionary under a guid.
	/// </summary>
	public interface ISageConfigOwner
	{
		string Guid { get; }
		SageConfigDictionary Config { get; }
		void ClearConfig();
	}

	/// <summary>
	/// A node of a graph, holding slots.
	/// </summary>
	public interface ISageNode : ISageConfigOwner
	{
		ISageEditorNode Editor { get; set; }
		ISageGraph Parent { get; set; }
		ISageLibrary Library { get; }
		SageNodeType NodeType { get; }
		List<ISageNodeSlot> Slots { get; }
		bool AddSlot(ISageNodeSlot slot);
		bool RemoveSlot(ISageNodeSlot slot);
		void Init();
		void PostInit();
		void Update(float deltaTime);
		bool IsActive();
		void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus);
		void ReadFromConfig(SageNodeConfig config);
		SageNodeConfig WriteToConfig();
	}

	/// <summary>
	/// A slot of a node, holding input and output ports.
	/// </summary>
	public interface ISageNodeSlot : ISageConfigOwner
	{
		ISageEditorNodeSlot Editor { get; set; }
		ISageNode Parent { get; set; }
		ISageGraph Graph { get; }
		ISageLibrary Library { get; }
		SageNodeSlotType NodeSlotType { get; }
		List<ISageNodePort> Inputs { get; }
		List<ISageNodePort> Outputs { get; }
		bool AddPort(ISageNodePort port);
		bool RemovePort(ISageNodePort port);
		void Init();
		void PostInit();
		void EnsureAllPortsCreated();
		void Update(float deltaTime);
		bool IsActive();
		void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus);
		void OnInputValueChanged(ISageNodePort source, int portIndex, object value);
		void ReadFromConfig(SageNodeSlotConfig config);
		SageNodeSlotConfig WriteToConfig();
	}

	/// <summary>
	/// An input or output port of a slot, holding links and a value.
	/// </summary>
	public interface ISageNodePort : ISageConfigOwner
	{
		ISageEditorNodePort Editor { get; set; }
		ISageNodeSlot Parent { get; set; }
		ISageLibrary Library { get; }
		SageNodePortDirection PortDirection { get; }
		SageVariableType VariableType { get; }
		List<ISageNodeLink> Links { get; }
		object Value { get; set; }
		bool CanLink(ISageNodePort target);
		bool AddLink(ISageNodeLink link);
		bool RemoveLink(ISageNodeLink link);
		void Init();
		void PostInit();
		void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus);
		bool IsActive();
		void ReadFromConfig(SageNodePortConfig config);
		SageNodePortConfig WriteToConfig();
	}

	/// <summary>
	/// A link from an output port to an input port.
	/// </summary>
	public interface ISageNodeLink
	{
		ISageEditorNodeLink Editor { get; set; }
		ISageNodePort Source { get; }
		ISageNodePort Target { get; }
		ISageLibrary Library { get; }
		void Init();
		void SetValue(ISageNodePort source, object value);
		bool IsActive();
		void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus);
	}

	/// <summary>
	/// A graph of nodes with a status, a weight and a place under its parent graphs.
	/// </summary>
	public interface ISageGraph : ISageConfigOwner
	{
		string Name { get; set; }
		SageGraphType GraphType { get; }
		ISageEditorGraph Editor { get; set; }
		bool VisualizeImmediately { get; set; }
		bool VirtualGraph { get; set; }
		ISageLibrary Library { get; set; }
		List<ISageNode> Nodes { get; }
		bool AddNode(ISageNode node);
		bool RemoveNode(ISageNode node);
		ISageGraph ParentGraph { get; set; }
		ISageStateGraph ParentStateGraph { get; }
		ISageStateGraph TopParentStateGraph { get; }
		ISageBlendGraph TopParentBlendGraph { get; }
		SageStatus Status { get; }
		float StatusPerc { get; }
		float InputWeight { get; set; }
		float FinalWeight { get; }
		void SetTargetInputWeight(float targetInputWeight, float fullTransitionTime);
		void Start(float startTime);
		void Stop(float stopTime);
		void Init();
		void PostInit();
		void Update(float deltaTime);
		bool IsActive();
		void ReadFromConfig(SageGraphConfig config, bool pasteOperation);
		SageGraphConfig WriteToConfig();
	}

	/// <summary>
	/// A graph that weights animation clips.
	/// </summary>
	public interface ISageBlendGraph : ISageGraph
	{
		WrapMode WrapMode { get; set; }
		bool SyncAnims { get; set; }
		float SyncNormalizedSpeed { get; }
		float SyncNormalizedTime { get; }
		float MaxTime { get; }
		float CurrentTime { get; }
	}

	/// <summary>
	/// A state machine graph.
	/// </summary>
	public interface ISageStateGraph : ISageGraph
	{
		int Layer { get; set; }
		AnimationBlendMode BlendMode { get; set; }
		string CurrentState { get; }
		bool IsAnyChildActive();
		void AddMixingTransforms(AnimationState animState);
		void RemoveMixingTransforms(AnimationState animState);
	}

	/// <summary>
	/// A library of variables, blend graphs and state graphs driving one animation target.
	/// </summary>
	public interface ISageLibrary
	{
		List<ISageVariable> Variables { get; }
		List<ISageBlendGraph> BlendGraphs { get; }
		List<ISageStateGraph> StateGraphs { get; }
		bool AddVariable(ISageVariable variable);
		bool RemoveVariable(ISageVariable variable);
		bool AddBlendGraph(ISageBlendGraph graph);
		bool RemoveBlendGraph(ISageBlendGraph graph);
		bool AddStateGraph(ISageStateGraph graph);
		bool RemoveStateGraph(ISageStateGraph graph);
		ISageBlendGraph FindBlendGraphByGuid(string guid);
		ISageStateGraph FindStateGraphByGuid(string guid);
		Animation AnimTarget { get; set; }
		float GlobalSpeed { get; set; }
		float GlobalWeight { get; }
		bool IsSuspended { get; }
		void Suspend(float blendTime);
		void Resume(float blendTime);
		Vector3 MovementAccumulator { get; set; }
		Vector3 RotationAccumulator { get; set; }
		void ReadFromConfig(SageLibraryConfig config);
		SageLibraryConfig WriteToConfig();
		void ClearConfig();
		void Init();
		void Update(float deltaTime);
	}

	/// <summary>
	/// A named library variable.
	/// </summary>
	public interface ISageVariable : ISageConfigOwner
	{
		string Name { get; set; }
		ISageLibrary Parent { get; set; }
		ISageEditorVariable Editor { get; set; }
		SageVariableType VariableType { get; }
		event OnSageVariableChangedDelegate OnChanged;
		void Init();
		void PostInit();
		void Update(float deltaTime);
		void ReadFromConfig(SageVariableConfig config);
		SageVariableConfig WriteToConfig();
	}

	/// <summary>
	/// A float variable moving toward its target value within its range.
	/// </summary>
	public interface ISageFloatVariable : ISageVariable
	{
		float Value { get; set; }
		float TargetValue { get; }
		float Min { get; }
		float Max { get; }
	}

	/// <summary>
	/// Editor view of a graph, handed in by the editor.
	/// </summary>
	public interface ISageEditorGraph
	{
	}

	/// <summary>
	/// Editor view of a node, handed in by the editor.
	/// </summary>
	public interface ISageEditorNode
	{
	}

	/// <summary>
	/// Editor view of a node slot, handed in by the editor.
	/// </summary>
	public interface ISageEditorNodeSlot
	{
	}

	/// <summary>
	/// Editor view of a node port, told when the port's value changes.
	/// </summary>
	public interface ISageEditorNodePort
	{
		void OnValueChanged();
	}

	/// <summary>
	/// Editor view of a node link, handed in by the editor.
	/// </summary>
	public interface ISageEditorNodeLink
	{
	}

	/// <summary>
	/// Editor view of a variable, handed in by the editor.
	/// </summary>
	public interface ISageEditorVariable
	{
	}
}
