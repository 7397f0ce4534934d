using System.Drawing;
using System.Resources;

namespace ZALVARIA.Properties
{
    // Typed access to Resources.resx and the embedded tray icon favicon_ot.ico (what Visual Studio's
    // Resources.Designer.cs gives).
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("ZALVARIA.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string InfoMsgUploadIsRunning
        {
            get { return ResourceManager.GetString("InfoMsgUploadIsRunning"); }
        }

        internal static Icon favicon_ot
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("ZALVARIA.Properties.favicon_ot.ico"))
                    return new Icon(stream);
            }
        }
    }
}
