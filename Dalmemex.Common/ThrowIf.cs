/*
 * Guard helper that throws ArgumentNullException, naming the parameter, when a value is null.
 */
using System;

namespace Dalmemex.Common
{
    public static class ThrowIf
    {
        public static class Argument
        {
            public static void IsNull(object value, string paramName)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(paramName);
                }
            }
        }
    }
}
