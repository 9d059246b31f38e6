/*
 * Per-recording metadata kept as inf.xml in the recording's own directory, next to one binary file
 * per channel. Load reads a single file and records its directory, and Save writes back into that
 * directory. LoadAll searches the configured data folder recursively for every inf.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Alvefen.MferViewer.Common;

namespace Alvefen.MferViewer.Data
{
    public class Inf
    {
        internal const string Filename = @"inf.xml";

        public int DataVersion
        {
            get { return _data_version; }
            set { _data_version = value; }
        }
        int _data_version = 1;

        public int ChCount { get; set; }
        public long Freq { get; set; }
        public string PatientName { get; set; }
        public string PatientID { get; set; }
        public DateTime LoadDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int HR { get; set; }
        public bool HREnabled { get; set; }
        public bool Sended
        {
            get { return _sended; }
            set { _sended = value; }
        }
        public string ExprotedPDFPath { get; set; } = "";



        bool _sended;
        string _dir;
        public string Dir
        {
            get { return _dir; }
            set { _dir = value; }
        }

        public Inf() { }

        internal static Inf Load(string filename)
        {
            Inf ret = null;
            var serializer = new XmlSerializer(typeof(Inf));
            using ( var reader = new StreamReader(filename, new UTF8Encoding(false)) )
            {
                ret = serializer.Deserialize(reader) as Inf;
            }
            // Replaces any serialized Dir with the folder the file was actually found in, so a
            // moved recording still finds its binary files and saves in place.
            ret._dir = Path.GetDirectoryName(filename);
            return ret;
        }

        internal void Save()
        {
            // Dir must already be set, either by Load or by whoever created the object.
            var filename = Path.Combine(_dir, Filename);
            var serializer = new XmlSerializer(typeof(Inf));
            using ( var writer = new StreamWriter(filename, false, new UTF8Encoding(false)) )
            {
                serializer.Serialize(writer, this);
            }
        }

        internal static List<Inf> LoadAll()
        {
            // Loading the settings here can also run the legacy migration or create config.xml.
            var dir = Conf2.Load().DataDir;
            var ret = new List<Inf>();
            if ( !Directory.Exists(dir) ) return ret;

            var list = Directory.GetFiles(dir, Filename, SearchOption.AllDirectories);
            foreach ( var filename in list )
            {
                var inf = Load(filename);
                if ( inf != null ) ret.Add(inf);
            }

            if ( ret.Count != 0 )
            {
                // Sorts by LoadDate, oldest first. OrderBy is stable, so entries with equal dates
                // keep the order the file search returned.
                ret = ret.OrderBy(a => a.LoadDate).ToList();
            }

            return ret;
        }

        internal Inf ReLoad()
        {
            // Returns a new instance read from disk; this object keeps its current values.
            return Load(Path.Combine(Dir, Filename));
        }

        internal string BinaryFileName(int ch)
        {
            // The channel number is zero-padded to two digits: channel 3 gives bin_03 and channel
            // 12 gives bin_12.
            return Path.Combine(Dir, @"bin" + "_" + ch.ToString(@"00"));
        }
    }
}
