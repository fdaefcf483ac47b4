/*
 * Packed layout for application status data; AppID takes 61 bytes: 1 + 4 + 16 + 16 + 4, then five
 * 4-byte counters.
 */
using System.Runtime.InteropServices;

namespace Dalmemex.Configurator.Devices.CPU2.ViewModels
{
    /// <summary>
    /// Backed by byte, so a value cast to byte fits the AppState field; Init, Run and Stop take 1,
    /// 2 and 3.
    /// </summary>
    public enum ApplicationState : byte
    {
        None = 0,
        Init,
        Run,
        Stop
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AppID
    {
        public byte        AppState;
        public uint        AppSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[]      AppName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[]      KernelVer;
        public uint        AppVersion;

        public uint        CountBoo;
        public uint        CountAna;
        public uint        CountTmr;
        public uint        CountMsg;
        public uint        DataSize;
    }
}
