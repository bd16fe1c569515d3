/*
 * Holds one collection of a parsed definition file as a tree node: DefValueParser fills its values
 * through SetValue and links its children through the internal constructor. Every typed getter
 * goes through GetValue, which searches this node, then each parent, and at the topmost node the
 * arrays given to FinishLoading, in order, returning the first hit. A name that no node holds
 * gives a null value, and each getter then returns its default. Numbers are parsed with the
 * invariant culture.
 */
using STVisual.Utility;

using System;
using System.Collections.Generic;
using System.Globalization;

namespace STVisual.DefReader
{
    /// <summary>
    /// A collection of a definition file: its values and the collections inside it.
    /// Look-ups that the collection does not hold go on to its parent, and from the root to the arrays given to FinishLoading.
    /// </summary>
    public class DefValueArray
    {
        /// <summary>
        /// Keyed by name, and setting a name again overwrites it, so a name that appears twice in a
        /// file keeps its last value.
        /// </summary>
        private Dictionary<string, string> values = new Dictionary<string, string>();
        private GrowArray<DefValueArray> fallback_arrays = new GrowArray<DefValueArray>(0);

        public string Name { get; private set; }
        public DefValueArray Parent { get; private set; }
        public GrowArray<DefValueArray> Children { get; private set; } = new GrowArray<DefValueArray>(4);

        public DefValueArray()
        {
        }

        internal DefValueArray(string name, DefValueArray parent)
        {
            Name = name;
            Parent = parent;
            // Registers this node with its parent so that Children lists the collections in file
            // order.
            parent.Children.Add(this);
        }

        internal void SetValue(string name, string value)
        {
            values[name] = value;
        }

        /// <summary>
        /// Makes look-ups that this tree does not hold end in arrays, in order
        /// </summary>
        public void FinishLoading(GrowArray<DefValueArray> arrays)
        {
            fallback_arrays = arrays;
        }

        public DefValue GetValue(string name)
        {
            for (DefValueArray array = this; array != null; array = array.Parent)
            {
                if (array.values.TryGetValue(name, out string value))
                {
                    return new DefValue(name, value);
                }

                // Only the topmost node's fallback arrays are searched, so FinishLoading on a
                // child changes no look-up. Each fallback runs its own GetValue, so its own
                // parents and fallbacks count too.
                if (array.Parent == null)
                {
                    for (int i = 0; i < array.fallback_arrays.Count; i++)
                    {
                        DefValue fallback = array.fallback_arrays[i].GetValue(name);
                        if (fallback.value != null)
                        {
                            return fallback;
                        }
                    }
                }
            }

            return new DefValue(name, null);
        }

        public string GetString(string name, string default_value)
        {
            return GetValue(name).value ?? default_value;
        }

        public int GetInt(string name, int default_value)
        {
            string value = GetValue(name).value;
            return value == null ? default_value : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public float GetFloat(string name, float default_value)
        {
            string value = GetValue(name).value;
            return value == null ? default_value : float.Parse(value, CultureInfo.InvariantCulture);
        }

        public bool GetBool(string name, bool default_value)
        {
            string value = GetValue(name).value;
            // bool.Parse ignores case and surrounding spaces, so FALSE reads as false, and any
            // other word throws.
            return value == null ? default_value : bool.Parse(value);
        }

        public string[] GetArray(string name, string[] default_value)
        {
            string value = GetValue(name).value;
            // Items are not trimmed, so "a, b" gives "a" and " b".
            return value == null ? default_value : value.Split(',');
        }

        public object GetEnum(string name, object default_value, Type type)
        {
            string value = GetValue(name).value;
            return value == null ? default_value : Enum.Parse(type, value);
        }
    }
}
