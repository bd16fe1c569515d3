using System.Globalization;

namespace STVisual.DefReader
{
    /// <summary>
    /// One name = value; of a definition file. value is null when the value was not found.
    /// </summary>
    public struct DefValue
    {
        public string name;
        public string value;

        public DefValue(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// Parses each item with the invariant culture, so '.' is the decimal point; an empty item,
        /// or a value of null, throws.
        /// </summary>
        public float[] GetFloatArray(char separator)
        {
            string[] items = value.Split(separator);
            float[] result = new float[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                result[i] = float.Parse(items[i], CultureInfo.InvariantCulture);
            }

            return result;
        }
    }
}
