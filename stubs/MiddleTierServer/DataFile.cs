// Stand-in for the Middle Tier Application Server's database: the store kept in one XML file (plain replacement, see README).
using System;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.Xpo.DB;

namespace MiddleTierServer
{
    // The data file holds the whole store; each saved change is also appended to "<file>.journal" at once (read back on
    // load), and the whole store is written again after every 200 changes and at start, which empties the journal.
    public sealed class DataFile
    {
        int pending;

        public DataFile(InMemoryDataStore store, string path)
        {
            Store = store;
            Path = System.IO.Path.GetFullPath(path);
        }

        public InMemoryDataStore Store { get; }
        public string Path { get; }
        string Journal => Path + ".journal";

        public void Load()
        {
            if (File.Exists(Path)) Store.LoadFromFile(Path);
            if (File.Exists(Journal))
                foreach (var line in File.ReadAllLines(Journal).Where(l => l.Length > 0))
                    Store.ApplyChanges(Encoding.UTF8.GetString(Convert.FromBase64String(line)));
        }

        public void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            Store.SaveToFile(Path);
            File.Delete(Journal);
            pending = 0;
        }

        public void Apply(string changesXml)
        {
            Store.ApplyChanges(changesXml);
            File.AppendAllText(Journal, Convert.ToBase64String(Encoding.UTF8.GetBytes(changesXml)) + "\n");
            if (++pending >= 200) Save();
        }
    }
}
