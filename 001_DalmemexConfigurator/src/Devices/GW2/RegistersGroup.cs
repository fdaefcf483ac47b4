/*
 * One-byte packed record holding only a description byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.GW2
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RegistersGroup
    {
        public Byte Description;
    }
}
