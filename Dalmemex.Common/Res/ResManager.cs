using System.Globalization;
using System.Resources;

namespace Dalmemex.Common.Res
{
    /// <summary>
    /// Localized strings of the configurator, kept in Res/Strings.resx (the neutral texts are
    /// Russian).
    /// </summary>
    public class ResManager
    {
        private readonly ResourceManager resourceManager =
            new ResourceManager("Dalmemex.Common.Res.Strings", typeof(ResManager).Assembly);

        public static ResManager Instance { get; } = new ResManager();

        private ResManager()
        {
        }

        public string GetResourceString(string key)
        {
            return resourceManager.GetString(key);
        }

        public string GetResourceString(string key, CultureInfo culture)
        {
            return resourceManager.GetString(key, culture);
        }
    }
}
