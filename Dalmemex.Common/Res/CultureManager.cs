using System.Globalization;

namespace Dalmemex.Common.Res
{
    public class CultureManager
    {
        public static CultureManager Instance { get; } = new CultureManager();

        private CultureManager()
        {
        }

        /// <summary>
        /// Culture the UI texts are looked up in: the thread's UI culture.
        /// </summary>
        public CultureInfo UICulture => CultureInfo.CurrentUICulture;
    }
}
