/*
 * Gives a backup device's photo database through a lazily created media-library reader and lets
 * syncs proceed by returning CanSync's result.
 */
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// photo access for an iTunes backup
    /// </summary>
    class PhotoManager2 : DeviceContext
    {
        private IDeviceSession m_photoDatabase;

        public PhotoManager2(BackupMobileDevice device) : base(device)
        {
        }

        public IDeviceSession PhotoDatabase
        {
            get
            {
                // The reader is built on first access from the session's iOS version and photo
                // database path, then reused for later reads.
                if (m_photoDatabase == null)
                {
                    m_photoDatabase = new MediaLibraryReader(Session.ProductVersion, Session.BackupInfo.PhotoDBFullPath);
                }
                return m_photoDatabase;
            }
        }

        protected bool CanSync()
        {
            try
            {
                if (Session.IsFullAccess)
                {
                    return true;
                }
                return true;
            }
            catch
            {
                // CanSync returns false only if reading Session.IsFullAccess throws.
                return false;
            }
        }

        protected override bool RunSync(AsyncTask task, object userState)
        {
            return CanSync();
        }
    }
}
