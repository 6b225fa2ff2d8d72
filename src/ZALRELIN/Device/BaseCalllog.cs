using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Plain field holder for one call log entry. The typed properties of BaseCalllog&lt;T&gt; read
    /// and write these fields directly.
    /// </summary>
    public class BaseCalllogRecord : DataRecord
    {
        // Call log fields
        public int id;
        public string number;
        public DateTime time;
        public TimeSpan duration;
        public CallType calltype;
        public int contactid;
        public string contactName;
        public bool read;
    }

    /// <summary>
    /// Call log
    /// </summary>
    public abstract class BaseCalllog<T> : DataItem<T>, ICallItem, IRWIntIdKeyDataItem, IMobileItemSync
        where T : BaseCalllogRecord, new()
    {
        #region Properties

        /// <summary>
        /// the id as the primary key
        /// </summary>
        public int Id
        {
            // Every property of this class reads or writes the shared Record instance, so two
            // items built over the same record see each other's changes.
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// Phone Number Area
        /// </summary>
        public string Number
        {
            get { return Record.number; }
            set { Record.number = value; }
        }

        /// <summary>
        /// Call time
        /// </summary>
        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        /// <summary>
        /// Call duration
        /// </summary>
        public TimeSpan Duration
        {
            get { return Record.duration; }
            set { Record.duration = value; }
        }

        /// <summary>
        /// Call type
        /// </summary>
        public CallType CallType
        {
            get { return Record.calltype; }
            set { Record.calltype = value; }
        }

        /// <summary>
        /// ContactId
        /// </summary>
        public int ContactId
        {
            get { return Record.contactid; }
            set { Record.contactid = value; }
        }

        /// <summary>
        /// Contact Name
        /// </summary>
        public virtual string ContactName
        {
            get { return Record.contactName; }
            set { Record.contactName = value; }
        }

        /// <summary>
        /// Virtual, so a subclass can add behaviour when the read flag changes, as ContactName
        /// allows for the name.
        /// </summary>
        public virtual bool Read
        {
            get { return Record.read; }
            set { Record.read = value; }
        }
        #endregion

        #region Interface

        /// <summary>
        /// Writing back is left to each concrete call log type. The task reports back through the
        /// callback together with userState.
        /// </summary>
        public abstract IAsyncTask Save(SyncItemCompletedHandler callback, object userState);
        #endregion
    }
}
