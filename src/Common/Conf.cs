/*
 * Legacy settings are read from and written to conf.xml beside the executable through
 * XmlSerializer. The class is marked obsolete, and Conf2.Load reads it only to copy its values
 * into config.xml before deleting the old file. Load and Save share the path from Filename, and
 * both use UTF-8 without a byte-order mark.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Alvefen.MferViewer.Common
{
    [Obsolete(@"使用不可")]
    public class Conf
    {
        internal const int PatientNameMax = 60;
        internal const int PatientIdMax = 60;
        internal const int LoginIDMax = 60;

        #region 初期化
        // デフォルトのデータ保存先
        string _data_dir;
        /// <summary>
        /// Resolves to an AlvefenMferViewer folder under the user's Personal (Documents) folder and
        /// creates it on first read, so callers always get a directory that exists.
        /// </summary>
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
        internal static string Filename
        {
            get { return Path.Combine(AppDir, "conf.xml"); }
        }
        #endregion

        #region 外部設定項目

        public string AppTitle
        {
            get { return _app_title; }
            set { _app_title = value; }
        }
        string _app_title = "MferViewer";

        /// <summary>
        /// Stays null until first read, then caches DefaultDataDir. Because XmlSerializer reads
        /// this getter when saving, a saved file holds a concrete path even if none was ever set.
        /// </summary>
        public string DataDir
        {
            get
            {
                if ( _data_dir == null ) _data_dir = DefaultDataDir;
                return _data_dir;
            }
            set { _data_dir = value; }
        }

        public string URL { get; set; }
        public string LoginID { get; set; }
        public string LoginP
        {
            get { return _login_p; }
            set { _login_p = value; }
        }
        string _login_p = "";

        public string PdfDir
        {
            get { return _pdf_dir; }
            set { _pdf_dir = value; }
        }
        string _pdf_dir = "";
        #endregion

        #region Load Save
        public static Conf Load()
        {
            // A missing file yields default values instead of an error.
            if ( !File.Exists(Filename) ) return (new Conf());

            Conf ret = null;
            var serializer = new XmlSerializer(typeof(Conf));
            using ( var reader = new StreamReader(Filename, new System.Text.UTF8Encoding(false)) )
            {
                ret = serializer.Deserialize(reader) as Conf;
            }
            // A null result falls back to defaults instead of being returned.
            if ( ret == null ) ret = new Conf();
            return ret;
        }

        public void Save()
        {
            var filename = Filename;
            var serializer = new XmlSerializer(typeof(Conf));
            using ( var writer = new StreamWriter(filename, false, new System.Text.UTF8Encoding(false)) )
            {
                serializer.Serialize(writer, this);
            }
        }
        #endregion
    }
}
