/*
 * Reads a heart-rate value out of a recording's file name by splitting it into pieces, and stores
 * these splitting rules as XML files in a folder under the application directory. GetList returns
 * the two built-in rules first, then the rules read from each file in that folder. SetFileInfo
 * applies a rule to an Inf: it splits the file name, without its extension, at Splitter and parses
 * the HRIndex-th piece. XmlSerializer saves and loads rules through the public properties.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Alvefen.MferViewer.Common;

namespace Alvefen.MferViewer.Data
{
    public class FileNameRule
    {
        internal const string NAME_DEFAULT = "デフォルト";
        internal const string NAME_EP501 = "EP501";

        private string _name = "";
        private char _splitter = '_';
        /// <summary>
        /// HRIndex counts pieces from 1, so GetHR subtracts one to index the split array.
        /// </summary>
        private int _hr_index = 4;
        private bool _hr_enabled = false;

        /// <summary>
        /// The folder is created on first access, so GetList and GetFilenameWithPath can assume it
        /// exists.
        /// </summary>
        internal static string Dir
        {
            get
            {
                var dir = Path.Combine(Conf2.AppDir, "FileNameRules");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                return dir;
            }
        }

        internal static string GetFilenameWithPath(string name)
        {
            return Path.Combine(Dir, name);
        }


        internal static List<FileNameRule> GetList()
        {
            var list = new List<FileNameRule>();
            // デフォルト
            list.Add(GetDefault());
            list.Add(GetEP501());

            // Deserialize exceptions are not caught here, so one file that XmlSerializer cannot
            // read stops the listing. A null result is dropped.
            foreach (var filename in Directory.GetFiles(Dir))
            {
                var f = Deserialize(filename);
                if (f != null)
                    list.Add(f);
            }

            return list;
        }

        /// <summary>
        /// ファイルに保存
        /// </summary>
        /// <param name="filename"></param>
        public void Serialize(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(FileNameRule));

            // File.Create truncates an existing file, so saving under the same name replaces that
            // rule.
            using (FileStream stream = File.Create(filename))
            {
                serializer.Serialize(stream, this);
            }
        }
        /// <summary>
        /// ファイルから読み込み
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static FileNameRule Deserialize(string filename)
        {
            FileNameRule prop = null;

            using (FileStream stream = File.OpenRead(filename))
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                var serializer = new XmlSerializer(typeof(FileNameRule));

                // XmlSerializer builds the object with the parameterless constructor. Elements
                // missing from the file keep the field defaults: splitter '_', index 4, disabled.
                prop = serializer.Deserialize(reader) as FileNameRule;
            }

            return prop;
        }

        internal static FileNameRule GetDefault()
        {
            return new FileNameRule
            {
                HREnabled = false,
                HRIndex = 1,
                Splitter = '_',
                RuleName = NAME_DEFAULT
            };
        }
        internal static FileNameRule GetEP501()
        {
            return new FileNameRule
            {
                HREnabled = true,
                HRIndex = 4,
                Splitter = '_',
                RuleName = NAME_EP501
            };
        }

        public string RuleName
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool HREnabled
        {
            get { return _hr_enabled; }
            set { _hr_enabled = value; }
        }

        public char Splitter
        {
            get { return _splitter; }
            set { _splitter = value; }
        }

        public int HRIndex
        {
            get { return _hr_index; }
            set { _hr_index = value; }
        }

        /// <summary>
        /// Example: "A_B_C_72.mfer" with splitter '_' and index 4 splits into four pieces, and
        /// piece 3 is "72", so hr = 72. "72.6" parses as a decimal and is truncated to 72. Too few
        /// pieces or non-numeric text leave hr at 0 and hr_enabled false.
        /// </summary>
        internal void GetHR(string filename, out int hr, out bool hr_enabled)
        {
            hr = 0;
            hr_enabled = false;

            if (!_hr_enabled)
                return;

            decimal work_hr;

            int search = _hr_index - 1;
            string[] sp = Path.GetFileNameWithoutExtension(filename).Split(_splitter);

            if (sp.Length <= search)
                return;

            if (!decimal.TryParse(sp[search], out work_hr))
                return;

            hr = (int)work_hr;
            hr_enabled = true;
        }

        internal void GetHR(string filename, Inf inf)
        {
            int hr = 0;
            bool hr_enabled = false;
            GetHR(filename, out hr, out hr_enabled);
            inf.HR = hr;
            inf.HREnabled = hr_enabled;
        }
        /// <summary>
        /// HREnabled is copied first. When it is enabled, GetHR overwrites it with whether parsing
        /// worked, so a name without a usable number ends with HREnabled false and HR 0. When it is
        /// disabled, inf.HR is left as it was.
        /// </summary>
        internal void SetFileInfo(Inf inf, string filename)
        {
            inf.HREnabled = _hr_enabled;

            if (_hr_enabled)
            {
                GetHR(filename, inf);
            }
        }
    }
}
