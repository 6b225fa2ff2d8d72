using System;
using System.Collections;
using System.Collections.Generic;
using App.Embedded;




namespace ZALRELIN.Device
{
#region Device Node Information List
/// <summary>
/// Device Node Informations
/// </summary>
public class DeviceNodeInfoList : IDeviceNodeInfoList, ICollection, IEnumerable
	{
	#region Fields

	/// <summary>
	/// The parent
	/// </summary>
	private IDeviceNodeInfo mParent;

	/// <summary>
	/// The children
	/// </summary>
	private List<IDeviceNodeInfo> mDeviceNodeInfos;
	#endregion
	
	#region Constructor
	/// <summary>
	/// Initializes a new instance of the <see cref="DeviceNodeInfoList"/> class.
	/// </summary>
	/// <param name="parent">The parent.</param>
	public DeviceNodeInfoList(IDeviceNodeInfo parent)
		{
		// Must be set before Update runs, because Update uses the parent's Id to ask for its
		// children.
		mParent = parent;

		mDeviceNodeInfos = new List<IDeviceNodeInfo>();

		// The list is filled as soon as it is built, so a new instance already reflects the
		// current device tree.
		Update();
		}
	#endregion

	#region Methods
	/// <summary>
	/// Updates this list with the most recent listing from the device manager.
	/// </summary>
	public void Update()
		{
		// With no parent there is nothing to enumerate, and the list stays empty.
		if (mParent != null)
			{
			// Readers take the same SyncRoot lock, so they never see the list while it is half
			// rebuilt.
			lock (SyncRoot)
				{
				// What's the current list?
				var returned = new Dictionary<string, IDeviceNodeInfo>();

				foreach (var current in mDeviceNodeInfos)
					{
					// If two entries share an Id, the first one is kept; Dictionary.Add would
					// throw on the second.
					if(!returned.ContainsKey(current.Id))
						{
						returned.Add(current.Id, current);
						}
					}
				
				// Clear the current list.
				mDeviceNodeInfos.Clear();

				// Get the most recent list.
				while (true)
					{
					// When the query returns null, the parent is relocated and the query retried.
					// The loop ends once a list comes back, or once Relocate returns false, which
					// leaves the list empty.
					var children = DescriptorTools.GetChildren(mParent.Id, true);

					if (children != null)
						{
						foreach (var deviceNodeInfo in children)
							{
							var id = DescriptorTools.GetObjectId(deviceNodeInfo);

							// Children without an object id are skipped.
							if (string.IsNullOrEmpty(id) == false)
								{
								IDeviceNodeInfo newDevice;

								// Known ids keep their existing object, only refreshed, so
								// references held elsewhere stay valid. Only ids not seen before
								// get a new DeviceNodeInfo.
								if (returned.TryGetValue(id, out newDevice))
									{
									newDevice.Refresh(false);
									}
								else
									{
									newDevice = new DeviceNodeInfo(id);
									}

								mDeviceNodeInfos.Add(newDevice);
								}
							}

						break;
						}
					else if (mParent.Relocate() == false)
						{
						break;
						}
					}
				}
			}
		}

	/// <summary>
	/// Finds the Device Node with a specific Id.
	/// </summary>
	/// <param name="id">The id.</param>
	/// <param name="recursion">if set to <c>true</c> [recursion].</param>
	public IDeviceNodeInfo Find(string id, bool recursion)
		{
		if (mParent != null)
			{
			// The parent itself is checked before any child, using an ordinal comparison that
			// ignores case.
			if (String.Equals(mParent.Id, id, StringComparison.OrdinalIgnoreCase))
				{
				return mParent;
				}
			}
		
		lock (SyncRoot)
			{
			foreach (var child in mDeviceNodeInfos)
				{
				var deviceNodeInfo = child;

				// The search is depth-first: a child is checked, then its whole subtree, before
				// the next sibling. The first match wins.
				if (String.Compare(deviceNodeInfo.Id, id, true)==0)
					{
					return deviceNodeInfo;
					}
				else if (recursion == true)
					{
					var deviceNodeInfo2 = deviceNodeInfo.Children.Find(id, recursion);

					if (deviceNodeInfo2 != null)
						{
						return deviceNodeInfo2;
						}
					}
				}

			return null;
			}
		}

	/// <summary>
	/// Finds the specified class id.
	/// </summary>
	/// <param name="classId">The class id.</param>
	/// <param name="subClassId">The sub class id.</param>
	/// <param name="protId">The prot id.</param>
	/// <param name="recursion">if set to <c>true</c> [recursion].</param>
	public IDeviceNodeInfo Find(int classId, int subClassId, int protId, bool recursion)
		{
		if (mParent != null)
			{
			// As in the id search, the parent is checked first, and the first compatible node
			// found depth-first is returned.
			if (mParent.IsCompatible(classId, subClassId, protId) == true)
				{
				return mParent;
				}
			}
		
		lock (SyncRoot)
			{
			foreach (var child in mDeviceNodeInfos)
				{
				var deviceNodeInfo = child;

				if (deviceNodeInfo.IsCompatible(classId, subClassId, protId))
					{
					return deviceNodeInfo;
					}
				else if (recursion == true)
					{
					var deviceNodeInfo2 = deviceNodeInfo.Children.Find(classId, subClassId, protId, recursion);

					if (deviceNodeInfo2 != null)
						{
						return deviceNodeInfo2;
						}
					}
				}
			}

		return null;
		}

