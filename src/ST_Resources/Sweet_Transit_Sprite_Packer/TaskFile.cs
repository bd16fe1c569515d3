/*
 * Loads one task file and runs each sprite definition in it. The constructor parses the file and
 * finishes loading it with the local settings. It then builds a SpriteDefinition for each child,
 * each of which queues its sprite loads, and flushes the worker queue. Run then packs and saves
 * the definitions in file order.
 */
using STSpritePacker.Sprites;

using STVisual.DefReader;
using STVisual.IO;
using STVisual.Threading;
using STVisual.Utility;

using System.IO;

namespace STSpritePacker
{
    public class TaskFile
    {
        SpriteDefinition[] sprite_definitions;

        public TaskFile(string file, DefValueArray local_settings, ThreadWorkers workers)
        {
            DefValueArray definition = DefValueParser.Get(file);
            definition.FinishLoading(new GrowArray<DefValueArray>(new DefValueArray[] { local_settings }));
            string working_path = Path.GetDirectoryName(file);

            sprite_definitions = new SpriteDefinition[definition.Children.Count];
            for (int i = 0; i < definition.Children.Count; i++)
            {
                sprite_definitions[i] = new SpriteDefinition(definition.Children[i], working_path, local_settings, workers);
            }
            workers.tasks.Flush(true);
        }

        public void Run(ThreadWorkers workers)
        {
            for (int i = 0; i < sprite_definitions.Length; i++)
            {
                sprite_definitions[i].Run(workers);
            }
        }
    }
}
