using System.Drawing;

namespace com.dormetro.IS02.Properties
{
    /// <summary>
    /// The program's embedded resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The tray icon, read from Resources\IS_02.ico (a blank placeholder).
        /// </summary>
        internal static Icon IS_02
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("com.dormetro.IS02.Resources.IS_02.ico")); }
        }
    }
}
