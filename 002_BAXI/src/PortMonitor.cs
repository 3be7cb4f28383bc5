/*
 * A single hidden Windows window watches device-change broadcasts and turns USB-style device
 * arrivals and removals into port-added and port-removed events. Start stores the wanted port
 * number and vendor text and, except on Unix, registers for device-interface notifications.
 * WndProc then hands WM_DEVICECHANGE to a handler that reads the device interface name, finds the
 * device's registry entry under HKLM, and extracts a port name from its friendly name. The
 * productID field is shared by both directions: arrival sets or matches it, and removal fires only
 * for that same port number. FindPortNames reads the same registry tree separately to list
 * candidate ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

internal sealed class PortMonitor : NativeWindow
{
    /// <summary>
    /// These are the standard Win32 device-change message and event values that WndProc and the
    /// notification handler compare against.
    /// </summary>
    private const int WM_DEVICECHANGE = 0x0219;
    private const int DBT_DEVICEARRIVAL = 0x8000;
    private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    private const uint DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x4;

    /// <summary>
    /// Port number of the tracked device. A value of 0 means none has been adopted yet, so the next
    /// arrival whose friendly name contains vendorID sets it.
    /// </summary>
    private int productID;
    private string vendorID;
    private bool serialMonitorStatus;

    /// <summary>
    /// Returned by RegisterDeviceNotification in deviceNotificationInit and passed to
    /// UnregisterDeviceNotification in Stop.
    /// </summary>
    private IntPtr deviceNotificationHandle;

    private StatusEventHandler portAdded;
    private ResponseEventHandler portRemoved;

    /// <summary>
    /// Created once at type initialization; with the constructor private, GetInstance is the only
    /// access path.
    /// </summary>
    private static readonly PortMonitor portMonitor = new PortMonitor();

    private PortMonitor()
    {
        this.serialMonitorStatus = false;
    }

    public static PortMonitor GetInstance()
    {
        return portMonitor;
    }

    /// <summary>
    /// Lock-free subscribe. It combines the callback with a snapshot of the list, and
    /// CompareExchange installs the result only if the field still holds that snapshot. Otherwise
    /// the loop retries with the newer list, so concurrent adds or removes are not lost.
    /// </summary>
    public void AddPortAdded(StatusEventHandler callback)
    {
        StatusEventHandler handler = this.portAdded;
        StatusEventHandler newHandler;
        do
        {
            newHandler = handler;
            StatusEventHandler add = (StatusEventHandler)Delegate.Combine(newHandler, callback);
            handler = System.Threading.Interlocked.CompareExchange(ref this.portAdded, add, newHandler);
        } while (handler != newHandler);
    }

    /// <summary>
    /// Same compare-and-retry loop as AddPortAdded, removing the callback instead. The Remove pair
    /// for the removal list below follows this pattern too.
    /// </summary>
    public void RemovePortAdded(StatusEventHandler callback)
    {
        StatusEventHandler handler = this.portAdded;
        StatusEventHandler newHandler;
        do
        {
            newHandler = handler;
            StatusEventHandler remove = (StatusEventHandler)Delegate.Remove(newHandler, callback);
            handler = System.Threading.Interlocked.CompareExchange(ref this.portAdded, remove, newHandler);
        } while (handler != newHandler);
    }

    public void AddPortRemoved(ResponseEventHandler callback)
    {
        ResponseEventHandler handler = this.portRemoved;
        ResponseEventHandler newHandler;
        do
        {
            newHandler = handler;
            ResponseEventHandler add = (ResponseEventHandler)Delegate.Combine(newHandler, callback);
            handler = System.Threading.Interlocked.CompareExchange(ref this.portRemoved, add, newHandler);
        } while (handler != newHandler);
    }

    public void RemovePortRemoved(ResponseEventHandler callback)
    {
        ResponseEventHandler handler = this.portRemoved;
        ResponseEventHandler newHandler;
        do
        {
            newHandler = handler;
            ResponseEventHandler remove = (ResponseEventHandler)Delegate.Remove(newHandler, callback);
            handler = System.Threading.Interlocked.CompareExchange(ref this.portRemoved, remove, newHandler);
        } while (handler != newHandler);
    }

    /// <summary>
    /// Does nothing when there are no subscribers.
    /// </summary>
    private void portAddedEvent(string portName, int portNumber)
    {
        if (portAdded != null)
        {
            portAdded(this, new PortEventArgs(portName, portNumber));
        }
    }

    /// <summary>
    /// Removal subscribers receive MessageEventArgs carrying the port name and number, not
    /// PortEventArgs.
    /// </summary>
    private void portRemovedEvent(string portName, int portNumber)
    {
        if (portRemoved != null)
        {
            portRemoved(this, new MessageEventArgs(portName, portNumber));
        }
    }

    /// <summary>
    /// base.WndProc runs for every message, device-change ones included, so default window
    /// processing is kept.
    /// </summary>
    protected override void WndProc(ref System.Windows.Forms.Message message)
    {
        int msg = message.Msg;
        if (msg == WM_DEVICECHANGE)
        {
            this.windowNotificationProcedure(message.WParam, message.LParam);
        }
        base.WndProc(ref message);
    }

    /// <summary>
    /// lParam is first read only as the common header to learn the device type. It is re-read as
    /// the larger interface structure only for device-interface broadcasts, so other device types
    /// and other wParam events are ignored.
    /// </summary>
    private void windowNotificationProcedure(IntPtr wParam, IntPtr lParam)
    {
        NativeMethods.BroadcastType dbccDeviceType;
        NativeMethods.DeviceInterfaceBroadcast broadcastStruct;

        NativeMethods.DeviceEventHeader hdr = new NativeMethods.DeviceEventHeader();

        hdr = (NativeMethods.DeviceEventHeader)Marshal.PtrToStructure(lParam, typeof(NativeMethods.DeviceEventHeader));

        dbccDeviceType = (NativeMethods.BroadcastType)hdr.DeviceType;

        switch (wParam.ToInt32())
        {
            case DBT_DEVICEARRIVAL:
                switch (dbccDeviceType)
                {
                    case NativeMethods.BroadcastType.DBT_DEVTYP_DEVICEINTERFACE:
                        broadcastStruct = (NativeMethods.DeviceInterfaceBroadcast)Marshal.PtrToStructure(lParam, typeof(NativeMethods.DeviceInterfaceBroadcast));
                        deviceConnected(broadcastStruct.Name);
                        break;
                }
                break;
            case DBT_DEVICEREMOVECOMPLETE:
                switch (dbccDeviceType)
                {
                    case NativeMethods.BroadcastType.DBT_DEVTYP_DEVICEINTERFACE:
                        broadcastStruct = (NativeMethods.DeviceInterfaceBroadcast)Marshal.PtrToStructure(lParam, typeof(NativeMethods.DeviceInterfaceBroadcast));
                        deviceDisconnected(broadcastStruct.Name);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Acts only on interface names containing the resource marker. If productID is 0, it adopts
    /// the port whose friendly name contains vendorID. If productID equals this port number, it
    /// raises the event again. Otherwise it switches to this port when vendorID is non-empty and
    /// matches. Always returns false.
    /// </summary>
    private bool deviceConnected(string productId)
    {
        if (productId.Contains(ResourceStrings.GetString(-951409708)))
        {
            string vendor = null;
            string itemName = null;
            RegistryKey RootKey = this.openDeviceKey(productId, out vendor, out itemName);
            string[] keysList = RootKey == null ? null : RootKey.GetSubKeyNames();

            foreach (string keyName in keysList)
            {
                if (keyName.Equals(itemName))
                {
                    RegistryKey deviceNameKey = RootKey.OpenSubKey(itemName);
                    string friendlyName = (string)deviceNameKey.GetValue(ResourceStrings.GetString(-951409690));

                    string comPortName = extractPortNamefromString(friendlyName);
                    int portNumber = SerialTransport.ParsePortIndex(comPortName);
                    if (productID == 0)
                    {
                        if (friendlyName.Contains(vendorID))
                        {
                            // Kept, so that the port's removal is recognised.
                            productID = portNumber;
                            portAddedEvent(comPortName, portNumber);
                        }
                    }
                    else if (productID == portNumber)
                    {
                        portAddedEvent(comPortName, portNumber);
                    }
                    else if (vendorID.Length > 0 && friendlyName.Contains(vendorID))
                    {
                        productID = portNumber;
                        portAddedEvent(comPortName, portNumber);
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same registry lookup as deviceConnected but raises the removal event only for the
    /// port equal to productID, stopping at the first match. productID is not cleared, so a later
    /// arrival of that port takes the equality branch.
    /// </summary>
    private bool deviceDisconnected(string productId)
    {
        if (productId.Contains(ResourceStrings.GetString(-951409708)))
        {
            string vendor = null;
            string nameKey = null;
            RegistryKey RootKey = this.openDeviceKey(productId, out vendor, out nameKey);
            string[] keysList = RootKey == null ? null : RootKey.GetSubKeyNames();

            foreach (string key in keysList)
            {
                if (key.Equals(nameKey))
                {
                    RegistryKey deviceNameKey = RootKey.OpenSubKey(nameKey);
                    string friendlyName = (string)deviceNameKey.GetValue(ResourceStrings.GetString(-951409690));
                    string comPortName = extractPortNamefromString(friendlyName);
                    int portNumber = SerialTransport.ParsePortIndex(comPortName);
                    if (portNumber == productID)
                    {
                        portRemovedEvent(comPortName, portNumber);
                        break;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Takes the text between the last '(' and the last ')'. For "Dev (A) (B)" the indices are 8
    /// and 10, so Substring(9, 1) gives "B". A missing parenthesis gives a negative length, and a
    /// null name throws too; both become null.
    /// </summary>
    private string extractPortNamefromString(string friendlyName)
    {
        string portName = null;
        try
        {
            portName = friendlyName.Substring(friendlyName.LastIndexOf('(') + 1, friendlyName.LastIndexOf(')') - friendlyName.LastIndexOf('(') - 1);
        }
        catch (Exception)
        {
            portName = null;
        }
        return portName;
    }

    /// <summary>
    /// Splits the interface name at its first three '#' characters: "a#b#c#d" gives vendor "b" and
    /// item "c". The registry key for the resource path plus vendor is opened under HKLM, or null
    /// if it does not exist.
    /// </summary>
    private RegistryKey openDeviceKey(string productId, out string vendor, out string itemName)
    {
        int startIndex = productId.IndexOf('#');
        int endIndex = productId.IndexOf('#', startIndex + 1);
        int lastIndex = productId.IndexOf('#', endIndex + 1);

        vendor = productId.Substring(startIndex + 1, endIndex - startIndex - 1);
        itemName = productId.Substring(endIndex + 1, lastIndex - endIndex - 1);
        string registeryPath = ResourceStrings.GetString(-951409677) + vendor;
        return Registry.LocalMachine.OpenSubKey(registeryPath);
    }

    private void deviceNotificationInit()
    {
        // A parent of -3 (HWND_MESSAGE) makes a message-only window. Notifications need a handle,
        // so one is created only if none exists yet.
        if (this.Handle == IntPtr.Zero)
        {
            CreateParams param = new CreateParams();
            param.Parent = new IntPtr(-3);
            CreateHandle(param);
        }
        NativeMethods.DeviceInterfaceBroadcast intf;
        intf = new NativeMethods.DeviceInterfaceBroadcast();
        // The API reads Size and DeviceType to tell which filter structure it was given.
        intf.Size = Marshal.SizeOf(intf);
        intf.DeviceType = (int)NativeMethods.BroadcastType.DBT_DEVTYP_DEVICEINTERFACE;
        intf.Reserved = 0;
        intf.ClassGuid = NativeMethods.SecondaryInterfaceGuid;

        IntPtr buffer = Marshal.AllocHGlobal(intf.Size);
        Marshal.StructureToPtr(intf, buffer, true);

        deviceNotificationHandle = NativeMethods.RegisterDeviceNotification(this.Handle,
                                                                    buffer,
                                                                    DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
        // The filter is read during the call only.
        Marshal.FreeHGlobal(buffer);
    }

    /// <summary>
    /// Walks the vendor keys that contain the vendor marker and each product key under them. It
    /// matches searchString against either of two registry values and collects the parenthesised
    /// port name once each. A match whose friendly name is null or has no parentheses is skipped.
    /// The result is empty when nothing matches.
    /// </summary>
    internal System.Collections.ArrayList FindPortNames(string searchString)
    {
        string registeryPath = ResourceStrings.GetString(-951409677);
        System.Collections.ArrayList devices = new System.Collections.ArrayList();

        RegistryKey RootKey = Registry.LocalMachine.OpenSubKey(registeryPath);
        string[] vendorsKeyList = RootKey.GetSubKeyNames();

        IEnumerable<string> vendorKeySearch = vendorsKeyList.Where(containsVID);

        foreach (string vendor in vendorKeySearch)
        {
            RegistryKey productKey = RootKey.OpenSubKey(vendor);
            string[] productsKeyList = productKey.GetSubKeyNames();
            foreach (string product in productsKeyList)
            {
                RegistryKey deviceParamsKey = productKey.OpenSubKey(product);
                string deviceDesc = (string)deviceParamsKey.GetValue(ResourceStrings.GetString(-951410134));
                string friendlyName = (string)deviceParamsKey.GetValue(ResourceStrings.GetString(-951409690));

                if ((deviceDesc == null ? false : deviceDesc.Contains(searchString))
                        || (friendlyName == null ? false : friendlyName.Contains(searchString)))
                {
                    string portName = extractPortNamefromString(friendlyName);
                    if (portName != null && !devices.Contains(portName))
                    {
                        devices.Add(portName);
                    }
                }
            }
        }
        return devices;
    }

    internal void Start(int aProductID, string aVendorID)
    {
        this.productID = aProductID;
        this.vendorID = aVendorID;
        // The status is set before registration, so IsStarted reports true even on Unix, where no
        // notifications are registered.
        this.serialMonitorStatus = true;
        // Device notifications come from a Windows window; elsewhere there is none to listen to.
        if (!DataConverter.IsUnixPlatform())
            deviceNotificationInit();
    }

    internal bool IsStarted()
    {
        return serialMonitorStatus;
    }

    internal void Stop(int aProductID, string aVendorID)
    {
        // Clears the status and, outside Unix, releases the registration made by Start.
        this.serialMonitorStatus = false;
        if (!DataConverter.IsUnixPlatform())
            NativeMethods.UnregisterDeviceNotification(deviceNotificationHandle);
    }

    /// <summary>
    /// Filter used by FindPortNames to keep only vendor key names containing the vendor marker.
    /// </summary>
    private static bool containsVID(string vendor)
    {
        return vendor.Contains(ResourceStrings.GetString(-951410119));
    }
}
