/*
 * Reads and writes device items through the PimDatabase base class: PimItemReader handles contact
 * items and SmsReader handles SMS and MMS messages in one message box. Each read method points a
 * list field at its output, calls ReadFolders, and collects the entries added by the ProcessEntry
 * override. Each ProcessEntry override fetches native data into a struct whose size field is set
 * first, wraps it in a managed item and frees the native data. Writes go the other way: the item
 * is packed into a native struct, passed to AddItem, and every unmanaged buffer allocated for it
 * is released in a finally block.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Symbian;
using System.Runtime.InteropServices;

namespace Contacts
{
    class PimItemReader : PimDatabase
    {
        /// <summary>
        /// Handed to every ContactItem built in ProcessEntry.
        /// </summary>
        private ContactManager contactManager;

        private MobileDevice device;

        /// <summary>
        /// Points at the list being filled only while ReadItems runs and is null otherwise, so
        /// ProcessEntry depends on being reached from inside ReadItems.
        /// </summary>
        private List<ContactItem> items;

        public PimItemReader(ContactManager contactManager) : base(contactManager.Session.Connection.DeviceInfo.PSN, 1)
        {
            this.contactManager = contactManager;
            this.device = contactManager.Session;
        }

        public List<ContactItem> ReadItems(int startIndex, int count)
        {
            // A fresh list per call, so results never carry over between reads.
            var result = new List<ContactItem>();
            try
            {
                this.items = result;
                Trace.WriteLine("Symbian Get SMSs Begin...");
                this.ReadFolders(startIndex, count);
                Trace.WriteLine("Symbian Get SMSs End.");
            }
            catch (Exception ex)
            {
                // Exceptions are traced and swallowed, so the caller gets whatever entries were
                // added before the failure, possibly an empty list.
                Trace.WriteLine("Symbian Get SMSs Failed: " + ex.Message + "调用Stack:");
            }
            items = null;

            return result;
        }

        public bool Update(ContactItem item)
        {
            return this.WriteItem(item);
        }

        public bool Add(ContactItem item)
        {
            // Add differs from Update only by zeroing ItemId before the same write.
            item.ItemId = 0;
            return this.WriteItem(item);
        }

        private bool WriteItem(ContactItem item)
        {
            // The native table is built before the try, so it is freed whether AddItem returns
            // true, false or throws.
            NativeSlotTable uiData = item.ToNative();
            try
            {
                return this.AddItem(item, uiData);
            }
            finally
            {
                NativeInterop.FreeNativeArgs(ref uiData);
            }
        }

        protected override void ProcessEntry(ItemIdentifier entry, IntPtr itemPtr)
        {
            int hr;
            NativeSlotTable info;

            info = default(NativeSlotTable);
            // StructSize must hold the marshalled size before GetPimData is called.
            info.StructSize = Marshal.SizeOf(info);

            hr = ComNative.GetPimData(itemPtr, ref entry, 0, 1, ref info);
            // A negative result skips the item and only logs the error; reading continues with
            // later entries.
            if (hr >= 0)
            {
                ContactItem item = new ContactItem(this.contactManager, info, entry);
                items.Add(item);
            }
            else
            {
                Trace.TraceError("{0}调用失败：“{1}”", System.Reflection.MethodInfo.GetCurrentMethod(), hr);
            }

            // The native data is released even when GetPimData failed.
            hr = ComNative.FreePimData(handle, 1, ref info);
            if (hr < 0)
            {
                Trace.TraceError("{0}调用失败：“{1}”", System.Reflection.MethodInfo.GetCurrentMethod(), hr);
            }
        }
    }

    class SmsReader : PimDatabase
    {
        private SmsManager smsManager;

        /// <summary>
        /// One list is kept for the reader's lifetime: it is never reset between reads and is
        /// cleared only on Dispose.
        /// </summary>
        private List<SmsItem> messages;

        public SmsReader(SmsManager smsManager, SmsType type) : base(smsManager.Device.Connection.DeviceInfo.PSN, 0)
        {
            this.smsManager = smsManager;
            this.messages = new List<SmsItem>();
            // The box is opened at construction, so the reader can be read from straight away.
            this.SetMessageBox(type);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The list is cleared after the base has disposed.
            this.messages.Clear();
        }

        public void SetMessageBox(SmsType type)
        {
            // Types other than SMS and MMS open box 0.
            int box = 0;
            // SMS maps to box 4 and MMS to box 5; ProcessEntry dispatches on these same two
            // values.
            if (type == SmsType.SMS)
            {
                box = 4;
            }
            else if (type == SmsType.MMS)
            {
                box = 5;
            }

            base.Open(box);
        }

        public List<SmsItem> ReadMessages(int startIndex, int count)
        {
            try
            {
                Trace.WriteLine("Symbian Get MMSs Begin...");
                this.ReadFolders(startIndex, count);
                Trace.WriteLine("Symbian Get MMSs End.");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Symbian Get MMSs Failed: " + ex.Message + "调用Stack:");
            }

            // The field itself is returned, so repeated calls append to and return the same list
            // instance, and failures leave a partial list.
            return this.messages;
        }

        /// <summary>
        /// Only SMS and MMS types can be written; any other type returns false without
        /// touching the device.
        /// </summary>
        public bool Save(SmsItem message)
        {
            bool result;
            if (message.SmsType == SmsType.SMS)
            {
                result = this.WriteSms(message);
            }
            else
            {
                if (message.SmsType == SmsType.MMS)
                {
                    result = this.WriteMms(message);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        public bool Add(SmsItem message)
        {
            // ItemId is zeroed first; the SMS and MMS dispatch then matches Save.
            message.ItemId = 0;
            bool result;
            if (message.SmsType == SmsType.SMS)
            {
                result = this.WriteSms(message);
            }
            else
            {
                if (message.SmsType == SmsType.MMS)
                {
                    result = this.WriteMms(message);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        private bool WriteSms(SmsItem message)
        {
            try
            {
                ObjectHeader uiData;

                uiData = default(ObjectHeader);
                uiData.Size = Marshal.SizeOf(uiData);

                BitFields.SetNibble0(ref uiData.Version, 1);
                BitFields.SetNibble1(ref uiData.Version, 64);
                try
                {
                    // The number is only written when present; IsValid then flags a one-element
                    // native string array in Data.
                    if (!string.IsNullOrEmpty(message.Number))
                    {
                        uiData.IsValid = 1;
                        string[] array = new string[1];
                        array[0] = message.Number;
                        uiData.Data = NativeInterop.AllocStringArray(array);
                    }
                    if (!string.IsNullOrEmpty(message.Body))
                    {
                        // Kind holds the body length in bytes of UTF-16 text, for example "Hi"
                        // gives 4, matching the buffer StringToCoTaskMemUni allocates.
                        uiData.Kind = message.Body.Length * 2;
                        uiData.Handle = Marshal.StringToCoTaskMemUni(message.Body);
                    }
                    else
                    {
                        uiData.Kind = 0;
                        uiData.Handle = IntPtr.Zero;
                    }
                    int status = 0;
                    // Status starts from the read flag, 5 for read and 4 for unread, and the
                    // switch below overrides it for four send states; for example an unread
                    // message whose SendState is Sent ends up with 6, while any other send state
                    // keeps 4 or 5.
                    if (message.Read)
                    {
                        status = 5;
                    }
                    else
                    {
                        status = 4;
                    }
                    int num2 = 3;
                    switch (message.SendState)
                    {
                    case SmsSendState.Fail:
                        status = 2;
                        break;
                    case SmsSendState.Sent:
                        status = 6;
                        break;
                    case SmsSendState.Error:
                        status = 7;
                        break;
                    case SmsSendState.NoService:
                        status = 12;
                        break;
                    }
                    BitFields.SetNibble2(ref uiData.Version, status);
                    BitFields.SetNibble3(ref uiData.Version, num2);
                    // DateTime.MinValue means no time was given, so the current time is stored
                    // instead.
                    if (message.Time != DateTime.MinValue)
                    {
                        NativeInterop.FillFromUtc(message.Time, ref uiData.Flags);
                    }
                    else
                    {
                        NativeInterop.SetToNow(ref uiData.Flags);
                    }
                    if (!this.AddItem(message, uiData))
                    {
                        return false;
                    }
                }
                finally
                {
                    // Handle and Data start at zero from the default struct, so only buffers that
                    // were actually allocated are freed.
                    if (uiData.Handle != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(uiData.Handle);
                    }
                    if (uiData.Data != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(uiData.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including from AddItem, is rethrown as a device write exception;
                // the method otherwise returns false when AddItem does and true when it succeeds.
                throw new SymbianSetInfoToDeviceException("WriteMMs: " + ex.Message);
            }

            return true;
        }

        private bool WriteMms(SmsItem message)
        {
            try
            {
                ObjectDescriptor uiData;
                uiData = default(ObjectDescriptor);
                uiData.Size = Marshal.SizeOf(uiData);

                BitFields.SetNibble0(ref uiData.Version, 1);
                BitFields.SetNibble1(ref uiData.Version, 64);
                // The fourth version nibble is fixed at 3 here, the same value WriteSms writes
                // there.
                BitFields.SetNibble3(ref uiData.Version, 3);

                try
                {
                    if (!string.IsNullOrEmpty(message.Number))
                    {
                        uiData.IsValid = 1;
                        string[] array = new string[1];
                        array[0] = message.Number;
                        uiData.Data = NativeInterop.AllocStringArray(array);
                    }
                    if (message.Body.Length > 0)
                    {
                        // Kind is the byte count of MMSData, which is copied verbatim into a new
                        // unmanaged buffer.
                        uiData.Kind = message.MMSData.Length;
                        uiData.Handle = Marshal.AllocCoTaskMem(uiData.Kind);
                        Marshal.Copy(message.MMSData, 0, uiData.Handle, uiData.Kind);
                    }
                    // Same status mapping as WriteSms: read flag first, then overridden by the
                    // Fail, Sent, Error and NoService send states.
                    int status = 0;
                    if (message.Read)
                    {
                        status = 5;
                    }
                    else
                    {
                        status = 4;
                    }
                    switch (message.SendState)
                    {
                    case SmsSendState.Fail:
                        status = 2;
                        break;
                    case SmsSendState.Sent:
                        status = 6;
                        break;
                    case SmsSendState.Error:
                        status = 7;
                        break;
                    case SmsSendState.NoService:
                        status = 12;
                        break;
                    }
                    BitFields.SetNibble2(ref uiData.Version, status);

                    // Unlike WriteSms, the message's own Time is not used; the current time is
                    // always stored.
                    NativeInterop.SetToNow(ref uiData.Flags);

                    if (!this.AddItem(message, uiData))
                    {
                        return false;
                    }
                }
                finally
                {
                    if (uiData.Handle != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(uiData.Handle);
                    }
                    if (uiData.Data != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(uiData.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SymbianSetInfoToDeviceException("WriteMM7s: " + ex.Message);
            }

            return true;
        }

        protected override void ProcessEntry(ItemIdentifier entry, IntPtr itemPtr)
        {
            // Only modes 4 and 5 are parsed; entries in any other mode are ignored.
            switch (storageMode)
            {
            case 4:
                this.ParseSms(entry, itemPtr);
                break;
            case 5:
                this.ParseMms(entry, itemPtr);
                break;
            default:
                break;
            }
        }

        private bool ParseSms(ItemIdentifier entry, IntPtr itemPtr)
        {
            ObjectHeader info;
            info = default(ObjectHeader);
            info.Size = Marshal.SizeOf(info);
            // Both the outer struct and its nested Flags struct need their sizes set before
            // GetPimData is called.
            info.Flags.Size = Marshal.SizeOf(info.Flags);
            int hr = ComNative.GetPimData(itemPtr, ref entry, 0, 1, ref info);
            // The result only reports whether the fetch succeeded; a failed FreePimData below is
            // logged but does not change it.
            bool result = hr >= 0;
            if (result)
            {
                SmsItem item = new SmsItem(info, entry);
                messages.Add(item);
            }
            hr = ComNative.FreePimData(handle, 1, ref info);
            if (hr < 0)
            {
                Trace.TraceError("{0}调用失败：“{1}”", System.Reflection.MethodInfo.GetCurrentMethod(), hr);
            }
            return result;
        }

        private bool ParseMms(ItemIdentifier entry, IntPtr itemPtr)
        {
            ObjectDescriptor info;
            info = default(ObjectDescriptor);
            // Only the outer size is set here, unlike ParseSms, which also sizes Flags.
            info.Size = Marshal.SizeOf(info);
            int hr = ComNative.GetPimData(itemPtr, ref entry, 0, 1, ref info);
            bool result = hr >= 0;
            if (result)
            {
                SmsItem item = new SmsItem(info, entry);
                messages.Add(item);
            }
            hr = ComNative.FreePimData(handle, 1, ref info);
            if (hr < 0)
            {
                Trace.TraceError("{0}调用失败：“{1}”", System.Reflection.MethodInfo.GetCurrentMethod(), hr);
            }
            return result;
        }
    }
}
