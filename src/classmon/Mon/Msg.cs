/*
 * Models items made of a name and a title, written by toword as "n:name~t:title~" and read back by
 * fromword. fromline reads several such words separated by '|'. Alike pairs a name with a mid
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace classmon.Mon
{
    public class Alike
    {
        public string name;
        public string mid;
        public Alike(string name, string mid)
        {
            this.name = name;
            this.mid = mid;
        }
    }

    // refer to as *M*_Anapp, not A*M*_pp
    public class Anapp
    {
        public string name;
        public string title;

        public Anapp()
        {
            this.name = "none";
            this.title = "none";
        }

        public Anapp(string x)
        {
            // Fields that x does not supply stay null, since this constructor sets no defaults
            // before parsing.
            Anapp.fromword(this, x);
        }

        public Anapp(Anapp x, string title)
        {
            // The name is copied by writing x out and parsing it back, and then the title is
            // overridden.
            Anapp.fromword(this, x.toword());
            this.title = title;
        }

        public Anapp(string name, string title)
        {
            this.name = name;
            this.title = title;
        }

        public bool match(Anapp b)
        {
            if (this.name != b.name) { return false; }
            // Only this object's title acts as a wildcard: a "*" here matches any title with the
            // same name, but a "*" in b matches only a "*" here.
            if (this.title == "*") { return true; }
            if (this.title != b.title) { return false; }
            return true;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", this.name, this.title);
        }

        public string toword()
        {
            return string.Format(
                "n:{0}~t:{1}~"
                , this.name, this.title
                );
        }

        public static bool contains(List<Anapp> list, Anapp b)
        {
            foreach (var a in list)
            {
                // Only names are compared, so an item counts as present whatever its title.
                if (a.name == b.name)
                    return true;
            }
            return false;
        }

        public static void fromword(Anapp f, string inbf)
        {
            // Splits on '~', CR and LF. Tokens shorter than 3 characters, such as a bare "n:", are
            // skipped, and a later token of the same kind overwrites an earlier one. For example,
            // "n:mail~t:inbox~" gives name "mail" and title "inbox". A value containing '~' or a
            // line break is split apart on reading.
            string[] words = inbf.Split("~\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (words.Count() < 1)
            {
                return; // sanity check;
            }
            foreach (string x in words)
            {
                if (x.Length < 3) continue;
                string value = x.Substring(2);
                if (x.StartsWith("n:"))
                {
                    f.name = value;
                }
                if (x.StartsWith("t:"))
                {
                    f.title = value;
                }
            }
        }

        public static List<Anapp> fromline(string inbf)
        {
            List<Anapp> l = new List<Anapp>();
            // Empty segments are dropped, so "a||b" yields two items.
            string[] a = inbf.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string x in a)
            {
                l.Add(new Anapp(x));
            }
            return l;
        }
    }
}
