using System;
using Xunit;
using ZALRELIN.Device.Interop;

namespace MobileTrans.Tests
{
    public class UsbIdTests
    {
        /// <summary>
        /// The class GUID that the Mac's USB arrival gives a device from its descriptor's class,
        /// subclass, interface class and speed (DeviceRegistry.UsbDeviceProperties, internal).
        /// </summary>
        private static Guid ClassGuidOf(byte deviceClass, byte deviceSubClass, byte interfaceClass, byte speed)
        {
            Type type = typeof(IUSBIOInterface).Assembly.GetType("DeviceSupport.DeviceRegistry+UsbDeviceProperties", true);
            object properties = Activator.CreateInstance(type, new object[] { null });
            type.GetField("DeviceClass").SetValue(properties, deviceClass);
            type.GetField("DeviceSubClass").SetValue(properties, deviceSubClass);
            type.GetField("InterfaceClass").SetValue(properties, interfaceClass);
            type.GetField("Speed").SetValue(properties, speed);
            return (Guid)type.GetProperty("ClassGuid").GetValue(properties, null);
        }

        [Fact]
        public void UsbDescriptorClassesGiveTheClassOfTheirConnection()
        {
            Assert.Equal(DeviceClassGuids.AndroidUSBClassId, ClassGuidOf(255, 66, 1, 2));
            Assert.Equal(DeviceClassGuids.IOSUSBInterfaceId, ClassGuidOf(255, 254, 2, 2));
            Assert.Equal(DeviceClassGuids.GUID_DEVINTERCLASS_WPD, ClassGuidOf(6, 1, 1, 0));
            Assert.Equal(DeviceClassGuids.GUID_DEVINTERCLASS_WPD, ClassGuidOf(255, 255, 0, 1));
            Assert.Equal(DeviceClassGuids.UsbHubClassId, ClassGuidOf(9, 0, 0, 0));
            // Android's and Apple's interfaces count only at high speed; other classes not at all.
            Assert.Equal(Guid.Empty, ClassGuidOf(255, 66, 1, 1));
            Assert.Equal(Guid.Empty, ClassGuidOf(255, 254, 2, 0));
            Assert.Equal(Guid.Empty, ClassGuidOf(8, 6, 80, 2));
        }
    }
}
