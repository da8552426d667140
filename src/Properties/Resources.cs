using System.Drawing;

namespace Larper64.Properties
{
    /// <summary>
    /// The program's embedded resources. n64.ico is a blank placeholder for the window icon.
    /// </summary>
    internal static class Resources
    {
        internal static Icon n64
        {
            get
            {
                return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("Larper64.Properties.n64.ico"));
            }
        }
    }
}
