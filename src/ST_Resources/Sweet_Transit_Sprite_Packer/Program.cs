/*
 * Command-line entry point: loads an optional settings file from the executable's directory and
 * passes each argument, with those settings and one shared worker pool, to
 * MainOperations.RunBasedOnPath. It then stops the workers and waits for a key press before
 * exiting.
 */
using STVisual.DefReader;
using STVisual.IO;
using STVisual.Threading;
using STVisual.Utility;

using System;
using System.IO;

namespace STSpritePacker
{
    internal class Program
    {
        static void Main(string[] args)
        {


            DefValueArray local_settings = new DefValueArray();
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\settings"))
            {
                local_settings = DefValueParser.Get(AppDomain.CurrentDomain.BaseDirectory + "\\settings");
            }

            ThreadWorkers workers = new ThreadWorkers(-1);
            for (int i = 0; i < args.Length; i++)
            {
                MainOperations.RunBasedOnPath(args[i], local_settings, workers);
            }
            workers.Kill();

            Console.WriteLine("Done");
            Console.ReadKey();
        }
    }
}
