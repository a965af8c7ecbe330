/*
 * Loads a native right-leg gait-phase library from a folder, resolves its initialize and get_phase
 * exports and runs initialize once; each UpdatePhaseData call then passes six values to get_phase
 * and returns its integer result. InitializePhase must run before UpdatePhaseData so the function
 * pointers are set, and UnloadLibrary releases the library afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace Privivia.ObdeRex.Domain.Services.Calc;

[Serializable]
public class GaitPhaseRight {
    public string AppPath { get; set; }

    #region Unmanaged Functions
    /// <summary>
    /// The calling conventions must match the native exports: get_phase uses Cdecl and initialize
    /// uses StdCall.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int get_phase(double x, double y, double z, double xRad, double yRad, double zRad);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    delegate void initialize();

    private IntPtr _pDll;
    private IntPtr _pInitialize;
    private IntPtr _pGetPhase;
    #endregion

    public GaitPhaseRight() {
    }

    protected virtual string LibraryName => "Gph_Right.dll";

    public void InitializePhase(string path) {
        AppPath = path + "\\" + LibraryName;
        _pDll = NativeMethods.LoadLibrary(AppPath);
        _pInitialize = NativeMethods.GetProcAddress(this._pDll, "initialize");
        _pGetPhase = NativeMethods.GetProcAddress(this._pDll, "get_phase");
        ((initialize)Marshal.GetDelegateForFunctionPointer(_pInitialize, typeof(initialize)))();
    }


    public int UpdatePhaseData(object[] data) {
        double x = System.Convert.ToDouble(data[0]);
        double y = System.Convert.ToDouble(data[1]);
        double z = System.Convert.ToDouble(data[2]);
        double xRad = (double)data[3];
        double yRad = (double)data[4];
        double zRad = (double)data[5];
        return ((get_phase)Marshal.GetDelegateForFunctionPointer(_pGetPhase, typeof(get_phase)))(x, y, z, xRad, yRad, zRad);
    }

    public void UnloadLibrary() {
        _pInitialize = IntPtr.Zero;
        _pGetPhase = IntPtr.Zero;
        NativeMethods.FreeLibrary(_pDll);
    }

}
