/*
 * Extension methods that read a PointF from a definition value written as two comma-separated
 * numbers; a missing entry gives the default, and fewer than two numbers throws on the array
 * index.
 */
using SixLabors.ImageSharp;
using STVisual.DefReader;

namespace STSpritePacker.ST
{
    public static class STVisualUtility
    {
        public static PointF GetPointF(this DefValue value)
        {
            float[] floats = value.GetFloatArray(',');
            return new PointF(floats[0], floats[1]);
        }

        public static PointF GetPointF(this DefValueArray value_array, string name, PointF default_value)
        {
            var value = value_array.GetValue(name);
            if (value.value == null) return default_value;
            return value.GetPointF();
        }
    }
}
