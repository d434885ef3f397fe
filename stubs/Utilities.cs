// Stand-in for the host's Utilities library.
using System.Globalization;
using System.Threading;

namespace Utilities
{
    public static class UtilitiesHelper
    {
        /// <summary>
        /// Sets the current thread's culture and UI culture to the invariant culture.
        /// </summary>
        public static void SetCurrentCulture()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }
    }
}
