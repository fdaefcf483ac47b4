using System;

namespace Dalmemex.ZBUS.Helpers
{
    /// <summary>
    /// Вспомогательные методы освобождения ресурсов.
    /// </summary>
    internal static class DisposableUtility
    {
        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public static void Dispose<T>(ref T item)
            where T : class, IDisposable
        {
            if (item == null)
            {
                return;
            }

            item.Dispose();
            // The caller's reference is nulled, so a second Dispose call is a no-op.
            item = null;
        }
    }
}
