using System.Drawing;

namespace PrineBex.Properties
{
    internal static class Resources
    {
        // Brirarel.ico is a blank placeholder for the product's tray icon.
        internal static Icon Brirarel => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("PrineBex.Properties.Brirarel.ico"));
    }
}
