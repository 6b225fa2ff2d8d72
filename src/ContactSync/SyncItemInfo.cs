/*
 * Holds three text values for one sync item (an identifier, a data count and a description) as
 * plain get/set properties with no validation or other logic.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ZALRELIN.Device;

namespace ContactSync
{
	internal class SyncItemInfo
    {
        public SyncItemInfo()
        {
        }

        /// <summary>
        /// DebuggerBrowsable Never hides this backing field in the debugger so only the property
        /// shows; the other two fields are marked the same way.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string uid;

        public string UID
        {
            get
            {
                return this.uid;
            }
            set
            {
                this.uid = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string dataCount;

        /// <summary>
        /// The count is kept as a string, so no numeric range or format is enforced here.
        /// </summary>
        public string DataCount
        {
            get
            {
                return this.dataCount;
            }
            set
            {
                this.dataCount = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string description;

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }
    }
}
