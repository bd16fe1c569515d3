/*
 * Holds the inputs, their Positions and the output size that a subclass's Generate fills in.
 * GenerateTexture then copies every input into one color array, and Save writes it as a PNG, so
 * the calls go Generate, GenerateTexture, Save.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using STVisual.Threading;
using System;

namespace STSpritePacker.Sprites
{
    /// <summary>
    /// Output building and saving shared by the packers, which differ in how Generate places the inputs
    /// </summary>
    public abstract class SpritePacker : ISpritePacker
    {
        protected Texture[] textures;
        protected Size size;
        private STVisual.Image.Texture output;

        public Point[] Positions { get; private set; }

        protected SpritePacker(Texture[] textures)
        {
            this.textures = textures;
            Positions = new Point[textures.Length];
        }

        public abstract void Generate();

        public void GenerateTexture(ThreadWorkers workers)
        {
            Rgba32[] colors = new Rgba32[size.Width * size.Height];
            for (int i = 0; i < textures.Length; i++)
            {
                Texture texture = textures[i];
                Point position = Positions[i];
                // One task per input. The tasks write to the shared colors array without locking,
                // each into the rectangle that Generate gave its input.
                workers.tasks.Add(delegate ()
                {
                    for (int y = 0; y < texture.Height; y++)
                    {
                        // For an input at (4, 0) in an output 12 wide, row y starts at index 4 + y
                        // * 12.
                        Array.Copy(texture.Colors, y * texture.Width, colors, position.X + (position.Y + y) * size.Width, texture.Width);
                    }
                });
            }
            // Waits until every copy has finished before the array is wrapped as the output.
            workers.tasks.Flush(true);

            output = new STVisual.Image.Texture(size.Width, size.Height, colors);
        }

        public void Save(string path, ThreadWorkers workers)
        {
            output.Save(path);
        }
    }
}
