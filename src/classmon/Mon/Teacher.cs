/*
 * Keeps a shared static list of teacher usernames and stores it in teachers.dat, one JSON object
 * per line. add and remove change only the list in memory, so save must run for a change to
 * persist; load appends what the file holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using FenneRo;

namespace classmon.Mon
{
    public class Teacher
    {
        public string username = "";
        /// <summary>
        /// None of the methods here lock this list.
        /// </summary>
        public static List<Teacher> list = new List<Teacher>();
        public Teacher()
        {
        }
        /// <summary>
        /// A serialization failure yields an empty string, which save writes as a blank line and
        /// load skips.
        /// </summary>
        public String tofile()
        {
            try
            {
                return JsonConvert.SerializeObject(this);
            }
            catch (Exception e)
            {
                clib.imsg("serializeing this Server object failed {0}", e.Message);
                return "";
            }
        }

        public static Teacher fromfile(string x)
        {
            return JsonConvert.DeserializeObject<Teacher>(x);
        }
        /// <summary>
        /// There is no duplicate check, so adding the same name twice gives two entries.
        /// </summary>
        public static void add(string x)
        {
            Teacher t = new Teacher();
            t.username = x;
            list.Add(t);
        }
        /// <summary>
        /// Removes only the first matching entry; the break is needed because changing a List
        /// during foreach makes the next step of the enumeration throw.
        /// </summary>
        public static void remove(string x)
        {
            foreach (Teacher t in list)
            {
                if (t.username != x) continue;
                list.Remove(t);
                break;
            }
        }
        /// <summary>
        /// Every entry is written and the file is rewritten each time; failures are logged, not
        /// thrown.
        /// </summary>
        public static void save()
        {
            string fname = clib.work("teachers.dat");
            clib.create_path_if(fname);
            try
            {
                using (TextWriter writer = new StreamWriter(fname))
                {
                    foreach (Teacher s in list)
                    {
                            writer.Write(s.tofile() + "\n");
                    }
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                clib.imsg("Swriting to file {0} failed {1} {2}", fname, e.Message, e.ToString());
            }
        }
        /// <summary>
        /// The list is not cleared first, so loading twice doubles the entries. A line that fails
        /// to parse stops the reading but keeps the lines read before it.
        /// </summary>
        public static void load()
        {
            string fname = clib.work("teachers.dat");
            TextReader reader;
            string line;
            try
            {

                reader = new StreamReader(fname);
                try
                {
                    while (true)
                    {
                        line = reader.ReadLine();
                        if (line == null)
                            break;
                        // A blank line, which a failed tofile() writes, holds no teacher.
                        if (line.Length == 0)
                            continue;
                        list.Add(fromfile(line));
                    }
                }
                catch (Exception e)
                {
                    clib.imsg("load failedza {0}", e.ToString());
                }
                reader.Close();
            }
            catch (Exception e)
            {
                clib.imsg("load failedb {0} {1}", fname, e.Message);
            }
        }

    }
}
