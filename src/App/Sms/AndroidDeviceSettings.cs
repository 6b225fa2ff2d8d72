using System;
using System.Diagnostics;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;

namespace App.Sms
{
    /// <summary>
    /// Writes device packets and messages to the trace listeners, cutting Send and Recv packets to
    /// CHAR_LIMIT characters unless session logging is on.
    /// </summary>
    internal static class PacketTrace
    {
        private static bool LOG_TO_FILE;
        private static int CHAR_LIMIT;
        /// <summary>
        /// Initializes the <see cref="PacketTrace"/> class.
        /// </summary>
        static PacketTrace()
        {
            CHAR_LIMIT = 1024;
            LOG_TO_FILE = BaseConfig.Instance.Logger.SessionLog;
            if (LOG_TO_FILE)
            {
                // Zero means no limit: the truncation checks require CHAR_LIMIT > 0, so with
                // session logging every packet is written whole.
                CHAR_LIMIT = 0;
            }
        }
        /// <summary>
        /// Traces the packet.
        /// </summary>
        /// <param name="packet">The packet text.</param>
        /// <param name="dir">The dir.</param>
        public static void WritePacket(string packet, PacketDirection dir)
        {
            // AutoFlush is switched off so the prefix, packet text and newline go out as one
            // flush, and the caller's setting is put back afterwards.
            bool autoFlush = Trace.AutoFlush;
            Trace.AutoFlush = false;
            string part = string.Empty;
            switch (dir)
            {
                case PacketDirection.Send:
                    Trace.Write("[+]:   ");
                    // With the default limit of 1024, a 3000-character packet is logged as its
                    // first 1024 characters; a packet of exactly 1024 is written whole.
                    if (packet.Length > CHAR_LIMIT && CHAR_LIMIT > 0)
                    {
                        part = packet.Substring(0, CHAR_LIMIT);
                    }
                    else
                    {
                        part = packet;
                    }
                    Trace.Write(part);
                    Trace.Write(Environment.NewLine);
                    break;
                case PacketDirection.Recv:
                    Trace.Write("[<=]:  ");
                    if (packet.Length > CHAR_LIMIT && CHAR_LIMIT > 0)
                    {
                        part = packet.Substring(0, CHAR_LIMIT);
                    }
                    else
                    {
                        part = packet;
                    }
                    Trace.Write(part);
                    Trace.Write(Environment.NewLine);
                    break;
                // Error and Info lines are never truncated, whatever the limit.
                case PacketDirection.Error:
                    Trace.WriteLine("[ERR]:   " + packet);
                    break;
                case PacketDirection.Info:
                    Trace.WriteLine("[INF]:   " + packet);
                    break;
            }
            // Any direction other than the four cases writes nothing but still restores AutoFlush.
            Trace.AutoFlush = autoFlush;
        }
        /// <summary>
        /// Traces the message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void WriteMessage(string message)
        {
            Trace.WriteLine(message);
        }
    }

    /// <summary>
    /// Exposes the Android phone's settings; only SoundSetting and RestoreFactory are available,
    /// the other settings throw NotImplementedException.
    /// </summary>
    internal class AndroidDeviceSettings : IDeviceSettings, IRestoreFactorySettings
    {
        private SoundSettingSync soundSetting;
        private ZALRELIN.Device.Android.AndroidDevice device;
        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidDeviceSettings"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public AndroidDeviceSettings(ZALRELIN.Device.Android.AndroidDevice device)
        {
            this.device = device;
            soundSetting = new SoundSettingSync(device);
        }
        /// <summary>
        /// Gets the brightness setting of device.
        /// </summary>
        /// <value>The brightness setting of device.</value>
        public IBrightnessSetting BrightnessSetting
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Gets the wallpapaper setting.
        /// </summary>
        /// <value>The wallpaper setting.</value>
        public IWallpaperSetting WallpapaperSetting
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Gets the android sound setting.
        /// </summary>
        /// <value>The android sound setting.</value>
        public ISoundSetting SoundSetting
        {
            get
            {
                // The constructor already creates the sound setting, so this rebuild only runs if
                // the field was cleared.
                if (this.soundSetting == null)
                    this.soundSetting = new SoundSettingSync(this.device);
                return this.soundSetting;
            }
        }
        /// <summary>
        /// Gets the date time setting.
        /// </summary>
        /// <value>The date time setting.</value>
        public IDatetimeSetting DatetimeSetting
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Restore factory device.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <param name="completed">The completed.</param>
        /// <param name="userState">State of the user.</param>
        /// <returns></returns>
        public IAsyncTask RestoreFactory(RestoreFactoryOptions options, SyncCompletedHandler completed, object userState)
        {
            IAsyncTask ret = DeviceInfoRequests.RevertMediaData(device.Session, null, completed, userState);
            return ret;
        }
    }
}
