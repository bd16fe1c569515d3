/*
 * Builds one packing job from a definition: expands the input and output paths, requests a Sprite
 * for each input, works out how many variations and directions they form, and can reorder the
 * inputs into direction-major order. Run comes after the sprite loads have been flushed. It hands
 * the loaded textures to an atlas or sprite-sheet packer, saves each output as a PNG and, unless
 * export_info is false, an .stsi file describing the frames. Positions and bounds are written in
 * the order inputs hold after any reordering.
 */
using STSpritePacker.ST;
using STVisual.DefReader;
using STVisual.Image;
using STVisual.IO;
using STVisual.Threading;
using System;
using System.IO;

namespace STSpritePacker.Sprites
{
    // Sprites can't be generics, since it uses threads and would need to find type at compile time
    public class SpriteDefinition
    {
        // Defines what type of sprite packer will be used
        private enum PackType
        {
            Atlas,
            SpriteSheet
        }

        private string name;
        private Sprite[] inputs;
        private string[] outputs;
        private float scale;  // Defines additional scale multiplier

        /// <summary>
        /// Both are read as -1 when absent and filled in by the constructor; Run requires their
        /// product to equal the input count.
        /// </summary>
        private readonly int variations;
        private readonly int directions;

        private ISpritePacker packer;
        private PackType pack_type;
        private DefValueArray definition;

        private bool export_info;

        /// <summary>
        /// True if sprite definition was loaded correctly
        /// </summary>
        public bool Loaded
        {
            get
            {
                // inputs stays null when the constructor returned early on a missing file.
                return inputs != null;
            }
        }

        public SpriteDefinition(DefValueArray definition, string working_path, DefValueArray local_settings, ThreadWorkers workers)
        {
            this.definition = definition;

            name = definition.Name;

            int alpha_threshold = definition.GetInt("alpha_threshold", -1);
            scale = definition.GetFloat("scale", 1);

            export_info = definition.GetBool("export_info", true);

            string[] paths = PathParser.GetPaths(definition.GetArray("input", null), working_path, local_settings);

            // Check if all files exist, before starting loading them with threads.
            for (int i = 0; i < paths.Length; i++)
            {
                if (!File.Exists(paths[i]))
                {
                    Console.WriteLine("File was not found " + paths[i]);
                    // Returning here leaves inputs and outputs null, so Loaded is false and no
                    // sprite load is queued for this definition.
                    return;
                }
            }

            inputs = new Sprite[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                inputs[i] = Sprite.Get(paths[i], alpha_threshold, definition, workers);
            }

            this.outputs = PathParser.GetPaths(definition.GetArray("output", null), working_path, local_settings);
            variations = definition.GetInt("variations", -1);
            directions = definition.GetInt("directions", -1);

            // Missing counts come from the file count: with neither set, each file is a variation
            // in one direction; with 12 files and 4 directions, variations becomes 3. Integer
            // division can give a product that differs from the file count, which Run then
            // reports.
            if (variations == -1)
            {
                if (directions == -1)
                {
                    variations = paths.Length;
                    directions = 1;
                }
                else
                {
                    variations = paths.Length / directions;
                }
            }
            else if (directions == -1)
            {
                directions = paths.Length / variations;
            }

            // Output slot j of each direction takes input (j * 2 % variations) + j / (variations /
            // 2); for 4 variations the order is 0, 2, 1, 3, so even inputs fill the first half.
            // variations must be at least 2, or the division by variations / 2 throws.
            if (definition.GetBool("animation_offset_shape", false))
            {
                Sprite[] new_inputs = new Sprite[inputs.Length];
                for (int i = 0, i_n = 0; i < directions; i++)
                {
                    for (int j = 0; j < variations; j++)
                    {
                        new_inputs[i_n++] = inputs[(j * 2 % variations) + (j / (variations / 2)) + (i * variations)];
                    }
                }

                inputs = new_inputs;
            }
            else if (definition.GetBool("animation_offset_shadows", false))
            {
                Sprite[] new_inputs = new Sprite[inputs.Length];
                for (int i = 0, i_n = 0; i < directions; i++)
                {
                    for (int j = 0; j < variations; j++)
                    {
                        new_inputs[i_n++] = inputs[(j * 4 % variations) + (j / (variations / 4)) + (i * variations)];
                    }
                }

                inputs = new_inputs;
            }
            else if (definition.GetBool("arrange_variations", false))
            {
                Sprite[] new_inputs = new Sprite[inputs.Length];
                for (int i = 0, i_n = 0; i < directions; i++)
                {
                    for (int j = 0; j < variations; j++)
                    {

                        new_inputs[i_n++] = inputs[j * directions + i];
                    }
                }

                inputs = new_inputs;
            }
            else if (definition.GetBool("arrange_variations_shape", false))
            {
                Sprite[] new_inputs = new Sprite[inputs.Length];
                int _variations = variations / 2;
                for (int i = 0, i_n = 0; i < directions; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        for (int k = 0; k < _variations; k++)
                        {
                            new_inputs[i_n++] = inputs[k * directions * 2 + i * 2 + j];
                        }
                    }
                }

                inputs = new_inputs;
            }
            else if (definition.GetBool("arrange_variations_shadows", false))
            {
                Sprite[] new_inputs = new Sprite[inputs.Length];
                int _variations = variations / 4;
                for (int i = 0, i_n = 0; i < directions; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        for (int k = 0; k < _variations; k++)
                        {
                            new_inputs[i_n++] = inputs[k * directions * 4 + i * 4 + j];
                        }
                    }
                }

