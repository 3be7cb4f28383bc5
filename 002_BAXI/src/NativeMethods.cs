/*
 * Declares the Win32 calls, interface GUIDs and sequential structures needed to register a window
 * or service handle for device-interface notifications and to read the broadcast records that
 * arrive afterwards.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class NativeMethods
{
    //  Windows API calls 

    [DllImport("kernel32.dll")]
    internal static extern int GetLastError();

    /// <summary>
    /// SetLastError lets the reason for a failed registration be read afterwards; a zero IntPtr
    /// return means failure, and a non-zero handle is what UnregisterDeviceNotification later
    /// takes.
    /// </summary>
    [DllImport("User32.dll", SetLastError = true)]
    internal static extern IntPtr RegisterDeviceNotification(
        IntPtr hRecipient,                 //handle to window or service 
        IntPtr NotificationFilter,         //pointer to structure containing filter criteria 
        UInt32 Flags
        );

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool UnregisterDeviceNotification(IntPtr hHandle);

    //  RegisterDeviceNotification 

    internal static Guid    ConfigGuid = new Guid(ResourceStrings.GetString(-951409074));
    internal static Guid    PrimaryInterfaceGuid = new Guid(0x25dbce51, 0x6c8f, 0x4a72, 0x8a, 0x6d, 0xb5, 0x4c, 0x2b, 0x4f, 0xc8, 0x35);
    internal static Guid    SecondaryInterfaceGuid = new Guid(0xA5DCBF10, 0x6530, 0x11D2, 0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED);

    internal enum BroadcastType
    {
        DBT_DEVTYP_DEVICEINTERFACE = 5
    }

    //  Structures                      
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DeviceInterfaceBroadcast
    {
        public int Size;
        public int DeviceType;
        public int Reserved;
        public Guid ClassGuid;
        /// <summary>
        /// CharSet.Auto picks the platform string form, so the inline 255-character name and the
        /// marshalled size both depend on it; Size has to hold that size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string Name;
    }

    public struct DeviceBroadcastHandle
    {
        public int Size;
        public int DeviceType;
        public int Reserved;
        public IntPtr Handle;
    }

    public struct DeviceInfoRecord
    {
        public int Size;
        public int Type;
        public int Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] NameBuffer;
    }

    /// <summary>
    /// Has the same first three fields as the other records, so any broadcast can first be read as
    /// this header to check DeviceType.
    /// </summary>
    public struct DeviceEventHeader
    {
       public int Size;
       public int DeviceType;
       public int Reserved;
    }
}
