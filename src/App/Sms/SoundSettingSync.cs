/*
 * Holds the phone's sound settings in one SoundSettingNode and reads or writes that node as a
 * whole over the device session. Load sends a get query and Save sends an update carrying the
 * current node. On a successful reply, both replace the node with the returned one when present,
 * increment syncVersion and set Finished; otherwise they set Error. The volume, ringtone, silent
 * and vibrate properties read and write fields of that node directly, so edits stay local until
 * Save.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;


namespace App.Sms
{
    internal class SoundSettingSync : ISoundSetting, IMobileSync
    {
        private AndroidDevice device;
        private SyncState syncState = SyncState.Ready;
        /// <summary>
        /// Counts successful loads and saves; it starts at 0 and nothing in this class resets it.
        /// </summary>
        private int syncVersion = 0;
        /// <summary>
        /// Starts as an empty node so the properties can be read and set before any Load.
        /// </summary>
        private SoundSettingNode settings = new SoundSettingNode();

        internal SoundSettingSync(AndroidDevice androidDevice)
        {
            this.device = androidDevice;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, Object userState)
        {
            syncState = SyncState.FirstTimeCheckingSync;
            return this.device.Session.SendAsync(
                new IQPacket(IQPacketType.get, new IQQuery("soundsetting")),
                (sender, e) =>
                {
                    if (e.State == IQResponseType.response)
                    {
                        SoundSettingResponse response = e.GetResponse<SoundSettingResponse>();
                        if (response.soundsetting != null)
                        {
                            // A reply without a soundsetting keeps the current node but still
                            // counts as a successful sync.
                            this.settings = response.soundsetting;
                        }
                        syncVersion++;
                        syncState = SyncState.Finished;
                    }
                    else
                    {
                        syncState = SyncState.Error;
                    }
                },
                callback, userState
            );
        }

        public IAsyncTask Save(SyncCompletedHandler callback, Object userState)
        {
            syncState = SyncState.UpdateSync;
            return this.device.Session.SendAsync(
                 new IQPacket(IQPacketType.set, new SoundSettingQuery(MediaAction.update, settings)),
                 (sender, e) =>
                 {
                     if (e.State == IQResponseType.response)
                     {
                         SoundSettingResponse response = e.GetResponse<SoundSettingResponse>();
                         if (response.soundsetting != null)
                         {
                             // The returned node replaces the local one, so afterwards the
                             // properties reflect the device's reply rather than what was sent.
                             this.settings = response.soundsetting;
                         }
                         syncVersion++;
                         syncState = SyncState.Finished;
                     }
                     else
                     {
                         syncState = SyncState.Error;
                     }
                 },
                 callback, userState
             );
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Backup | MobileSyncMethods.Restore; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Settings; }
        }

        public int RingerVolume
        {
            get { return settings.ringervol; }
            set { settings.ringervol = value; }
        }

        public int MediaVolume
        {
            get { return settings.mediavol; }
            set { settings.mediavol = value; }
        }

        public string CallRingtone
        {
            get { return settings.callringtone; }
            set { settings.callringtone = value; }
        }

        public string NotifyRingtone
        {
            // Maps to the node's smsringtone field.
            get { return settings.smsringtone; }
            set { settings.smsringtone = value; }
        }

        public string AlarmRingtone
        {
            get { return settings.alarmringtone; }
            set { settings.alarmringtone = value; }
        }

        public bool Silent
        {
            get { return settings.slient; }
            set { settings.slient = value; }
        }

        public bool Vibrate
        {
            // Reads and writes only the node's callvibrate field.
            get { return settings.callvibrate; }
            set { settings.callvibrate = value; }
        }
    }
}
