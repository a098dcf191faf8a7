/*
 * Keeps creation functions, keyed by type, for graphs, nodes and node slots and for their editor
 * counterparts. It also builds and tears down libraries, variables, graphs, nodes, slots, ports
 * and links. The static constructor fills the registries through RegisterAll, so the first use of
 * any member registers the built-in node and slot types. The create methods attach the new object
 * to its parent, initialize it and read any given config. At play time they then clear that config
 * unless the object belongs to the single tracked editor library. Only objects of that editor
 * library raise the On... notifications, and most Remove methods notify before clearing Editor and
 * detaching.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace SageInternal
{
	public static class SageFactory
	{
		/// <summary>
		/// CreateGraph, CreateNode and CreateNodeSlot try these functions first. They fall back to
		/// a base object when a type is missing or its function returns null.
		/// </summary>
		private static Dictionary<SageGraphType, SageGraphDefinition> ms_oGraphDefinitions;
		private static Dictionary<SageNodeType, SageNodeDefinition> ms_oNodeDefinitions;
		private static Dictionary<SageNodeSlotType, SageNodeSlotDefinition> ms_oNodeSlotDefinitions;

		/// <summary>
		/// RegisterAll adds nothing to these, so the CreateEditor methods return null until
		/// RegisterEditor calls fill them.
		/// </summary>
		private static Dictionary<SageGraphType, SageEditorGraphDefinition> ms_oEditorGraphDefinitions;
		private static Dictionary<SageNodeType, SageEditorNodeDefinition> ms_oEditorNodeDefinitions;
		private static Dictionary<SageNodeSlotType, SageEditorNodeSlotDefinition> ms_oEditorNodeSlotDefinitions;

		static SageFactory()
		{
			ms_oGraphDefinitions = new Dictionary<SageGraphType, SageGraphDefinition>();
			ms_oNodeDefinitions = new Dictionary<SageNodeType, SageNodeDefinition>();
			ms_oNodeSlotDefinitions = new Dictionary<SageNodeSlotType, SageNodeSlotDefinition>();

			ms_oEditorGraphDefinitions = new Dictionary<SageGraphType, SageEditorGraphDefinition>();
			ms_oEditorNodeDefinitions = new Dictionary<SageNodeType, SageEditorNodeDefinition>();
			ms_oEditorNodeSlotDefinitions = new Dictionary<SageNodeSlotType, SageEditorNodeSlotDefinition>();

			OnRequestLibraryDebugStart = null;
			OnRequestLibraryDebugStop = null;
			
			ms_oEditorLibrary = null;
			ms_bLibraryDebugActive = false;
			
			// Must come after the dictionaries are created, because the Register calls write into
			// them.
			RegisterAll();
		}

		/// <summary>
		/// A repeat call adds nothing through the Register*Type methods, since they refuse a type
		/// that is already present.
		/// </summary>
		public static void RegisterAll()
		{
			//nodes
			SageDirectionBlendNode.Register();
			SageStateMachineStateNode.Register();
            SageParallelStateMachineStateNode.Register();
			SageFloatVariableNode.Register();
			SageAnimationClipNode.Register();
			SageFloatBlendNode.Register();
			SageBlendGraphStateNode.Register();
			SageAnimListStateNode.Register();
			SageFloatMinNode.Register();
			SageFloatMaxNode.Register();
			SageConditionStateNode.Register();
            SageTriggerNode.Register();

			//node slots
			SageDirectionBlendNodeSlot.Register();
			SageStateMachineStateNodeSlot.Register();
            SageParallelStateMachineStateNodeSlot.Register();
			SageFloatVariableNodeSlot.Register();
			SageAnimationClipNodeSlot.Register();
			SageFloatBlendControllerNodeSlot.Register();
			SageFloatBlendEntryNodeSlot.Register();
			SageBlendGraphStateNodeSlot.Register();
			SageAnimListStateNodeSlot.Register();
            SageAnimListStateCollectionNodeSlot.Register();
			SageFloatMinNodeSlot.Register();
			SageFloatMaxNodeSlot.Register();
			SageConditionStateNodeSlot.Register();
			SageTriggerNodeSlot.Register();
		}

		public static bool RegisterGraphType(SageGraphType type, SageGraphDefinition definition)
		{
			// The first definition for a type wins. A duplicate, or a definition without
			// createFunc, returns false and leaves the registry unchanged.
			if (!ms_oGraphDefinitions.ContainsKey(type) && definition.createFunc != null)
			{
				ms_oGraphDefinitions.Add(type, definition);
				return true;
			}

			return false;
		}

		public static bool RegisterNodeType(SageNodeType type, SageNodeDefinition definition)
		{
			if (!ms_oNodeDefinitions.ContainsKey(type) && definition.createFunc != null)
			{
				ms_oNodeDefinitions.Add(type, definition);
				return true;
			}

			return false;
		}

		public static bool RegisterNodeSlotType(SageNodeSlotType type, SageNodeSlotDefinition definition)
		{
			if (!ms_oNodeSlotDefinitions.ContainsKey(type) && definition.createFunc != null)
			{
				ms_oNodeSlotDefinitions.Add(type, definition);
				return true;
			}

			return false;
		}

		public static bool RegisterEditorGraphType(SageGraphType type, SageEditorGraphDefinition definition)
		{
			// Same first-wins rule as the runtime registries, applied to editor definitions.
			if (!ms_oEditorGraphDefinitions.ContainsKey(type) && definition.createFunc != null)
			{
				ms_oEditorGraphDefinitions.Add(type, definition);
				return true;
			}

			return false;
		}

		public static bool RegisterEditorNodeType(SageNodeType type, SageEditorNodeDefinition definition)
		{
			if (!ms_oEditorNodeDefinitions.ContainsKey(type) && definition.createFunc != null)
			{
				ms_oEditorNodeDefinitions.Add(type, definition);
				return true;
			}

			return false;
		}

		public static bool RegisterEditorNodeSlotType(SageNodeSlotType type, SageEditorNodeSlotDefinition definition)
		{
			if (!ms_oEditorNodeSlotDefinitions.ContainsKey(type) && definition.createFunc != null)
			{
				ms_oEditorNodeSlotDefinitions.Add(type, definition);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Set only when a debug start or stop goes through a registered handler; without a handler
		/// the flag keeps its value.
		/// </summary>
		public static bool LibraryDebugActive
		{
			get
			{
				return ms_bLibraryDebugActive;
			}
		}

		public static LibraryAddedDelegate OnLibraryAdded;
		public static LibraryRemovedDelegate OnLibraryRemoved;
		
		public static RequestLibraryDebugStartDelegate OnRequestLibraryDebugStart;
		public static RequestLibraryDebugStopDelegate OnRequestLibraryDebugStop;

		/// <summary>
		/// The on-add and on-remove notifications fire only for objects in this library, and at
		/// play time only its objects keep their config.
		/// </summary>
		private static ISageLibrary ms_oEditorLibrary;
		private static bool ms_bLibraryDebugActive;

		/// <summary>
		/// Without a start handler, the given library is returned; otherwise a new one is built
		/// from the asset config as the editor library. With neither, null is returned.
		/// </summary>
		public static ISageLibrary RequestLibraryDebugStart(SageLibraryAsset libraryAsset, ISageLibrary library)
		{
			if (OnRequestLibraryDebugStart != null)
			{
				ms_bLibraryDebugActive = true;
				return OnRequestLibraryDebugStart(libraryAsset, library);
			}

			if (library != null)
			{
				return library;
			}
			else if (libraryAsset != null)
			{
				return SageFactory.CreateLibrary(libraryAsset.Config, true);
			}

			return null;
		}

		/// <summary>
		/// Without a stop handler this returns false and leaves LibraryDebugActive unchanged.
		/// </summary>
		public static bool RequestLibraryDebugStop(SageLibraryAsset libraryAsset, ISageLibrary library)
		{
			if (OnRequestLibraryDebugStop != null)
			{
				ms_bLibraryDebugActive = false;
				return OnRequestLibraryDebugStop(libraryAsset, library);
			}

			return false;
		}

		public static ISageLibrary CreateLibrary(bool editorLibrary)
		{
			return CreateLibrary(null, editorLibrary);
		}

		/// <summary>
		/// Passing editorLibrary = true replaces any earlier editor library, so only the most
		/// recent one raises notifications.
		/// </summary>
		public static ISageLibrary CreateLibrary(SageLibraryConfig libraryConfig, bool editorLibrary)
		{
			ISageLibrary library = new SageBaseLibrary();

			if (editorLibrary)
			{
				ms_oEditorLibrary = library;
			}

			if (libraryConfig != null)
			{
				// Config is read before Init here, whereas variables, graphs, nodes, slots and
				// ports run Init before reading config.
				library.ReadFromConfig(libraryConfig);

				// At play time a non-editor library drops its config after reading; the editor
				// library keeps it.
				if (Application.isPlaying && library != ms_oEditorLibrary)
				{
					library.ClearConfig();
				}
			}

			library.Init();

			if (OnLibraryAdded != null && library == ms_oEditorLibrary)
			{
				OnLibraryAdded(library);
			}

			return library;
		}

		/// <summary>
		/// Always returns true; only the editor library raises OnLibraryRemoved and clears the
		/// tracked reference.
		/// </summary>
		public static bool RemoveLibrary(ISageLibrary library)
		{
			if (OnLibraryRemoved != null && library == ms_oEditorLibrary)
			{
				OnLibraryRemoved(library);
			}

			if (library == ms_oEditorLibrary)
			{
				ms_oEditorLibrary = null;
			}

			return true;
		}

		public static VariableAddedDelegate OnVariableAdded;
		public static VariableRemovedDelegate OnVariableRemoved;

		public static ISageVariable CreateVariable(ISageLibrary library, SageVariableType variableType)
		{
			return CreateVariable(library, variableType, null);
		}

		public static ISageVariable CreateVariable(ISageLibrary library, SageVariableType variableType, SageVariableConfig variableConfig)
		{
			ISageVariable variable = null;

			// Float and Input get their own classes; every other type becomes a SageBaseVariable.
			switch (variableType)
			{
				case SageVariableType.Float:
				{
					variable = new SageFloatVariable();
					break;
				}
				case SageVariableType.Input:
				{
					variable = new SageInputVariable();
					break;
				}
				default:
				{
					variable = new SageBaseVariable();
					break;
				}
			}

			// With a null library, the variable is returned without being added, initialized or
			// given its config.
			if (variable != null && library != null)
			{
				library.AddVariable(variable);
				variable.Init();

				if (OnVariableAdded != null && library == ms_oEditorLibrary)
				{
					OnVariableAdded(variable);
				}

				// OnVariableAdded has already fired, so listeners run before the stored values are
				// applied.
				if (variableConfig != null)
				{
					variable.ReadFromConfig(variableConfig);

					if (Application.isPlaying && library != ms_oEditorLibrary)
					{
						variable.ClearConfig();
					}
				}
			}

			return variable;
		}

		/// <summary>
		/// Attaches an existing variable without calling Init or reading any config.
		/// </summary>
		public static bool AddVariable(ISageLibrary library, ISageVariable variable)
		{
			if (variable != null && library != null)
			{
				library.AddVariable(variable);

				if (OnVariableAdded != null && library == ms_oEditorLibrary)
				{
					OnVariableAdded(variable);
				}

				return true;
			}

			return false;
		}

		public static bool RemoveVariable(ISageLibrary library, ISageVariable variable)
		{
			if (variable != null && library != null)
			{
				library.RemoveVariable(variable);

				if (OnVariableRemoved != null && library == ms_oEditorLibrary)
				{
					OnVariableRemoved(variable);
				}

				// Editor is cleared after the notification, so listeners can still reach it.
				variable.Editor = null;
				return true;
			}

			return false;
		}

		public static GraphAddedDelegate OnGraphAdded;
		public static GraphRemovedDelegate OnGraphRemoved;

		public static ISageGraph CreateGraph(ISageLibrary library, SageGraphType graphType)
		{
			return CreateGraph(library, graphType, null, true, false);
		}

		public static ISageGraph CreateGraph(ISageLibrary library, SageGraphType graphType, SageGraphConfig graphConfig)
		{
			return CreateGraph(library, graphType, graphConfig, true, false);
		}

		public static ISageGraph CreateGraph(ISageLibrary library, SageGraphType graphType, SageGraphConfig graphConfig, bool visualizeImmediately)
		{
			return CreateGraph(library, graphType, graphConfig, visualizeImmediately, false);
		}

		/// <summary>
		/// The shorter overloads pass visualizeImmediately = true and forceActiveGraph = false.
		/// </summary>
		public static ISageGraph CreateGraph(ISageLibrary library, SageGraphType graphType, SageGraphConfig graphConfig, bool visualizeImmediately, bool forceActiveGraph)
		{
			ISageGraph graph = null;

			if (ms_oGraphDefinitions.ContainsKey(graphType))
			{
				graph = ms_oGraphDefinitions[graphType].createFunc(graphConfig);
			}

			// Fallback for an unregistered type or a null result: Blend and State get their own
			// classes, and other types get a SageBaseGraph.
			if (graph == null)
			{
				switch (graphType)
				{
					case SageGraphType.Blend:
					{
						graph = new SageBlendGraph();
						break;
					}
					case SageGraphType.State:
					{
						graph = new SageStateGraph();
						break;
					}
					default:
					{
						graph = new SageBaseGraph(graphType);
						break;
					}
				}
			}

			graph.VisualizeImmediately = visualizeImmediately;

			// With a null library, the graph is returned without Init, notification or config.
			if (graph != null && library != null)
			{
				if (graphType == SageGraphType.Blend && graph is ISageBlendGraph)
				{
					library.AddBlendGraph(graph as ISageBlendGraph);
				}
				else if (graphType == SageGraphType.State && graph is ISageStateGraph)
				{
					library.AddStateGraph(graph as ISageStateGraph);
				}
				else
				{
					// The mismatch is only logged; Init, the notification and config reading still
					// run.
					Debug.LogError("[Sage] Attempting to add an invalid graph type!");
				}

				graph.Init();

				if (OnGraphAdded != null && library == ms_oEditorLibrary)
				{
					OnGraphAdded(graph, forceActiveGraph);
				}

				if (graphConfig != null)
				{
					graph.ReadFromConfig(graphConfig, false);
					// Runs right after the graph's config is read and before that config may be
					// cleared below.
					SageBaseNodePort.ProcessPendingConnections(graph);

					if (Application.isPlaying && library != ms_oEditorLibrary)
					{
						graph.ClearConfig();
					}
				}
			}

			return graph;
		}

		public static bool AddGraph(ISageLibrary library, ISageGraph graph)
		{
			return AddGraph(library, graph, false);
		}

		/// <summary>
		/// Attaches an existing graph without Init. Any non-null pair returns true, even when a
		/// type mismatch is only logged.
		/// </summary>
		public static bool AddGraph(ISageLibrary library, ISageGraph graph, bool forceActiveGraph)
		{
			if (graph != null && library != null)
			{
				if (graph.GraphType == SageGraphType.Blend && graph is ISageBlendGraph)
				{
					library.AddBlendGraph(graph as ISageBlendGraph);
				}
				else if (graph.GraphType == SageGraphType.State && graph is ISageStateGraph)
				{
					library.AddStateGraph(graph as ISageStateGraph);
				}
				else
				{
					Debug.LogError("[Sage] Attempting to add an invalid graph type!");
				}

				if (OnGraphAdded != null && library == ms_oEditorLibrary)
				{
					OnGraphAdded(graph, forceActiveGraph);
				}

				return true;
			}

			return false;
		}

		public static bool RemoveGraph(ISageLibrary library, ISageGraph graph)
		{
			if (graph != null && library != null)
			{
				if (graph.GraphType == SageGraphType.Blend && graph is ISageBlendGraph)
				{
					library.RemoveBlendGraph(graph as ISageBlendGraph);
				}
				else if (graph.GraphType == SageGraphType.State && graph is ISageStateGraph)
				{
					library.RemoveStateGraph(graph as ISageStateGraph);
				}
				else
				{
					Debug.LogError("[Sage] Attempting to remove an invalid graph type!");
				}

				if (OnGraphRemoved != null && library == ms_oEditorLibrary)
				{
					OnGraphRemoved(graph);
				}

				// Editor is cleared after OnGraphRemoved, so listeners still see it.
				graph.Editor = null;
				return true;
			}

			return false;
		}

		public static NodeAddedDelegate OnNodeAdded;
		public static NodeRemovedDelegate OnNodeRemoved;

		public static NodeSlotAddedDelegate OnNodeSlotAdded;
		public static NodeSlotRemovedDelegate OnNodeSlotRemoved;

		public static NodePortAddedDelegate OnNodePortAdded;
		public static NodePortRemovedDelegate OnNodePortRemoved;

		public static NodeLinkAddedDelegate OnNodeLinkAdded;
		public static NodeLinkRemovedDelegate OnNodeLinkRemoved;

		public static ISageNode CreateNode(ISageGraph graph, SageNodeType nodeType)
		{
			return CreateNode(graph, nodeType, null);
		}

		/// <summary>
		/// Returns null when graph is null. editorNode is fixed from the graph's library before the
		/// node is built.
		/// </summary>
		public static ISageNode CreateNode(ISageGraph graph, SageNodeType nodeType, SageNodeConfig nodeConfig)
		{
			ISageNode node = null;

			if (graph != null)
			{
				bool editorNode = graph.Library == ms_oEditorLibrary;

				if (ms_oNodeDefinitions.ContainsKey(nodeType))
				{
					node = ms_oNodeDefinitions[nodeType].createFunc(nodeConfig);
				}

				if (node == null)
				{
					// An unregistered type, or a function that returns null, gives a plain
					// SageBaseNode.
					node = new SageBaseNode();
				}

				if (node != null)
				{
					graph.AddNode(node);

					node.Init();

					if (nodeConfig != null)
					{
						node.ReadFromConfig(nodeConfig);

						if (Application.isPlaying && !editorNode)
						{
							node.ClearConfig();
						}
					}

					if (editorNode && OnNodeAdded != null)
					{
						OnNodeAdded(node);
					}

					// After config is read, editor nodes raise OnNodeSlotAdded for every slot the
					// node then holds.
					for (int index = 0; index < node.Slots.Count; ++index)
					{
						if (editorNode && OnNodeSlotAdded != null)
						{
							OnNodeSlotAdded(node.Slots[index]);
						}
					}
				}
			}

			return node;
		}

		/// <summary>
		/// Listeners are notified even when graph.AddNode returns false; the return value reports
		/// that result.
		/// </summary>
		public static bool AddNode(ISageGraph graph, ISageNode node)
		{
			bool success = false;

			if (graph != null && node != null)
			{
				success = graph.AddNode(node);

				if (OnNodeAdded != null && graph.Library == ms_oEditorLibrary)
				{
					OnNodeAdded(node);
				}
			}

			return success;
		}

		/// <summary>
		/// Requires a parent; notifies before Editor is cleared and the node is detached.
		/// </summary>
		public static bool RemoveNode(ISageNode node)
		{
			if (node != null && node.Parent != null)
			{
				if (OnNodeRemoved != null && node.Library == ms_oEditorLibrary)
				{
					OnNodeRemoved(node);
				}

				node.Editor = null;
				node.Parent.RemoveNode(node);

				return true;
			}

			return false;
		}

		public static ISageNodeSlot CreateNodeSlot(ISageNode node, SageNodeSlotType slotType)
		{
			return CreateNodeSlot(node, slotType, null);
		}

		public static ISageNodeSlot CreateNodeSlot(ISageNode node, SageNodeSlotType slotType, SageNodeSlotConfig nodeSlotConfig)
		{
			ISageNodeSlot nodeSlot = null;

			// With a null node no slot is built, so the block below is skipped and null is
			// returned.
			if (node != null)
			{
				if (ms_oNodeSlotDefinitions.ContainsKey(slotType))
				{
					nodeSlot = ms_oNodeSlotDefinitions[slotType].createFunc(nodeSlotConfig);
				}

				if (nodeSlot == null)
				{
					nodeSlot = new SageBaseNodeSlot();
				}
			}

			if (nodeSlot != null)
			{
				node.AddSlot(nodeSlot);
				nodeSlot.Init();

				if (nodeSlotConfig != null)
				{
					nodeSlot.ReadFromConfig(nodeSlotConfig);

					if (Application.isPlaying && node.Library != ms_oEditorLibrary)
					{
						nodeSlot.ClearConfig();
					}
				}
				// Runs after config, so ports restored from config count toward each slot's
				// required set. SageDirectionBlendNodeSlot, for example, only adds the ports still
				// missing.
				nodeSlot.EnsureAllPortsCreated();

				if (OnNodeSlotAdded != null && node.Library == ms_oEditorLibrary)
				{
					OnNodeSlotAdded(nodeSlot);
				}
			}

			return nodeSlot;
		}

		/// <summary>
		/// Ports are topped up and listeners notified even when AddSlot returns false.
		/// </summary>
		public static bool AddNodeSlot(ISageNode node, ISageNodeSlot nodeSlot)
		{
			bool success = false;

			if (node != null && nodeSlot != null)
			{
				success = node.AddSlot(nodeSlot);
				nodeSlot.EnsureAllPortsCreated();

				if (OnNodeSlotAdded != null && node.Library == ms_oEditorLibrary)
				{
					OnNodeSlotAdded(nodeSlot);
				}
			}

			return success;
		}

		public static bool RemoveNodeSlot(ISageNodeSlot nodeSlot)
		{
			if (nodeSlot != null && nodeSlot.Parent != null)
			{
				if (OnNodeSlotRemoved != null && nodeSlot.Library == ms_oEditorLibrary)
				{
					OnNodeSlotRemoved(nodeSlot);
				}

				nodeSlot.Editor = null;
				return nodeSlot.Parent.RemoveSlot(nodeSlot);
			}

			return false;
		}

		/// <summary>
		/// The shorter overloads default singleLink to false and pass no config.
		/// </summary>
		public static ISageNodePort CreateNodePort(ISageNodeSlot nodeSlot, SageNodePortType portType, SageVariableType variableType, SageNodePortDirection portDirection)
		{
			return CreateNodePort(nodeSlot, portType, variableType, false, portDirection, null);
		}

		public static ISageNodePort CreateNodePort(ISageNodeSlot nodeSlot, SageNodePortType portType, SageVariableType variableType, bool singleLink, SageNodePortDirection portDirection)
		{
			return CreateNodePort(nodeSlot, portType, variableType, singleLink, portDirection, null);
		}

		public static ISageNodePort CreateNodePort(ISageNodeSlot nodeSlot, SageNodePortType portType, SageVariableType variableType, SageNodePortDirection portDirection, SageNodePortConfig nodePortConfig)
		{
			return CreateNodePort(nodeSlot, portType, variableType, false, portDirection, nodePortConfig);
		}

		public static ISageNodePort CreateNodePort(ISageNodeSlot nodeSlot, SageNodePortType portType, SageVariableType variableType, bool singleLink, SageNodePortDirection portDirection, SageNodePortConfig nodePortConfig)
		{
			ISageNodePort nodePort = null;

			if (nodeSlot != null)
			{
				// Every portType builds a SageBaseNodePort, since the switch has only a default
				// case.
				switch (portType)
				{
					default:
					{
						nodePort = new SageBaseNodePort(portDirection, variableType, singleLink);
						break;
					}
				}
			}

			if (nodePort != null)
			{
				nodeSlot.AddPort(nodePort);
				nodePort.Init();

				if (nodePortConfig != null)
				{
					nodePort.ReadFromConfig(nodePortConfig);

					if (Application.isPlaying && nodeSlot.Library != ms_oEditorLibrary)
					{
						nodePort.ClearConfig();
					}
				}

				if (OnNodePortAdded != null && nodeSlot.Library == ms_oEditorLibrary)
				{
					OnNodePortAdded(nodePort);
				}
			}

			return nodePort;
		}

		public static bool AddNodePort(ISageNodeSlot nodeSlot, ISageNodePort nodePort)
		{
			bool success = false;

			if (nodeSlot != null && nodePort != null)
			{
				success = nodeSlot.AddPort(nodePort);

				if (OnNodePortAdded != null && nodeSlot.Library == ms_oEditorLibrary)
				{
					OnNodePortAdded(nodePort);
				}
			}

			return success;
		}

		public static bool RemoveNodePort(ISageNodePort nodePort)
		{
			if (nodePort != null && nodePort.Parent != null)
			{
				if (OnNodePortRemoved != null && nodePort.Library == ms_oEditorLibrary)
				{
					OnNodePortRemoved(nodePort);
				}

				nodePort.Editor = null;
				return nodePort.Parent.RemovePort(nodePort);
			}

			return false;
		}
		
		public static ISageNodeLink CreateNodeLink(SageNodeLinkType nodeLinkType, ISageNodePort source, ISageNodePort target)
		{
			// Two ports with the same direction never link; null is returned.
			if (source.PortDirection == target.PortDirection)
			{
				return null;
			}

			// An input-to-output pair is swapped so the output port becomes the source.
			if (source.PortDirection == SageNodePortDirection.Input && target.PortDirection == SageNodePortDirection.Output)
			{
				ISageNodePort swap = source;
				source = target;
				target = swap;
			}

			ISageNodeLink nodeLink = null;

			// Only the source port's CanLink decides; when it refuses, null is returned.
			if (source.CanLink(target))
			{
				switch (nodeLinkType)
				{
					default:
					{
						nodeLink = new SageBaseNodeLink(source, target);
						break;
					}
				}
			}

			if (nodeLink != null)
			{
				// The link is added to both ends, target first, before Init runs.
				target.AddLink(nodeLink);
				source.AddLink(nodeLink);

				nodeLink.Init();

				if (OnNodeLinkAdded != null && source.Library == ms_oEditorLibrary)
				{
					OnNodeLinkAdded(nodeLink);
				}
			}

			return nodeLink;
		}

		public static bool RemoveNodeLink(ISageNodeLink nodeLink)
		{
			// Proceeds if either end still lists the link, then removes it from both ends; a link
			// that neither end holds returns false.
			if (nodeLink.Source.Links.Contains(nodeLink) || nodeLink.Target.Links.Contains(nodeLink))
			{
				if (OnNodeLinkRemoved != null && nodeLink.Library == ms_oEditorLibrary)
				{
					OnNodeLinkRemoved(nodeLink);
				}
				
				nodeLink.Editor = null;
				nodeLink.Source.RemoveLink(nodeLink);
				nodeLink.Target.RemoveLink(nodeLink);

				return true;
			}

			return false;
		}
		
		/// <summary>
		/// These editor create methods return null when no editor definition was registered for the
		/// type.
		/// </summary>
		public static ISageEditorGraph CreateEditorGraph(SageGraphType graphType, ISageGraph graph)
		{
			if (ms_oEditorGraphDefinitions.ContainsKey(graphType))
			{
				return ms_oEditorGraphDefinitions[graphType].createFunc(graph);
			}

			return null;
		}

		public static ISageEditorNode CreateEditorNode(SageNodeType nodeType, ISageNode node, int id)
		{
			if (ms_oEditorNodeDefinitions.ContainsKey(nodeType))
			{
				return ms_oEditorNodeDefinitions[nodeType].createFunc(node, id);
			}

			return null;
		}

		public static ISageEditorNodeSlot CreateEditorNodeSlot(SageNodeSlotType nodeSlotType, ISageNodeSlot nodeSlot)
		{
			if (ms_oEditorNodeSlotDefinitions.ContainsKey(nodeSlotType))
			{
				return ms_oEditorNodeSlotDefinitions[nodeSlotType].createFunc(nodeSlot);
			}

			return null;
		}
	}
}
