/*
 * Groups eight typed name-value tables into one serializable settings bag. Clone builds a new bag
 * from each table's own Clone. RegenerateGuids rewrites GUID strings through a caller-owned
 * mapping, so equal old values receive equal new ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SageInternal;

namespace SageInternal
{
	[System.Serializable]
	public class SageConfigDictionary
	{
		[SerializeField]
		protected SageBoolTable m_oBools = new SageBoolTable();
		[SerializeField]
		protected SageFloatTable m_oFloats = new SageFloatTable();
		[SerializeField]
		protected SageIntTable m_oInts = new SageIntTable();
		[SerializeField]
		protected SageStringTable m_oStrings = new SageStringTable();
		[SerializeField]
		protected SageVector2Table m_oVector2s = new SageVector2Table();
		[SerializeField]
		protected SageVector3Table m_oVector3s = new SageVector3Table();
		[SerializeField]
		protected SageVector4Table m_oVector4s = new SageVector4Table();
		[SerializeField]
		protected SageColorTable m_oColors = new SageColorTable();
		
		/// <summary>
		/// The properties return the table objects themselves, so callers change this dictionary's
		/// data directly.
		/// </summary>
		public SageBoolTable Bools
		{
			get{ return m_oBools; }
		}
		public SageFloatTable Floats
		{
			get{ return m_oFloats; }
		}
		public SageIntTable Ints
		{
			get{ return m_oInts; }
		}
		public SageStringTable Strings
		{
			get{ return m_oStrings; }
		}
		public SageVector2Table Vector2s
		{
			get{ return m_oVector2s; }
		}
		public SageVector3Table Vector3s
		{
			get{ return m_oVector3s; }
		}
		public SageVector4Table Vector4s
		{
			get{ return m_oVector4s; }
		}
		public SageColorTable Colors
		{
			get{ return m_oColors; }
		}
		
		public SageConfigDictionary Clone()
		{
			SageConfigDictionary newConfig = new SageConfigDictionary();
			newConfig.m_oBools = m_oBools.Clone();
			newConfig.m_oFloats = m_oFloats.Clone();
			newConfig.m_oInts = m_oInts.Clone();
			newConfig.m_oStrings = m_oStrings.Clone();
			newConfig.m_oVector2s = m_oVector2s.Clone();
			newConfig.m_oVector3s = m_oVector3s.Clone();
			newConfig.m_oVector4s = m_oVector4s.Clone();
			newConfig.m_oColors = m_oColors.Clone();
			return newConfig;
		}
		
		/// <summary>
		/// Replaces the value of each string entry whose key contains "guid" in any letter case.
		/// For example, key "StateGraphGuid" with value "a" gets a new GUID, recorded as
		/// guidMappingDict["a"], the first time "a" is seen, and every later "a" reuses it. Entries
		/// are rewritten by key while the loop iterates by index.
		/// </summary>
		public void RegenerateGuids(Dictionary<string, string> guidMappingDict)
		{
			for(int i = 0; i < Strings.GetCount(); i++)
			{
				KeyValuePair<string, string> pair = Strings.GetPair(i);
				if(pair.Key.ToLower().Contains("guid"))
				{
					if(guidMappingDict.ContainsKey(pair.Value) == false)
						guidMappingDict[pair.Value] = System.Guid.NewGuid().ToString();
					Strings.Set(pair.Key, guidMappingDict[pair.Value]);
				}
			}
		}
	}
}