	/// <summary>
	/// Finds the specified class GUID.
	/// </summary>
	/// <param name="classGuid">The class GUID.</param>
	/// <param name="classId">The class id.</param>
	/// <param name="subClassId">The sub class id.</param>
	/// <param name="protId">The prot id.</param>
	/// <param name="recursion">if set to <c>true</c> [recursion].</param>
	public IDeviceNodeInfo Find(Guid classGuid, int classId, int subClassId, int protId, bool recursion)
		{
		if (mParent != null)
			{
			// The parent is checked first, then children depth-first; the first compatible node
			// found is returned.
			if (mParent.IsCompatible(classGuid, classId, subClassId, protId) == true)
				{
				return mParent;
				}
			}
		
		lock (SyncRoot)
			{
			foreach (var child in mDeviceNodeInfos)
				{
				var deviceNodeInfo = child;

				if (deviceNodeInfo.IsCompatible(classGuid, classId, subClassId, protId))
					{
					return deviceNodeInfo;
					}
				else if (recursion == true)
					{
					var deviceNodeInfo2 = deviceNodeInfo.Children.Find(classGuid, classId, subClassId, protId, recursion);

					if (deviceNodeInfo2 != null)
						{
						return deviceNodeInfo2;
						}
					}
				}
			}

		return null;
		}

	/// <summary>
	/// Finds the specified class GUID.
	/// </summary>
	/// <param name="classGuid">The class GUID.</param>
	/// <param name="recursion">if set to <c>true</c> [recursion].</param>
	public IDeviceNodeInfo Find(Guid classGuid, bool recursion)
		{
		// By default, this search falls back to device interfaces of the class GUID when no node
		// in the tree matches.
		return Find(classGuid, recursion, true);
		}

	/// <summary>
	/// Finds the specified class GUID.
	/// </summary>
	/// <param name="classGuid">The class GUID.</param>
	/// <param name="recursion">if set to <c>true</c> [recursion].</param>
	/// <param name="enumInterface">if set to <c>true</c> [enum interface].</param>
	public IDeviceNodeInfo Find(Guid classGuid, bool recursion, bool enumInterface)
		{
		if (mParent != null)
			{
			if (classGuid == mParent.ClassGuid)
				{
				return mParent;
				}
			}
		
		lock (SyncRoot)
			{
			foreach (var child in mDeviceNodeInfos)
				{
				// This cast throws InvalidCastException if a child is any IDeviceNodeInfo other
				// than DeviceNodeInfo.
				var deviceNodeInfo = (DeviceNodeInfo)child;

				if (deviceNodeInfo.ClassGuid == classGuid)
					{
					return deviceNodeInfo;
					}
				else if (recursion == true)
					{
					// Nested calls pass false, so interfaces are enumerated once, at the top
					// level, and not again for every subtree.
					var deviceNodeInfo2 = deviceNodeInfo.Children.Find(classGuid, recursion, false);

					if (deviceNodeInfo2 != null)
						{
						return deviceNodeInfo2;
						}
					}
				}

			if (enumInterface == true)
				{
				// This fallback runs only when no node's ClassGuid matched. Each interface path is
				// then searched as a node id across the full tree.
				var interfaces = DescriptorTools.EnumDeviceInterfaces(classGuid, null, true, true, true);

				foreach (var interfaceDetails in interfaces)
					{
					if (mParent != null)
						{
						if (String.Equals(interfaceDetails.Path, mParent.Id, StringComparison.OrdinalIgnoreCase))
							{
							return mParent;
							}
						}

					// This nested Find re-enters the lock already held on this thread, which
					// Monitor allows.
					var deviceNodeInfo = Find(interfaceDetails.Path, true);

					if (deviceNodeInfo != null)
						{
						return deviceNodeInfo;
						}
					}
				}

			return null;
			}
		}
	#endregion

	#region Properties

	/// <summary>
	/// Gets the <see cref="IDeviceNodeInfo" /> at the specified index.
	/// </summary>
	public IDeviceNodeInfo this[int index]
		{
		get
			{
			return mDeviceNodeInfos[index];
			}
		}

	/// <summary>
	/// Copies to.
	/// </summary>
	/// <param name="array">The array.</param>
	/// <param name="index">The index.</param>
	public void CopyTo(Array array, int index)
		{
		// The copy runs under the same lock as Update, so it never holds a half-rebuilt list.
		lock (SyncRoot)
			{
			((ICollection) mDeviceNodeInfos).CopyTo(array, index);
			}
		}

	/// <summary>
	/// Returns the elements as an array.
	/// </summary>
	public IDeviceNodeInfo[] ToArray()
		{
		return mDeviceNodeInfos.ToArray();
		}

	/// <summary>
	/// Gets the count.
	/// </summary>
	/// <value>The count.</value>
	public int Count
		{
		get
			{
			return mDeviceNodeInfos.Count;
			}

		}

	/// <summary>
	/// Gets a value indicating whether this instance is synchronized.
	/// </summary>
	/// <value>
	/// 	<c>true</c> if this instance is synchronized; otherwise, <c>false</c>.
	/// </value>
	public bool IsSynchronized
		{
		get
			{
			return ((ICollection) mDeviceNodeInfos).IsSynchronized;
			}
		}

	/// <summary>
	/// Gets the sync root.
	/// </summary>
	/// <value>The sync root.</value>
	public object SyncRoot
		{
		get
			{
			// This is the list's own SyncRoot, shared by every lock in this class.
			return ((ICollection) mDeviceNodeInfos).SyncRoot;
			}
		}

	/// <summary>
	/// Gets the enumerator.
	/// </summary>
	public IEnumerator GetEnumerator()
		{
		return mDeviceNodeInfos.GetEnumerator();
		}
	#endregion
	}
#endregion
}
