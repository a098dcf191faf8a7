using System;
using System.Collections.Generic;
using UnityEngine;

namespace SageInternal
{
    [System.Serializable]
    public class SageBoolTable
    {
        /// <summary>
        /// Names and Values are parallel lists: Values[i] belongs to Names[i], so every add or
        /// remove must touch both at the same index.
        /// </summary>
        [SerializeField]
        protected List<string> Names = new List<string>();

        [SerializeField]
        protected List<bool> Values = new List<bool>();

        /// <summary>
        /// Get the value of a bool with the specified name and default value.
        /// </summary>
        /// <returns>The value for the variable with the specified name.</returns>
        /// <param name="name">Name of the variable to get.</param>
        /// <param name="defaultValue">Default value to return if the variable doesn't exist.</param>
        public bool Get(string name, bool defaultValue)
        {
            // Add a variable with the name and default value if it doesn't exist yet
            if (!Names.Contains(name))
            {
                // Reading a missing name stores it with the default, so Get changes the table, and
                // later reads return that stored value even when a different default is passed.
                Set(name, defaultValue);
            }
            
            // Return the variable if it exists now
            if (Names.Contains(name))
            {
                return Get(Names.IndexOf(name), defaultValue);
            }

            // Return the default value if the variable doesn't exist yet
            return defaultValue;
        }

        /// <summary>
        /// Get the value of a bool with the specified index and default value.
        /// </summary>
        /// <returns>The value for the variable with the specified index.</returns>
        /// <param name="index">Index of the variable to get.</param>
        /// <param name="defaultValue">Default value to return if the variable doesn't exist.</param>
        private bool Get(int index, bool defaultValue)
        {
            // Covers Values being shorter than Names, for example when the serialized lists fall
            // out of step; the caller's default is returned instead.
            if (index >= 0 && index < Values.Count)
            {
                return Values[index];
            }

            return defaultValue;
        }

        /// <summary>
        /// Set the value of a bool with the specified name.
        /// </summary>
        /// <param name="name">Name of the variable.</param>
        /// <param name="value">Value of the variable.</param>
        public void Set(string name, bool value)
        {
            // A name is only appended when absent, which keeps names unique so IndexOf finds the
            // one matching entry.
            if (!Names.Contains(name))
            {
                Names.Add(name);
                Values.Add(value);
            }
            else
            {
                int index = Names.IndexOf(name);
                Values[index] = value;
            }
        }

        /// <summary>
        /// Remove a variable by name.
        /// </summary>
        /// <returns><c>true</c>, if variable was removed, <c>false</c> otherwise.</returns>
        /// <param name="name">The name of the variable to remove.</param>
        public bool Remove(string name)
        {
            if (Names.Contains(name))
            {
                int index = Names.IndexOf(name);
                Names.RemoveAt(index);
                Values.RemoveAt(index);
                return true;
            }
            else
            {
                return false;
            }
        }

        public SageBoolTable Clone()
        {
            SageBoolTable table = new SageBoolTable();
            // Copies only as many pairs as the shorter list holds. Bools are values, so the clone
            // shares no state with this table.
            for (int i = 0; i < Names.Count && i < Values.Count; ++i)
            {
                table.Names.Add(Names[i]);
                table.Values.Add(Values[i]);
            }
            return table;
        }
    }

}
