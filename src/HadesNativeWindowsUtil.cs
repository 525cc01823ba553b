using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Calls into the game's native Windows helper library. Where that library is not present (any
/// platform other than the Windows build) each call throws DllNotFoundException, which the
/// callers catch.
/// </summary>
public static class HadesNativeWindowsUtil
{
    private const string NativeLibrary = "HadesNativeWindowsUtil";

    /// <summary>
    /// Registers this executable as the handler of the game's deep-link URI scheme. On failure the
    /// reason is written into outputMsg (at most outputMsgCapacity characters); an empty buffer
    /// means success.
    /// </summary>
    [DllImport(NativeLibrary, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern void RegisterUriSchemeMtLinkHandler(StringBuilder outputMsg, int outputMsgCapacity);

    /// <summary>
    /// The native environment check that AppManager polls; true once it passes.
    /// </summary>
    [DllImport(NativeLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool CheckTheFluxCapacitor();
}
