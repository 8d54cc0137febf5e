using System.Drawing;

namespace Report1.Properties
{
    /// <summary>
    /// The program's images. Main is the generic meter picture, a blank placeholder here.
    /// </summary>
    internal static class Resources
    {
        internal static Image Main
        {
            get { return new Bitmap(48, 48); }
        }
    }
}
