/*
 * Static helpers that turn a device ID into an MtpDevice or release one. The temporary-device path
 * gets the identity strings back from the platform call and sets them on the new object. The
 * regular path leaves every identity value to be fetched lazily. Both return null when the
 * platform call returns no device.
 */
namespace ZALRELIN.Device.MtpPlatform
{
    public class MtpDeviceManager
    {
        public MtpDeviceManager()
        {
        }

        public static MtpDevice GetTmpMtpDeviceByID(string strDeviceId, int tryCount)
        {
            string strManufacturer = string.Empty;
            string strSerialNumber  = string.Empty;
            string strModel = string.Empty;
            string strFriendlyName   = string.Empty;
            string strFirmwareVer  = string.Empty;
            
            // Each identity string starts empty, so any value the platform does not fill stays
            // empty.
            object oMtpTmpDevice = MethodAdape.GetTmpDevice(strDeviceId, tryCount, ref strManufacturer, ref strSerialNumber, ref strModel, ref strFriendlyName, ref strFirmwareVer);
            if (oMtpTmpDevice != null)
            {
                MtpDevice myDevice = new MtpDevice(oMtpTmpDevice, strDeviceId);
                // Values are set through the property setters, so later reads query the device
                // only for values that are still empty.
                myDevice.FirmwareVer = strFirmwareVer;
                myDevice.FriendlyName = strFriendlyName;
                myDevice.Model = strModel;
                myDevice.SerialNumber = strSerialNumber;
                myDevice.Manufacturer = strManufacturer;

                return myDevice;
            }
            return null;
        }

        public static MtpDevice GetMtpDeviceByID(string strDeviceId, int tryCount)
        {
            object mtpDevice = MethodAdape.GetDevice(strDeviceId, tryCount);
            if (mtpDevice != null)
            {
                return new MtpDevice(mtpDevice, strDeviceId);
            }
            return null;
        }

        public static void FreeMtpDeviceByID(string strDeviceId)
        {
            MethodAdape.FreeMtpDevice(strDeviceId);
        }
    }
}
