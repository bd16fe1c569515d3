/*
 * Turns a definition's raw path strings into concrete file paths. A path that starts with a double
 * backslash is made relative to the working directory and its .. segments are resolved. Each
 * <name> marker is replaced with a value from the settings, and a trailing numeric range such as
 * 01|12 turns one entry into one path per number. GetPaths trims each entry and passes it to
 * GetSubPaths, which calls GetLocalPath, which calls InsertVariables; the results are joined in
 * input order.
 */
using STVisual.DefReader;
using STVisual.Utility;

using System;

namespace STSpritePacker
{
    /// <summary>
    /// Parses path, to insert variable. 
    /// Currently only used for settings as variables.
    /// </summary>
    internal class PathParser
    {
        /// <summary>
        /// Gets absolute path, from relative path from defintion in working_path
        /// </summary>
        public static string[] GetPaths(string[] paths, string working_path, DefValueArray definition)
        {
            var result = new GrowArray<string>(8);
            for (int i = 0; i < paths.Length; i++)
            {
                string[] new_paths = GetSubPaths(paths[i].TrimStart(), working_path, definition);
                for (int j = 0; j < new_paths.Length; j++)
                {
                    result.Add(new_paths[j]);
                }
            }

            return result.ToArray();
        }

        private static string GetLocalPath(string path, string working_path, DefValueArray definition)
        {
            if (path.StartsWith("\\\\"))
            {
                // Every double backslash in the path is replaced, not only the leading one. With
                // working path C:\w, the path \\..\x.png becomes C:\w\..\x.png, and the loop below
                // drops w and .. to give C:\x.png.
                String[] sub_paths = path.Replace("\\\\", working_path + "\\").Split('\\');
                path = "";
                // Each .. drops the closest directory before it that is not dropped yet, by marking it .. too
                int stop_undo = 0;
                for (int i = sub_paths.Length - 1; i >= 0; i--)
                {
                    if (sub_paths[i] == "..") stop_undo++;
                    else if (stop_undo > 0)
                    {
                        sub_paths[i] = "..";
                        stop_undo--;
                    }
                }

                // Joins the remaining segments with single backslashes, skipping every segment
                // marked as .. above.
                for (int i = 0; i < sub_paths.Length; i++)
                {
                    if (sub_paths[i] != "..")
                    {
                        path += sub_paths[i];
                        if (i < sub_paths.Length - 1) path += "\\";
                    }
                }
            }

            path = InsertVariables(path, definition);

            return path;
        }

        private static string InsertVariables(string path, DefValueArray definition)
        {
            // index is one past the open '<' while a name is being read, or -1 outside one; a '<'
            // that is never closed by the end of the path is left in place without error.
            int index = -1;

            string newPath = path;
            for (int i = 0; i < path.Length; i++)
            {
                switch (path[i])
                {
                    case '<':
                        if (index != -1)
                        {
                            throw new Exception("< does not close. Variables should be used like this <name>.");
                        }
                        index = i + 1;
                        break;
                    case '>':
                        {
                            if (index == -1)
                            {
                                throw new Exception("> closes but does not start. Variables should be used like this <name>.");
                            }

                            string key = path.Substring(index, i - index);
                            string value = definition.GetString(key, null);
                            // An unknown name throws rather than leaving the marker in the path,
                            // and every copy of the same marker is replaced at once.
                            if (value == null)
                            {
                                throw new Exception(key + " variable was not found.");
                            }

                            // Insert value into the string, replacing <name> with value
                            newPath = newPath.Replace("<" + key + ">", value);
                            index = -1;
                        }
                        break;
                }
            }

            return newPath;
        }

        private static string[] GetSubPaths(string path, string working_path, DefValueArray definition)
        {
            var paths = new GrowArray<string>(1);
            path = GetLocalPath(path, working_path, definition);

            int start = -1;
            int separator = 0;
            int end = 0;
            // Scans backwards for the last run of digits and '|' that comes before any other
            // character; since i > 0, the first character is never examined. For walk_01|12.png,
            // start ends on 0, separator on '|' and end on 2, so old_value is 01|12.
            for (int i = path.Length - 1; i > 0; i--)
            {
                if (char.IsDigit(path[i]))
                {
                    start = i;
                    end = Math.Max(end, i);
                }
                else if (path[i] == '|' && start != -1)
                {
                    separator = i;
                }
                else if (start != -1)
                {
                    break;
                }
            }

            // With no digits, or no '|' inside the run, the path is returned unchanged as a single
            // entry.
            if (start == -1 || separator == 0)
            {
                paths.Add(path);
            }
            else
            {
                string old_value = path.Substring(start, end - start + 1);
                int first_number = EquationParser.GetInt(path.Substring(start, separator - start));
                int last_number = EquationParser.GetInt(path.Substring(separator + 1, end - separator));

                // Numbers are zero-padded to the width of the first number, so 01|12 yields
                // walk_01.png through walk_12.png; a range whose first number is larger than its
                // last yields no paths.
                int padding = separator - start;

                for (; first_number <= last_number; first_number++)
                {
                    paths.Add(path.Replace(old_value, first_number.ToString().PadLeft(padding, '0')));
                }
            }

            return paths.ToArray();
        }
    }
}
