/*
 * Declares, for COM interop, the OLE message filter interface with its three callbacks and the
 * INTERFACEINFO structure its incoming-call callback receives, so managed code can implement a
 * filter for calls that Office rejects or keeps pending.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace PrineLia
{
    /// <summary>
    /// Interop COM, not native .NET... special filter for pending calls on MS Office.
    /// </summary>
    [ComImport()]
    [Guid("00000016-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComConversionLoss()]
    public interface IMessageFilter
    {
        /// <summary>
        /// PreserveSig hands each int result to COM unchanged instead of turning failure codes into
        /// exceptions.
        /// </summary>
        [PreserveSig]
        int HandleInComingCall([In] uint dwCallType, [In] System.IntPtr htaskCaller,
            [In] uint dwTickCount, [In, MarshalAs(UnmanagedType.LPArray)] INTERFACEINFO[] lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall([In] 
            System.IntPtr htaskCallee, [In] uint dwTickCount, [In] uint dwRejectType);

        [PreserveSig]
        int MessagePending([In] 
            System.IntPtr htaskCallee, [In] uint dwTickCount, [In] uint dwPendingType);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct INTERFACEINFO
    {
        [MarshalAs(UnmanagedType.IUnknown)]
        public object punk;
        public System.Guid iid;
        public ushort wMethod;
    }
}
