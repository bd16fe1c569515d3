/*
 * Loads an image file into the inherited pixel buffer as RGBA32, row by row. When resize is set,
 * the image is first scaled by resize_size and the new size is truncated, so 0.5 turns 101x60 into
 * 50x30. resize_sampler picks NearestNeighbor, Bicubic or MitchellNetravali by exact name; any
 * other value, including a missing key, uses Box. Sprite's cache compares the same resize
 * settings.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using STVisual.DefReader;
using STVisual.Image;

namespace STSpritePacker.Sprites
{
    public class Texture : STVisual.Image.Texture
    {
        public Texture(string path, DefValueArray definition)
        {
            using (var image = Image.Load<Rgba32>(path))
            {
                if (definition.GetBool("resize", false))
                {
                    ResizeOptions options = new ResizeOptions();
                    float size = definition.GetFloat("resize_size", 1f);
                    options.Size = new Size((int)(image.Width * size), (int)(image.Height * size));
                    switch (definition.GetString("resize_sampler", ""))
                    {
                        case "NearestNeighbor":
                            options.Sampler = KnownResamplers.NearestNeighbor;
                            break;
                        case "Bicubic":
                            options.Sampler = KnownResamplers.Bicubic;
                            break;
                        case "MitchellNetravali":
                            options.Sampler = KnownResamplers.MitchellNetravali;
                            break;
                        default:
                            options.Sampler = KnownResamplers.Box;
                            break;
                    }

                    image.Mutate(context => context.Resize(options));
                }

                // Width and height are read after any resize, so Colors matches the final size.
                Width = image.Width;
                Height = image.Height;
                Colors = new Rgba32[image.Width * image.Height];
                image.CopyPixelDataTo(Colors);
            }
        }
    }
}
