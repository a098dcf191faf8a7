/*
 * Describes a serialized library as a tree of config objects: the library, its variables, blend
 * graphs and state graphs, each graph's nodes, each node's slots, and each slot's input and output
 * ports. Every level carries its own SageConfigDictionary. RegenerateGuids walks the tree
 * depth-first and passes one shared mapping dictionary to every level. A GUID string that appears
 * in several places, such as in a graph's settings and in a reference to it elsewhere, is
 * therefore replaced with the same new value everywhere.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SageInternal;

namespace SageInternal
{
	[System.Serializable]
	public class SageLibraryConfig
	{
		public SageConfigDictionary LibraryConfig = new SageConfigDictionary();
		
		public List<SageVariableConfig> VariableConfigs = new List<SageVariableConfig>();
		public List<SageGraphConfig> BlendGraphConfigs = new List<SageGraphConfig>();
		public List<SageGraphConfig> StateGraphConfigs = new List<SageGraphConfig>();
		
		/// <summary>
		/// Because all levels share guidMappingDict, the visiting order decides only which
		/// occurrence creates each new GUID, not which values end up equal.
		/// </summary>
		public void RegenerateGuids(Dictionary<string, string> guidMappingDict)
		{
			LibraryConfig.RegenerateGuids(guidMappingDict);
			for(int i = 0; i < VariableConfigs.Count; i++)
				VariableConfigs[i].RegenerateGuids(guidMappingDict);
			for(int i = 0; i < BlendGraphConfigs.Count; i++)
				BlendGraphConfigs[i].RegenerateGuids(guidMappingDict);
			for(int i = 0; i < StateGraphConfigs.Count; i++)
				StateGraphConfigs[i].RegenerateGuids(guidMappingDict);
		}
	}
	
	[System.Serializable]
	public class SageVariableConfig
	{
		public SageConfigDictionary VariableConfig = new SageConfigDictionary();
		public void RegenerateGuids(Dictionary<string, string> guidMappingDict)
		{
			VariableConfig.RegenerateGuids(guidMappingDict);
		}
	}
	
	[System.Serializable]
	public class SageGraphConfig
	{
		public SageConfigDictionary GraphConfig = new SageConfigDictionary();
		
		public List<SageNodeConfig> NodeConfigs = new List<SageNodeConfig>();
		
		public void RegenerateGuids(Dictionary<string, string> guidMappingDict)
		{
			GraphConfig.RegenerateGuids(guidMappingDict);
			for(int i = 0; i < NodeConfigs.Count; i++)
				NodeConfigs[i].RegenerateGuids(guidMappingDict);
		}
	}
	
	[System.Serializable]
	public class SageNodeConfig
	{
		public SageConfigDictionary NodeConfig = new SageConfigDictionary();
		
		public List<SageNodeSlotConfig> NodeSlotConfigs = new List<SageNodeSlotConfig>();
		
		public void RegenerateGuids(Dictionary<string, string> guidMappingDict)
		{
			NodeConfig.RegenerateGuids(guidMappingDict);
			for(int i = 0; i < NodeSlotConfigs.Count; i++)
				NodeSlotConfigs[i].RegenerateGuids(guidMappingDict);
		}
	}
	
	[System.Serializable]
	public class SageNodeSlotConfig
	{
		public SageConfigDictionary NodeSlotConfig = new SageConfigDictionary();
		
		public List<SageNodePortConfig> NodePortInputs = new List<SageNodePortConfig>();
		public List<SageNodePortConfig> NodePortOutputs = new List<SageNodePortConfig>();
		
		public void RegenerateGuids(Dictionary<string, string> guidMappingDict)
		{
			NodeSlotConfig.RegenerateGuids(guidMappingDict);
			for(int i = 0; i < NodePortInputs.Count; i++)
				NodePortInputs[i].RegenerateGuids(guidMappingDict);
			for(int i = 0; i < NodePortOutputs.Count; i++)
				NodePortOutputs[i].RegenerateGuids(guidMappingDict);
		}
	}
	
	[System.Serializable]
	public class SageNodePortConfig
	{
		public SageConfigDictionary NodePortConfig = new SageConfigDictionary();
		
		/// <summary>
		/// Link GUIDs are plain strings outside any config dictionary, so they are remapped
		/// directly rather than through the "guid" key match.
		/// </summary>
		public List<string> NodePortLinkGuids = new List<string>();
		
		public void RegenerateGuids(Dictionary<string, string> guidMappingDict)
		{
			NodePortConfig.RegenerateGuids(guidMappingDict);
			for(int i = 0; i < NodePortLinkGuids.Count; i++)
			{
				// Each link entry is replaced in place, and two links holding the same old GUID
				// end up with the same new one.
				if(guidMappingDict.ContainsKey(NodePortLinkGuids[i]) == false)
					guidMappingDict[NodePortLinkGuids[i]] = System.Guid.NewGuid().ToString();
				NodePortLinkGuids[i] = guidMappingDict[NodePortLinkGuids[i]];
			}
		}
	}

}