                inputs = new_inputs;
            }

            // If no pack key is given, the job uses the atlas packer.
            pack_type = (PackType)definition.GetEnum("pack", PackType.Atlas, typeof(PackType));
        }

        public void Run(ThreadWorkers workers)
        {
            if (!Loaded)
            {
                Console.WriteLine("Could not load " + name + ".");
                return;
            }

            // Catches counts that integer division or explicit settings made inconsistent with the
            // number of inputs.
            if (variations * directions != inputs.Length)
            {
                Console.WriteLine("Invalid variation or direction count on " + name + ".");
                return;
            }

            // A sprite whose load failed has a null texture and has already printed its message,
            // so the job stops without another one.
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i].Texture == null)
                {
                    return;
                }
            }

            Texture[] input_textures = new Texture[inputs.Length];
            for (int i = 0; i < inputs.Length; i++)
            {
                input_textures[i] = inputs[i].Texture;
            }

            switch (pack_type)
            {
                case PackType.Atlas:
                    packer = new AtlasPacker(input_textures);
                    break;

                case PackType.SpriteSheet:
                    packer = new SpriteSheeter(input_textures, definition);
                    break;
            }

            // The layout is generated first and the texture second; Save and SaveInfo read the
            // packer's result and Positions after both.
            packer.Generate();
            packer.GenerateTexture(workers);

            for (int i = 0; i < outputs.Length; i++)
            {
                try
                {
                    // The .stsi file is written only after its PNG has saved, and a failure for
                    // one output is printed before the loop moves on to the next.
                    packer.Save(outputs[i] + ".png", workers);
                    Console.WriteLine("Saved " + outputs[i] + ".png");

                    if (export_info)
                    {
                        SaveInfo(outputs[i] + ".stsi", outputs[i] + ".png");
                        Console.WriteLine("Saved " + outputs[i] + ".stsi");
                    }
                }
                catch (DirectoryNotFoundException)
                {
                    Console.WriteLine("Could not save " + outputs[i] + ", directory is invalid");
                }
                catch
                {
                    Console.WriteLine("Could not save " + outputs[i]);
                }
            }
        }

        private void SaveInfo(string path, string atlas_path)
        {
            // The field order defines the .stsi format: version 1, atlas path, variations,
            // directions, scale, then six values per input in the current input order.
            SavingStream stream = new SavingStream(16);
            stream += 1;

            // 1.X data
            stream += atlas_path;
            stream += variations;
            stream += directions;
            stream += scale;

            for (int i = 0; i < inputs.Length; i++)
            {
                stream += packer.Positions[i].X;
                stream += packer.Positions[i].Y;
                stream += inputs[i].Bounds.Width;
                stream += inputs[i].Bounds.Height;
                stream += inputs[i].Offset.X;
                stream += inputs[i].Offset.Y;
            }

            // Writing to a .temp file and then moving it into place replaces an existing .stsi
            // only after the new one is fully written.
            using (FileStream writer = File.Create(path + ".temp"))
            {
                stream.Write(writer);
            }

            if (File.Exists(path)) File.Delete(path);
            File.Move(path + ".temp", path);
        }
    }
}
