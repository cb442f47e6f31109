/*
 * Builds and maintains schema.ini entries that describe delimited text files as all-text columns
 * named from each file's header row. GetSchema produces the section lines from GetFields.
 * CreateSchema writes them into schema.ini in the same folder and replaces any existing section
 * for that file. getDelimiter reads the delimiter back from that section. Paths are joined with a
 * backslash, so path is expected to be a folder without a trailing separator.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TWS_Constants
{
    public class CsvSchema
    {
        public static string[] GetSchema(string path, string filename, string delimiter)
        {
            string file = path + @"\" + filename;

            List<string> result = new List<string>();

            // Add a section header in the schema.ini
            result.Add("[" + Path.GetFileName(file) + "]");
            result.Add("ColNameHeader=True");
            result.Add("Format=Delimited(" + delimiter + ")");
            result.Add("MaxScanRows=70");
            result.Add("CharacterSet=OEM");

            // Extract the first row headers
            string[] fields = GetFields(path, filename, delimiter);

            for (int x = 0; x < fields.Length; x++)
            {
                // Each header becomes a numbered column with its quotes stripped, e.g. header
                // "Name" at index 0 gives Col1="Name" Char Width 255.
                result.Add("Col" + (x + 1).ToString() + "=\"" + fields[x].Replace("\"", "") + "\" Char Width 255");
            }

            return result.ToArray();
        }

        // Extract headers from a CSV file.
        public static string[] GetFields(string path, string filename, string delimiter)
        {
            string file = path + @"\" + filename;
            List<string> result = new List<string>();

            string headerLine = string.Empty;

            // Read first line
            using (StreamReader sr = new StreamReader(file))
            {
                // An empty file leaves headerLine null, so the Split below throws.
                headerLine = sr.ReadLine();
            }

            // Every character of delimiter acts as a separator, so ";," splits on either
            // semicolons or commas.
            string[] columns = headerLine.Split(delimiter.ToCharArray());

            for (int x = 0; x < columns.Length; x++)
            {
                result.Add(columns[x].Replace("\"", ""));
            }

            return result.ToArray();
        }

        public static string getDelimiter(string path, string filename)
        {
            string file = path + @"\schema.ini";

            if (File.Exists(file))
            {
                List<string> result = new List<string>();

                using (StreamReader sr = new StreamReader(file))
                {
                    bool collect = false;
                    while (sr.Peek() >= 0)
                    {
                        string line = sr.ReadLine();
                        // The section match ignores case and includes the header line itself;
                        // collecting stops at the next line that starts with "[".
                        if (line.ToLower() == "[" + filename.ToLower() + "]")
                            collect = true;
                        else
                            if (line.StartsWith("["))
                                collect = false;

                        if (collect)
                            result.Add(line);
                    }
                }

                foreach (string line in result)
                {
                    // The key match is case-sensitive, so a line such as "format=..." is not
                    // recognised.
                    if (line.StartsWith("Format"))
                    {
                        string[] parts = line.Split('=');
                        // "Delimited(" is 10 characters long, so index 10 is the first character
                        // inside the parentheses, e.g. Delimited(;) gives ";".
                        if (parts[1].StartsWith("Delimited"))
                        {
                            // returns the character between the parentheses
                            return parts[1].Substring(10, 1);
                        }
                    }
                }
            }

            // Null means there is no schema.ini, no section for the file, or no Delimited format
            // line in that section.
            return null; // default value
        }

        // Create or update the schema.ini file.
        public static void CreateSchema(string path, string filename, string[] result)
        {
            string file = path + @"\schema.ini";


            // A new file receives the given lines as they are.
            if (!File.Exists(file))
            {
                using (StreamWriter sw = new StreamWriter(file))
                {
                    foreach (string line in result)
                        sw.WriteLine(line);
                }
            }
            else
            {
                List<string> buff = new List<string>();

                using (StreamReader sr = new StreamReader(file))
                {
                    while (sr.Peek() >= 0)
                    {
                        buff.Add(sr.ReadLine());
                    }
                }

                // start and end mark the section's lines as a half-open range; with no matching
                // section both stay 0 and nothing is removed.
                bool record = false;
                int i = 0;
                int start = 0;
                int end = 0;

                foreach (string line in buff)
                {

                    if (record)
                    {
                        if (line.StartsWith("["))
                        {
                            end = i;
                            record = false;
                        }
                    }

                    // This check comes after the end test, so the header of the wanted section
                    // opens a new range instead of closing one.
                    if (line.ToLower() == "[" + filename.ToLower() + "]")
                    {
                        record = true;
                        start = i;
                    }

                    i += 1;
                    // A section that runs to the last line ends at buff.Count; e.g. lines [a.csv],
                    // x, [b.csv], y with filename b.csv give start 2 and end 4.
                    if ((buff.Count == i) && record)
                        end = i;

                }

                for (int x = start; x < end; x++)
                {
                    // Removing at start repeatedly works because each removal shifts the next line
                    // of the section down to that index.
                    buff.RemoveAt(start);
                }

                // The new section is appended at the end, so a replaced section moves after all
                // the others.
                buff.AddRange(result);

                // save the new schema.ini file
                using (StreamWriter sw = new StreamWriter(file))
                {
                    foreach (string line in buff)
                    {
                        sw.WriteLine(line);
                    }
                }
            }



        }
    }
}
