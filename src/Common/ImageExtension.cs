using System.Drawing;

namespace Alvefen.MferViewer.Common
{
    static class ImageExtension
    {
        /// <summary>
        /// Returns the image under a translucent white overlay, shown while the pointer is over an
        /// image button.
        /// </summary>
        internal static Image CreateMask(this Image img)
        {
            var ret = new Bitmap(img);
            using (var g = Graphics.FromImage(ret))
            using (var b = new SolidBrush(Color.FromArgb(96, Color.White)))
            {
                g.FillRectangle(b, 0, 0, ret.Width, ret.Height);
            }
            return ret;
        }
    }
}
