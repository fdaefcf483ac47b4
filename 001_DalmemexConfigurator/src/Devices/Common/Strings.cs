namespace Dalmemex.Configurator.Devices.Common
{
    /// <summary>
    /// Titles of the module option trees (stands in for a resource designer class).
    /// </summary>
    internal static class Strings
    {
        public static string General { get { return "Общие"; } }

        public static string ChannelsTADIO { get { return "Каналы ВВ"; } }

        public static string Diagnosis { get { return "Диагностика"; } }

        public static string Operations { get { return "Функции"; } }
    }
}
