/*
 * Keeps one Sprite per distinct source image and load setting in a static list shared by every
 * definition, and loads each new one on a worker thread. Get returns at once, so Texture, Bounds
 * and Offset stay unset until the queued Load has run. A missing or invalid file leaves Texture
 * null and only prints a message.
 */
using STVisual.Utility;
using STVisual.Threading;

using SixLabors.ImageSharp;
using STSpritePacker.ST;
using STVisual.DefReader;
using System;
using System.IO;

namespace STSpritePacker.Sprites
{
    public class Sprite
    {
        private string path;
        private int alpha_threshold;
        private DefValueArray definition;

        public Texture Texture { get; private set; }
        public Rectangle Bounds { get; private set; }
        public PointF Offset { get; private set; }
        public float Size { get; private set; }

        private Sprite(string path, float size, int alpha_threshold, DefValueArray definition)
        {
            this.path = path;
            Size = size;
            this.alpha_threshold = alpha_threshold;
            this.definition = definition;
        }

        private static GrowArray<Sprite> loaded_sprites = new GrowArray<Sprite>(8);
        public static Sprite Get(string path, int alpha_threshold, DefValueArray definition, ThreadWorkers workers)
        {
            Sprite sprite = null;
            float size = 1;
            if (definition.GetBool("resize", false))
            {
                size = definition.GetFloat("resize_size", 1);
            }

            lock (loaded_sprites)
            {
                for (int i = 0; i < loaded_sprites.Count; i++)
                {
                    // A match needs the same path, resize size, alpha threshold, offset and resize
                    // sampler; no other key is compared, so a reused sprite keeps the definition
                    // it was first created with.
                    if (loaded_sprites[i].path == path && loaded_sprites[i].Size == size && loaded_sprites[i].alpha_threshold == alpha_threshold
                        && loaded_sprites[i].definition.GetPointF("offset", PointF.Empty) == definition.GetPointF("offset", PointF.Empty)
                        && loaded_sprites[i].definition.GetString("resize_sampler", "") == definition.GetString("resize_sampler", ""))
                    {
                        return loaded_sprites[i];
                    }
                }
                sprite = new Sprite(path, size, alpha_threshold, definition);
                loaded_sprites.Add(sprite);
            }

            // Only newly created sprites are queued; a cached one was returned above without
            // another load.
            workers.tasks.Add(delegate ()
            {
                sprite.Load(alpha_threshold, definition);
            });

            return sprite;
        }

        private void Load(int alpha_threshold, DefValueArray definition)
        {
            try
            {
                Texture = new Texture(path, definition);

                // Cropping runs first, so Bounds and the texture's offset describe the cropped
                // content; the definition's own offset is then added on top.
                Texture.Crop(alpha_threshold);

                Bounds = (Rectangle)Texture.Content;
                Offset = Texture.Offset + definition.GetPointF("offset", PointF.Empty);
            }
            catch (FileNotFoundException)
            {
                // Messages are printed under a lock on the parent definition, so threads that lock
                // the same parent print one at a time.
                lock (definition.Parent) Console.WriteLine("File was not found " + path);
            }
            catch (ImageFormatException)
            {
                lock (definition.Parent) Console.WriteLine("File is invalid " + path);
            }
        }
    }
}
