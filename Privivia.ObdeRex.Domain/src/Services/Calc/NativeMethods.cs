/*
 * Declarations of the Windows kernel32 functions that load a native library, look up an exported
 * function by name and release it; the handle from LoadLibrary is what GetProcAddress and
 * FreeLibrary take.
 */
using System;
using System.Runtime.InteropServices;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    public static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }


}
