/*
 * Turns a definition file into a DefValueArray tree in one pass over its characters. Text gathers
 * in token until a control character: = makes it a name and switches to value mode, where
 * everything up to the next ; becomes the value; { makes it the name of a new child collection;
 * and } returns to the parent. // skips the rest of the line, also inside a value. Errors name the
 * file and the line where the unfinished value or collection started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace STVisual.DefReader
{
    /// <summary>
    /// Reads definition files: name = value; pairs and named collections between { and }, with // comments
    /// </summary>
    public static class DefValueParser
    {
        public static DefValueArray Get(string path)
        {
            string text = File.ReadAllText(path);
            DefValueArray root = new DefValueArray();
            DefValueArray current = root;
            Stack<int> open_lines = new Stack<int>();
            StringBuilder token = new StringBuilder();
            string name = null;
            int line = 1, value_line = 0;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Stops before the newline so that it is still counted below.
                if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
                {
                    while (i + 1 < text.Length && text[i + 1] != '\n') i++;
                    continue;
                }

                if (c == '\n') line++;

                // In value mode, {, } and = are plain characters of the value, and newlines are
                // kept until Trim.
                if (name != null)
                {
                    if (c == ';')
                    {
                        current.SetValue(name, token.ToString().Trim());
                        name = null;
                        token.Clear();
                    }
                    else
                    {
                        token.Append(c);
                    }
                    continue;
                }

                switch (c)
                {
                    case '=':
                        // The name is the text since the last ;, { or }, so "\n  title " gives
                        // "title".
                        name = token.ToString().Trim();
                        value_line = line;
                        token.Clear();
                        break;
                    case '{':
                        current = new DefValueArray(token.ToString().Trim(), current);
                        // Keeps the line of each open {, so one that never closes can be reported
                        // where it starts.
                        open_lines.Push(line);
                        token.Clear();
                        break;
                    case '}':
                        if (current == root)
                        {
                            throw new Exception(path + " line " + line + ": } closes but nothing is open.");
                        }
                        current = current.Parent;
                        open_lines.Pop();
                        token.Clear();
                        break;
                    default:
                        token.Append(c);
                        break;
                }
            }

            if (name != null)
            {
                throw new Exception(path + " line " + value_line + ": value of " + name + " has no ;.");
            }

            if (current != root)
            {
                throw new Exception(path + " line " + open_lines.Peek() + ": { of " + current.Name + " does not close.");
            }

            return root;
        }
    }
}
