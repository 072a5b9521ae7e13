/*
 * Declares the COM IMessageFilter interface and a class that answers COM's calls about incoming,
 * rejected and pending calls with fixed codes. CoRegisterMessageFilter is the ole32 function that
 * installs such a filter for the calling thread.
 */
using System;
using System.Runtime.InteropServices;

namespace Utilities
{
    /// <summary>
    /// Mirrors the native INTERFACEINFO layout, so the field order and types must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct INTERFACEINFO
    {
        [MarshalAs(UnmanagedType.IUnknown)]
        public Object punk;
        public Guid iid;
        public UInt16 wMethod;
    }

    [ComImport, Guid("00000016-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComConversionLoss()]
    public interface IMessageFilter
    {
        [PreserveSig]
        int HandleInComingCall(
            [In]UInt32 dwCallType,
            [In]IntPtr htaskCaller,
            [In]UInt32 dwTickCount,
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]
        INTERFACEINFO[] lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(
            [In]IntPtr htaskCallee,
            [In]UInt32 dwTickCount,
            [In]UInt32 dwRejectType);

        [PreserveSig]
        int MessagePending(
            [In]IntPtr htaskCallee,
            [In]UInt32 dwTickCount,
            [In]UInt32 dwPendingType);
    }

    public class MessageFilter : IMessageFilter
    {
        IMessageFilter oldMessageFilter;
        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(
            IMessageFilter lpMessageFilter,
            out IMessageFilter lplpMessageFilter);

        #region IMessageFilter Members

        public int HandleInComingCall(
          uint dwCallType,
          IntPtr htaskCaller,
          uint dwTickCount,
          INTERFACEINFO[] lpInterfaceInfo)
        {
            // 0 tells COM that the incoming call is handled.
            return 0;
        }

        public int RetryRejectedCall(
            IntPtr htaskCallee,
            uint dwTickCount,
            uint dwRejectType)
        {
            // A value of 100 or more asks COM to retry the rejected call after that many
            // milliseconds. So a busy server is retried every 100 ms instead of the call failing.
            return (100);
        }

        public int MessagePending(
            IntPtr htaskCallee,
            uint dwTickCount,
            uint dwPendingType)
        {
            // 1 tells COM to keep waiting for the call to finish without dispatching the pending
            // message.
            return 1;
        }
        #endregion
    }
}
