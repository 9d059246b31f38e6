/*
 * Each property opens a new stream and builds a new object from it on every access, by exact
 * resource name. GetManifestResourceStream returns null for a name the assembly does not embed,
 * and the Icon and Image constructors then fail.
 */
using System.Drawing;
using System.Reflection;

namespace Alvefen.MferViewer.Properties
{
    /// <summary>
    /// The program's art, embedded from Resources/ (blank placeholders).
    /// </summary>
    static class Resources
    {
        internal static Icon ico_main { get { return new Icon(Stream("ico_main.ico")); } }
        internal static Image ico_dataload { get { return Image.FromStream(Stream("ico_dataload.png")); } }
        internal static Image ico_list { get { return Image.FromStream(Stream("ico_list.png")); } }
        internal static Image ico_print { get { return Image.FromStream(Stream("ico_print.png")); } }
        internal static Image ico_settings { get { return Image.FromStream(Stream("ico_settings.png")); } }

        static System.IO.Stream Stream(string name)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        }
    }
}
