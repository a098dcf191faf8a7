/*
 * Holds named integer settings as serialized lists paired by index. Get on an unknown name adds it
 * with the given default and returns that default, so a first read of a config fills in its keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SageInternal;

namespace SageInternal
{
	[System.Serializable]
	public class SageIntTable
	{
		[SerializeField]
		protected List<string> Names = new List<string>();
		[SerializeField]
		protected List<int> Values = new List<int>();
		
		public int Get(string name, int defaultValue)
		{
			if(Names.Contains(name) == false){
				Set(name,defaultValue);
			}
			if(Names.Contains(name))
				return Get(Names.IndexOf(name),defaultValue);
			
			return defaultValue;
		}
		
		private int Get(int index, int defaultValue)
		{
			if(index >= 0 && index < Values.Count)
				return Values[index];
			
			return defaultValue;
		}
		
		public void Set(string name, int value)
		{
			if(Names.Contains(name) == false){
				Names.Add(name);
				Values.Add(value);
			}else{
				int index = Names.IndexOf(name);
				// Set never appends a name twice, so IndexOf finds the entry added earlier.
				Values[index] = value;
			}
		}
		
		public bool Remove(string name)
		{
			if(Names.Contains(name)) {
				int index = Names.IndexOf(name);
				Names.RemoveAt(index);
				Values.RemoveAt(index);
				return true;
			}
			return false;
		}
		
		public SageIntTable Clone()
		{
			SageIntTable newTable = new SageIntTable();
			// Copies pairs only up to the shorter list's length.
			for(int i = 0; i < Names.Count && i < Values.Count; i++) {
				newTable.Names.Add(Names[i]);
				newTable.Values.Add(Values[i]);
			}
			return newTable;
		}
	}
}
