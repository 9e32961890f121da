/*
 * Collects part-pruning observations and writes them to two files. Bank.Add merges each incoming
 * PruneItem into a single entry per type-and-root pair, filing the incoming name under Candidats
 * or Opponents. MakePrunerFile then writes a semicolon-separated log, plus a list of roots that
 * gathered at least one candidate and no opponent. Both files share a time-stamped prefix under
 * path.
 */
using System;
using System.Collections.Generic;

using System.IO;

namespace SuperFilter
{
    public class PruneItem
    {
        public string type = "", name = "", root = "";

        public List<string> Candidats = new List<string>();
        public List<string> Opponents = new List<string>();

        public PruneItem(string _type, string _root, string _name)
        {
            type = _type; root = _root; name = _name;
        }

        /// <summary>
        /// Copies type and root but leaves name empty; the source's name goes into one of the two
        /// lists instead.
        /// </summary>
        public PruneItem(PruneItem Raw, bool isCandidat)
        {
            type = Raw.type; root = Raw.root;
            Insert(Raw, isCandidat);
        }

        public void Insert(PruneItem Raw, bool isCandidat)
        {
            if (isCandidat)
            {
                Candidats.AddUnique(Raw.name);
            }
            else
            {
                Opponents.AddUnique(Raw.name);
            }
        }


        /// <summary>
        /// Matching ignores name, so items with the same type and root but different names merge
        /// into one entry.
        /// </summary>
        public bool Compare(PruneItem B)
        {
            if (type != B.type) return false;
            if (root != B.root) return false;

            return true;
        }
    }

    public class Bank
    {
        internal bool FullLog;
        internal string path;
        List<PruneItem> ALL = new List<PruneItem>();
        public void Add(PruneItem Raw, bool isCandidat)
        {

            // Backslashes become forward slashes so that roots written either way compare equal in
            // Compare.
            Raw.root = Raw.root.Replace('\\', '/');

            // Linear search; the first entry with the same type and root receives the name.
            PruneItem f = ALL.Find(x => x.Compare(Raw));

            if (f == null)
            {
                ALL.Add(new PruneItem(Raw, isCandidat));
                return;
            }
            else
            {
                f.Insert(Raw, isCandidat);
                return;
            }
        }
        /// <summary>
        /// For path "/x" and time string "T", this writes "/x/T.SuperFilter.log.csv" and then
        /// "/x/T.SuperFilter.prnl".
        /// </summary>
        public void MakePrunerFile()
        {
            String LogPath = path + "/" + Extensions.GetStringTime() + ".SuperFilter";

            Print(LogPath + ".log.csv");

            StreamWriter File = new StreamWriter(LogPath + ".prnl");
            foreach (PruneItem f in ALL)
            {
                // A root is listed only when something wanted it and nothing opposed it.
                if (f.Candidats.Count > 0 && f.Opponents.Count == 0)
                {
                    File.WriteLine(f.root);
                }
            }
            File.Close();
        }

        void Print(String FileName)
        {
            StreamWriter log = new StreamWriter(FileName);

            log.WriteLine("\r\n Logging started at:;" + Extensions.GetStringTime());

            foreach (PruneItem f in ALL)
            {
                // FullLog also writes entries that have only opponents.
                if (f.Candidats.Count > 0 || FullLog)
                {
                    // Record layout is "type;name;root;Candidats=,a,b;Opponents=,c". The name
                    // column is empty for entries made by the copying constructor.
                    String LogRecord = f.type + ";" + f.name + ";" + f.root + ";";

                    LogRecord += "Candidats=";
                    foreach (String p in f.Candidats)
                    {
                        LogRecord += "," + p;
                    }

                    LogRecord += ";Opponents=";
                    foreach (String p in f.Opponents)
                    {
                        LogRecord += "," + p;
                    }

                    log.WriteLine(LogRecord);
                }
            }

            log.Close();


        }


    }
}
