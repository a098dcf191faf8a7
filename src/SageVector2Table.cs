using System;
using System.Collections.Generic;
using UnityEngine;

namespace SageInternal
{
    [System.Serializable]
    public class SageVector2Table
    {
        /// <summary>
        /// Parallel to Values: the vector for Names[i] sits at Values[i], and Set and Remove keep
        /// both lists aligned by index.
        /// </summary>
        [SerializeField]
        protected List<string> Names = new List<string>();

        [SerializeField]
        protected List<Vector2> Values = new List<Vector2>();

        /// <summary>
        /// Get the value of a Vector2 with the specified name and default value.
        /// </summary>
        /// <returns>The value for the variable with the specified name.</returns>
        /// <param name="name">Name of the variable to get.</param>
        /// <param name="defaultValue">Default value to return if the variable doesn't exist.</param>
        public Vector2 Get(string name, Vector2 defaultValue)
        {
            // Add a variable with the name and default value if it doesn't exist yet
            if (!Names.Contains(name))
            {
                Set(name, defaultValue);
            }
            
            // Return the variable if it exists now
            if (Names.Contains(name))
            {
                // The lookup just above has already added any missing name, so this branch always
                // runs; later reads ignore a different default.
                return Get(Names.IndexOf(name), defaultValue);
            }

            // Return the default value if the variable doesn't exist yet
            return defaultValue;
        }

        /// <summary>
        /// Get the value of a Vector2 with the specified index and default value.
        /// </summary>
        /// <returns>The value for the variable with the specified index.</returns>
        /// <param name="index">Index of the variable to get.</param>
        /// <param name="defaultValue">Default value to return if the variable doesn't exist.</param>
        private Vector2 Get(int index, Vector2 defaultValue)
        {
            // When Values has fewer entries than Names, for example after a mismatched
            // deserialize, the passed default is returned instead of throwing.
            if (index >= 0 && index < Values.Count)
            {
                return Values[index];
            }

            return defaultValue;
        }

        /// <summary>
        /// Set the value of a Vector2 with the specified name.
        /// </summary>
        /// <param name="name">Name of the variable.</param>
        /// <param name="value">Value of the variable.</param>
        public void Set(string name, Vector2 value)
        {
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
                // Removing at the same index in both lists keeps the remaining name/value pairs
                // matched.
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

        public SageVector2Table Clone()
        {
            SageVector2Table table = new SageVector2Table();
            // Stops at the shorter list, so unmatched trailing entries are not copied. Vector2 is
            // a struct, so each value is copied and the clone does not share it.
            for (int i = 0; i < Names.Count && i < Values.Count; ++i)
            {
                table.Names.Add(Names[i]);
                table.Values.Add(Values[i]);
            }
            return table;
        }
    }

}
