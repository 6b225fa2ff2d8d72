/*
 * Plain data holder for a PIM folder: a name, its own id, its parent's id and an access value,
 * each kept in a private field hidden from the debugger's variable view. The parameterless
 * constructor sets Name to an empty string so it is never null on a fresh object, while the
 * three-argument constructor sets id, name and parent id and leaves AccessAuthority at zero.
 */
using System.Xml.Serialization;
using System.Diagnostics;

namespace ZALRELIN.Device.Symbian
{
    public class PIMFolder
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_Name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Id;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_ParentId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_AccessAuthority;

        public PIMFolder()
        {
            this.Name = string.Empty;
        }
        /// <summary>
        /// construct pim folder.
        /// </summary>
        public PIMFolder(int id, string name, int parentId)
        {
            this.Id = id;
            this.Name = name;
            this.ParentId = parentId;
        }

        public string Name
        {
            get { return this.m_Name; }
            set { this.m_Name = value; }
        }

        public int Id
        {
            get { return this.m_Id; }
            set { this.m_Id = value; }

        }

        public int ParentId
        {
            get { return this.m_ParentId; }
            set { this.m_ParentId = value; }
        }

        public int AccessAuthority
        {
            get { return m_AccessAuthority; }
            set { m_AccessAuthority = value; }
        }
    }
}
