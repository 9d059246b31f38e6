/*
 * Holds the current application settings, saved as config.xml next to the executable. The nested
 * general, server and external groups are written as child elements named after the General,
 * Server and External properties. Load first migrates a legacy conf.xml if one exists: it copies
 * its fields into the matching groups, saves config.xml and deletes conf.xml. Otherwise it creates
 * a default file when none exists, or deserializes the existing one. Save overwrites the whole
 * file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Alvefen.MferViewer.Common
{
    /// <summary>
    /// Stored in general.ImportSetting. Confirm is value 0, so a new or unset setting means
    /// Confirm.
    /// </summary>
    public enum ImportSetting
    {
        Confirm,
        Delete,
        Nothing
    }
    public class Conf2
    {
        internal const int PatientNameMax = 60;
        internal const int PatientIdMax = 60;
        internal const int LoginIDMax = 60;

        // appTitle
        public string AppTitle { get; set; } = "MferViewer";
        // デフォルトのデータ保存先
        string _data_dir;
        public string DataDir
        {
            get
            {
                if ( _data_dir == null ) _data_dir = DefaultDataDir;
                return _data_dir;
            }
            set { _data_dir = value; }
        }

        public general General { get; set; } = new general();

        #region 初期化
        public static Conf2 Load()
        {
            Conf2 ret = null;

            // The legacy values replace whatever config.xml held, because Save below overwrites
            // config.xml before conf.xml is deleted. Deleting conf.xml makes this migration run
            // only once.
            if ( File.Exists(Conf.Filename) )
            {
                var conf = Conf.Load();
                if ( conf != null )
                {
                    ret = new Conf2();
                    ret.AppTitle = conf.AppTitle;
                    ret.DataDir = conf.DataDir;
                    ret.Server.URL = conf.URL;
                    ret.Server.LoginID = conf.LoginID;
                    ret.Server.LoginP = conf.LoginP;
                    ret.External.OutputDir = conf.PdfDir;

                    ret.Save();

                    File.Delete(Conf.Filename);
                }
            }


            // After a migration config.xml exists, so this branch creates a default file only when
            // neither file was present.
            var filename = Filename;
            if ( !File.Exists(filename) )
            {
                ret = new Conf2();
                ret.Save();
                return ret;
            }

            // A freshly migrated object is returned as is, without re-reading the file just
            // written.
            if ( ret != null ) return ret;

            var serializer = new XmlSerializer(typeof(Conf2));
            using ( var reader = new StreamReader(filename, new System.Text.UTF8Encoding(false)) )
            {
                ret = serializer.Deserialize(reader) as Conf2;
            }
            if ( ret == null ) ret = new Conf2();
            return ret;
        }

        public void Save()
        {
            var filename = Filename;

            var serializer = new XmlSerializer(typeof(Conf2));
            using ( var writer = new StreamWriter(filename, false, new System.Text.UTF8Encoding(false)) )
            {
                serializer.Serialize(writer, this);
            }
        }

        //デフォルトのデータ保存先
        internal static string DefaultDataDir
        {
            get
            {
                var ret = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                ret = Path.Combine(ret, @"AlvefenMferViewer");
                if ( !Directory.Exists(ret) ) Directory.CreateDirectory(ret);
                return ret;
            }
        }

        //実行ファイルのパス
        internal static string AppDir
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        // client Filename
        static string Filename
        {
            // Same directory as the legacy conf.xml but a different name, so the two files can
            // exist side by side until migration.
            get { return Path.Combine(AppDir, "config.xml"); }
        }
        #endregion

        #region 外部設定項目

        public server Server { get; set; } = new server();

        public class general
        {
            public ImportSetting ImportSetting { get; set; }
        }

        public class server
        {
            public string URL { get; set; }
            public string LoginID { get; set; }
            public string LoginP { get; set; } = "";
        }

        public class external
        {
            public string OutputDir { get; set; } = "";

            //Rsbase導入対応
            public bool Rsbase { get; set; }
        }

        public external External { get; set; } = new external();
        #endregion
    }
}
