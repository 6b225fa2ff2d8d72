using System;
using ZALRELIN.Device;

namespace ZALRELIN.Control
{
    public interface IConnectControl
    {
        event EventHandler DeviceChanged;
        event EventHandler DeviceLoaded;
        event EventHandler DeviceDisConnected;

        IMobileDevice Device { get; set; }

        ConnectionPageType CurrentPage { get; set; }
    }
}
