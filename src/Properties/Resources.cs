using System.Drawing;

namespace Renmenia.Properties
{
    // The tray icons, embedded from Resources\*.ico
    internal static class Resources
    {
        internal static Icon V2RayS => LoadIcon("V2RayS");

        internal static Icon V2RaySDisable => LoadIcon("V2RaySDisable");

        private static Icon LoadIcon(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Renmenia.Resources." + name + ".ico"))
            {
                return new Icon(stream);
            }
        }
    }
}
