/*
 * Moves data between managed objects and native memory. Objects are serialized to and from
 * DataContract XML bytes, and calendar times are packed into DeviceVersion records and unpacked
 * again. The Alloc methods build CoTaskMem blocks of NativeDimensions or ItemRef entries whose
 * string pointers are separate CoTaskMem allocations, and the caller owns every block they return.
 * FreeNativeArgs releases the arrays held in a NativeSlotTable, freeing each entry's Extra string
 * before its block. The Read and GetString helpers copy whatever an entry's Extra points at into a
 * managed string or structure.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Contacts
{
    /// <summary>
    /// Event data holding a text message and a flag. Both are set only in the constructor and are
    /// read-only afterwards.
    /// </summary>
    internal class MessageEventArgs : EventArgs
    {
        private string message;
        private bool enabled;

        public MessageEventArgs(string message, bool enabled)
        {
            this.message = message;
            this.enabled = enabled;
        }

        public string Message
        {
            get { return message; }
        }

        public bool Enabled
        {
            get { return enabled; }
        }
    }

    /// <summary>
    /// Every member is static, so the empty constructor only allows instances that hold no state.
    /// </summary>
    internal class NativeInterop
    {
        public NativeInterop()
        {
        }

        #region To Byte Array & From Byte Array
        /// <summary>
        /// Writes value as DataContract XML into a memory stream, and ToArray copies the bytes out
        /// before the finally block disposes the stream. T must be a type the
        /// DataContractSerializer can handle.
        /// </summary>
        public static byte[] Serialize<T>(T value)
        {

            try
            {
                System.IO.MemoryStream mstream = new System.IO.MemoryStream();
                try
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    serializer.WriteObject(mstream, value);
                    return mstream.ToArray();
                }
                finally
                {
                    mstream.Dispose();
                }
            }
            catch (Exception e)
            {
                throw e;
            }



        }
        #endregion

        #region Deserialize from Byte Array
        /// <summary>
        /// Reverses Serialize. The bytes must have been written for the same T, since the
        /// serializer is built from typeof(T) and the result is cast to T.
        /// </summary>
        public static T Deserialize<T>(byte[] array)
        {
            try
            {
                System.IO.MemoryStream mstream = new System.IO.MemoryStream(array);
                try
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    return (T)serializer.ReadObject(mstream);
                }
                finally
                {
                    mstream.Dispose();
                }


            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region DateTime | Time | SystemTime
        /// <summary>
        /// Fills a DeviceVersion record with the UTC form of the given time
        /// </summary>
        /// <param name="dateTime">DateTime to be converted</param>
        /// <param name="time">Record to be filled</param>
        public static void FillFromUtc(DateTime dateTime, ref DeviceVersion time)
        {
            // Converting to UTC first means a Local or Unspecified input is shifted, while a Utc
            // input passes through unchanged. The local copy is then used only for the daylight
            // check and the offset.
            dateTime = TimeZone.CurrentTimeZone.ToUniversalTime(dateTime);
            DateTime localTime = TimeZone.CurrentTimeZone.ToLocalTime(dateTime);

            // The record's fields receive the UTC calendar parts; the byte casts are wide enough
            // because month, day, hour, minute and second all fit in a byte.
            time.Size = Marshal.SizeOf((object)time);
            time.Build = (ushort)dateTime.Year;
            time.Major = (byte)dateTime.Month;
            time.Minor = (byte)dateTime.Day;
            time.Patch = (byte)dateTime.Hour;
            time.Revision = (byte)dateTime.Minute;
            time.Flags = (byte)dateTime.Second;

            // The daylight check is done on the local value. Reserved ends up as either 60 or
            // 0 minutes.
            if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(localTime))
            {
                time.Reserved = 60;
            }
            else
            {
                time.Reserved = 0;
            }

            // GetUtcOffset includes any daylight shift. For example, in a zone one hour ahead of
            // UTC during summer time the offset is 120 minutes, Reserved is 60, and PlatformId
            // becomes 120 - 60 = 60, the standard offset.
            TimeSpan span = TimeZone.CurrentTimeZone.GetUtcOffset(localTime);

            time.PlatformId = (int)(span.TotalMinutes) - (int)time.Reserved;

        }

        /// <summary>
        /// Builds an Items-long block with at most one filled entry. Entries that are not filled
        /// stay zeroed, so their Extra is IntPtr.Zero and the free routine skips them. param1 must
        /// not be null, because its Length is read, and Items must be at least 1 when param1 is
        /// non-empty.
        /// </summary>
        public static IntPtr AllocNativeStringArray(int Items, string param1)
        {
            //declare a managed array
            NativeDimensions[] param = new NativeDimensions[Items];


            int k = 0;
            if (param1.Length > 0)
            {
                param[k].StructSize = Marshal.SizeOf(typeof(NativeDimensions));
                param[k].Top = 0x4;
                param[k].Right = 0x200;

                // The string gets its own CoTaskMem allocation, which FreeCESYNCREGTATEDPARAM
                // releases through Extra.
                param[k].Extra = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(param1);
                k = k + 1;
            }

            //allocate unmanaged memory big enough to hold all items
            int size = Items * Marshal.SizeOf(typeof(NativeDimensions));
            IntPtr ptrData = Marshal.AllocCoTaskMem(size);

            //copy the data over to the unmanaged memory block
            unsafe
            {
                // Each managed struct is copied by value into the native block in order, so the
                // block stays valid after the managed array is collected.
                NativeDimensions* ptr = (NativeDimensions*)ptrData;

                for (int i = 0; i < Items; i++)
                {
                    ptr[0] = param[i];
                    ptr++;
                }
            }

            return ptrData;
        }

        /// <summary> 
        /// Frees memory used by a NativeDimensions array. It also iterates through the array freeing any 
        /// strings pointed to by its items 
        /// </summary> 
        /// <param name="ptrData">Pointer to memory allocated with a NativeDimensions array</param> 
        /// <param name="Items">Number of NativeDimensions items at this location</param> 
        private static void FreeCESYNCREGTATEDPARAM(IntPtr ptrData, int Items)
        {
            unsafe
            {
                // A zero pointer is ignored. Otherwise Items entries are walked, so Items must not
                // exceed the count the block was allocated with.
                NativeDimensions* cptr = (NativeDimensions*)ptrData;
                if (cptr != null)
                {
                    //free off any child pointers first
                    for (int i = 0; i < Items; i++)
                    {
                        IntPtr ptrTemp = cptr[0].Extra;
                        if (ptrTemp != IntPtr.Zero)
                        {
                            Marshal.FreeCoTaskMem(ptrTemp);
                        }
                        cptr++;
                    }
                    //free the block itself
                    Marshal.FreeCoTaskMem(ptrData);
                }
            }
        }

        /// <summary> 
        /// Frees the four native arrays held by a NativeSlotTable 
        /// </summary> 
        /// <param name="cesync_param">NativeSlotTable whose arrays need to be freed</param> 
        public static void FreeNativeArgs(ref NativeSlotTable cesync_param)
        {
            // Each array's item count comes from the matching Is*Active field of the table, which
            // is passed straight through as the count.
            FreeCESYNCREGTATEDPARAM((cesync_param.FirstHandle), (cesync_param.IsFirstActive));

            FreeCESYNCREGTATEDPARAM((cesync_param.ThirdHandle), (cesync_param.IsThirdActive));

            FreeCESYNCREGTATEDPARAM((cesync_param.FourthHandle), (cesync_param.IsFourthActive));

            FreeCESYNCREGTATEDPARAM((cesync_param.SecondHandle), (cesync_param.IsSecondActive));


        }

        /// <summary>
        /// Size is deliberately left out of the check, so a record that has only its Size set still
        /// counts as empty.
        /// </summary>
        public static bool IsEmpty(DeviceVersion time)
        {
            if (time.Minor == 0 && time.PlatformId == 0 && time.Patch == 0 && time.Revision == 0 &&
                time.Major == 0 && time.Flags == 0 && time.Reserved == 0 && time.Build == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An all-zero record maps to default(DateTime) instead of throwing. Other fields are read
        /// as a UTC time and converted to local; a zero month or day still makes the DateTime
        /// constructor throw. Reserved and PlatformId are not used here.
        /// </summary>
        public static DateTime ToDateTime(DeviceVersion time)
        {
            if (IsEmpty(time))
            {
                return default(DateTime);
            }
            DateTime result = new DateTime(Convert.ToInt32(time.Build), (int)time.Major, (int)time.Minor, (int)time.Patch, (int)time.Revision, (int)time.Flags, DateTimeKind.Utc);
            result = result.ToLocalTime();
            return result;
        }

        public static void SetToNow(ref DeviceVersion time)
        {
            // The fields are filled from local time and the Reserved and PlatformId fields are
            // left untouched, unlike FillFromUtc.
            DateTime now = DateTime.Now;
            time.Size = Marshal.SizeOf((object)time);
            time.Build = (ushort)now.Year;
            time.Major = (byte)now.Month;
            time.Minor = (byte)now.Day;
            time.Patch = (byte)now.Hour;
            time.Revision = (byte)now.Minute;
            time.Flags = (byte)now.Second;
        }
        #endregion

        /// <summary>
        /// The caller must know that Extra points to a Unicode string. The read helpers below
        /// likewise assume the matching structure type.
        /// </summary>
        public static string GetString(NativeDimensions param)
        {
            return Marshal.PtrToStringUni(param.Extra);
        }

        public static NativeVolumeInfo ReadStructure(NativeDimensions param)
        {
            // PtrToStructure copies the native data, so the result does not depend on Extra
            // staying allocated.
            return (NativeVolumeInfo)Marshal.PtrToStructure(param.Extra, typeof(NativeVolumeInfo));
        }

        public static DeviceVersion ReadTimestamp(NativeDimensions param)
        {
            return (DeviceVersion)Marshal.PtrToStructure(param.Extra, typeof(DeviceVersion));
        }

        public static ProductInfo ReadRecord(NativeDimensions param)
        {
            ProductInfo record = (ProductInfo)Marshal.PtrToStructure(param.Extra, typeof(ProductInfo));
            return record;
        }

        /// <summary>
        /// Fills up to two entries, skipping null or empty strings. For example, with param1 "a",
        /// param2 null and Items 2, entry 0 carries "a" and entry 1 stays zeroed. Items must be at
        /// least the number of non-empty strings.
        /// </summary>
        public static IntPtr AllocStringPairArray(string param1, string param2, int Items)
        {
            NativeDimensions[] param = new NativeDimensions[Items];  //declare a managed array

            int k = 0;

            if (!string.IsNullOrEmpty(param1))
            {
                param[k].StructSize = Marshal.SizeOf(typeof(NativeDimensions));
                param[k].Top = 0x10;
                param[k].Right = 0x300;

                param[k].Extra = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(param1);
                k = k + 1;
            }

            if (!string.IsNullOrEmpty(param2))
            {
                param[k].StructSize = Marshal.SizeOf(typeof(NativeDimensions));
                param[k].Top = 0x10;
                param[k].Right = 0x301;

                param[k].Extra = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(param2);
                k = k + 1;
            }


            //allocate unmanaged memory big enough to hold all items
            int size = Items * Marshal.SizeOf(typeof(NativeDimensions));
            IntPtr ptrData = Marshal.AllocCoTaskMem(size);

            //copy the data over to the unmanaged memory block
            unsafe
            {
                NativeDimensions* ptr = (NativeDimensions*)ptrData;

                for (int i = 0; i < Items; i++)
                {
                    ptr[0] = param[i];
                    ptr++;
                }
            }

            return ptrData;

        }
#region intptr
        /// <summary>
        /// Allocates one ItemRef per string, each pointing to its own CoTaskMem copy of the string.
        /// The caller must release every Handle and the block with Marshal.FreeCoTaskMem. A null
        /// array throws when its Length is read.
        /// </summary>
        public static IntPtr AllocStringArray(string[] strArray)
        {
            //allocate unmanaged memory big enough to hold all items
            int size = Marshal.SizeOf(typeof(ItemRef));
            IntPtr ptrData = Marshal.AllocCoTaskMem(strArray.Length * size);

            //copy the data over to the unmanaged memory block
            unsafe
            {
                ItemRef* ptr = (ItemRef*)ptrData;

                for (int i = 0; i < strArray.Length; i++)
                {
                    (ptr)[0].Size = size;
                    (ptr)[0].Index = 2;
                    (ptr)[0].Handle = Marshal.StringToCoTaskMemUni(strArray[i]);
                    // Advancing the typed pointer moves one whole ItemRef, which matches the size
                    // used for the allocation.
                    ptr++;

                }
            }

            return ptrData;

        }
#endregion 
    }
}
