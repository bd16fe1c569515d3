using SixLabors.ImageSharp;
using STVisual.Threading;

namespace STSpritePacker.Sprites
{
    /// <summary>
    /// Places textures into one output texture
    /// </summary>
    public interface ISpritePacker
    {
        /// <summary>
        /// Top left corner of each input in the output, in input order
        /// </summary>
        Point[] Positions { get; }

        /// <summary>
        /// Places the inputs and sizes the output
        /// </summary>
        void Generate();

        /// <summary>
        /// Copies every input to its place in the output
        /// </summary>
        void GenerateTexture(ThreadWorkers workers);

        /// <summary>
        /// Writes the output built by GenerateTexture, so Generate and then GenerateTexture must
        /// have run.
        /// </summary>
        void Save(string path, ThreadWorkers workers);
    }
}
