/*
 * An indexed collection of device nodes that looks up a single node by instance id, USB class
 * triple, class GUID, or GUID plus triple, each lookup taking a recursion flag.
 */
using System.Collections;
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    ///<summary>
    ///代表DeviceNodeInfo列表的接口。
    ///</summary>
    public interface IDeviceNodeInfoList : System.Collections.ICollection
    {
		IDeviceNodeInfo Find(string Id, bool recursion);

		IDeviceNodeInfo Find(int classId, int subClassId, int protId, bool recursion);
        IDeviceNodeInfo Find(Guid classGuid, bool recursion);
        IDeviceNodeInfo Find(Guid classGuid, int classId, int subClassId, int protId, bool recursion);
        IDeviceNodeInfo this[int index] { get; }
    }
}
