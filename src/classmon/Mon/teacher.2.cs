/*
 * Keeps a static list of teacher usernames and persists it to teachers.dat as one JSON object per
 * line. add and remove change only the list in memory, so save must follow to keep a change. load
 * appends the file's entries to whatever the list already holds. Unlike Server, the list is used
 * without locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FenneRo;
using Newtonsoft.Json;

namespace classmon.Mon
{
    public class Teacher
    {
        public string username = string.Empty;

        public Teacher()
        {
        }

        public static List<Teacher> list = new List<Teacher>();

        /// <summary>
        /// Serializes the single username field to JSON and returns an empty string on failure.
        /// </summary>
        public string tofile()
        {
            string res;
            try
            {
                res = JsonConvert.SerializeObject(this);
            }
            catch (Exception e)
            {
                clib.imsg("serializeing this Server object failed {0}", e.Message);
                res = string.Empty;
            }
            return res;
        }

        /// <summary>
        /// A blank line from a failed tofile() deserializes to null, so load() skips blank lines.
        /// </summary>
        public static Teacher fromfile(string x)
        {
            Teacher res = JsonConvert.DeserializeObject<Teacher>(x);

            return res;
        }

        /// <summary>
        /// Appends without looking for an existing entry of the same name, so duplicates are
        /// possible.
        /// </summary>
        public static void add(string x)
        {
            Teacher t = new Teacher();
            t.username = x;
            list.Add(t);
        }

        /// <summary>
        /// Removes only the first entry with a matching username and does nothing when none
        /// matches.
        /// </summary>
        public static void remove(string x)
        {
            foreach (Teacher y in list)
            {
                if (y.username != x)
                    continue;

                // The break is required: continuing the foreach after Remove would throw, since
                // the list changed during enumeration.
                list.Remove(y);
                break;
            }
        }

        /// <summary>
        /// Rewrites the whole file from the list; on an exception the writer is closed and the
        /// file may be only partly written.
        /// </summary>
        public static void save()
        {
            string path = clib.work("teachers.dat");

            clib.create_path_if(path);
            try
            {
                using (TextWriter writer = new StreamWriter(path))
                {
                    foreach (var y in list)
                    {
                        writer.Write(y.tofile() + "\n");
                    }
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                clib.imsg("Swriting to file {0} failed {1} {2}", path, ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Adds each non-blank line without clearing the list first; a bad line ends the read and
        /// keeps earlier entries, and a missing file is only logged.
        /// </summary>
        public static void load()
        {
            string path = clib.work("teachers.dat");

            try
            {
                TextReader reader = new StreamReader(path);
                try
                {
                    while (true)
                    {
                        string x = reader.ReadLine();
                        if (x == null)
                            break;
                        if (x.Length == 0)
                            continue;
                        list.Add(fromfile(x));
                    }
                }
                catch (Exception e)
                {
                    clib.imsg("load failedza {0}", e.ToString());
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                clib.imsg("load failedb {0} {1}", path, ex.Message);

            }
        }
    }

}
