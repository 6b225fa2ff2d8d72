/*
 * Declares the change-tracking contracts for records and collections: two flag enums for row and
 * item state, two event delegates and two interfaces. It also holds small internal helpers that
 * allocate arrays, cast objects, read array lengths and return type handles. The holder classes
 * each keep one static value (connection, table, adapter, parameters, stream and others). That
 * value is null until assigned and is shared by every caller in the process, so a later assignment
 * replaces it for all readers.
 */
namespace A
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// This is the type of ITrackedCollection.Changed, and TrackedCollectionEventHandlerCast turns
    /// an object back into it.
    /// </summary>
    public delegate void TrackedCollectionEventHandler(object sender, BWD e);

    /// <summary>
    /// The values are distinct powers of two, so states can be OR-ed together and tested with a
    /// mask; for example Added | Modified is 4 + 16 = 20. None is zero and matches no single flag.
    /// </summary>
    [Flags]
    public enum RowState
    {
        None = 0,
        Detached = 1,
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16
    }

    public interface ITrackedCollection : System.Collections.ICollection, System.Collections.IEnumerable
    {
        /// <summary>
        /// 清除 Added、Modified、Deleted 的行為
        /// </summary>
        void RejectChanges();
        /// <summary>
        /// 判斷集合是否被修改
        /// </summary>
        bool Modified { get; }
        event TrackedCollectionEventHandler Changed;
    }

    internal sealed class DataRowArrayFactory
    {
        /// <summary>
        /// Elements start as null until the caller fills them.
        /// </summary>
        internal static System.Data.DataRow[] Create(int length) { return new System.Data.DataRow[length]; }
    }
    internal sealed class ByteArrayFactory
    {
        internal static byte[] Create(int length) { return new byte[length]; }
    }
    internal sealed class DataRowCast
    {
        /// <summary>
        /// A direct cast throws InvalidCastException for a non-DataRow, while a null input comes
        /// back as null.
        /// </summary>
        internal static System.Data.DataRow From(object value) { return (System.Data.DataRow)value; }
    }
    internal sealed class ByteArrayLength
    {
        /// <summary>
        /// Reading Length on a null array throws NullReferenceException.
        /// </summary>
        internal static int Of(byte[] array) { return array.Length; }
    }
    internal sealed class DisposableAs
    {
        /// <summary>
        /// Because it uses "as", a null input or an object that is not IDisposable yields null
        /// instead of an exception.
        /// </summary>
        internal static System.IDisposable From(object value) { return value as System.IDisposable; }
    }
    /// <summary>
    /// Current and Original are typed as object, so callers must cast them to the record's own
    /// type.
    /// </summary>
    public interface ITrackedRecord
    {
        void SetOwner(TVD owner);
        void AcceptChanges();
        void RejectChanges();
        void BeginEdit();
        void EndEdit();
        void CancelEdit();
        void Delete();
        void SetAdded();
        void SetModified();
        RowState State { get; }
        object Current { get; }
        object Original { get; }
        bool HasChanges { get; }
    }

    public delegate void TrackedRecordEventHandler(object sender, DWD e);

    internal sealed class ObjectConcat
    {
        /// <summary>
        /// string.Concat treats null as an empty string, so Join(null, 5) returns "5".
        /// </summary>
        internal static string Join(object first, object second) { return string.Concat(first, second); }
    }
    /// <summary>
    /// The static field starts as null and is visible to every thread; nothing here synchronizes
    /// access to it.
    /// </summary>
    internal sealed class ConnectionHolder { internal static SQLiteConnection Value; }
    internal sealed class DataTableHolder { internal static System.Data.DataTable Value; }
    internal sealed class DKKCast { internal static DKK From(object value) { return (DKK)value; } }
    internal sealed class PropertyArrayLength { internal static int Of(System.Reflection.PropertyInfo[] array) { return array.Length; } }
    internal sealed class FieldArrayLength { internal static int Of(System.Reflection.FieldInfo[] array) { return array.Length; } }
    /// <summary>
    /// Type.GetTypeFromHandle turns these handles back into Type objects for reflection checks.
    /// </summary>
    internal sealed class NonSerializedTypeHandle { internal static System.RuntimeTypeHandle Get() { return typeof(System.NonSerializedAttribute).TypeHandle; } }
    internal sealed class XmlAttributeTypeHandle { internal static System.RuntimeTypeHandle Get() { return typeof(System.Xml.Serialization.XmlAttributeAttribute).TypeHandle; } }
    internal sealed class ByteArrayHolder { internal static byte[] Value; }
    internal sealed class TrackedCollectionEventHandlerCast { internal static TrackedCollectionEventHandler From(object value) { return (TrackedCollectionEventHandler)value; } }
    internal sealed class ByteArrayTypeHandle { internal static System.RuntimeTypeHandle Get() { return typeof(byte[]).TypeHandle; } }
    internal sealed class TrackedRecordEventHandlerCast { internal static TrackedRecordEventHandler From(object value) { return (TrackedRecordEventHandler)value; } }
    internal sealed class StringTypeHandle { internal static System.RuntimeTypeHandle Get() { return typeof(string).TypeHandle; } }
    /// <summary>
    /// Unlike DisposableAs, this is a direct cast and throws InvalidCastException when the object
    /// does not implement ITrackedRecord.
    /// </summary>
    internal sealed class TrackedRecordCast { internal static ITrackedRecord From(object value) { return (ITrackedRecord)value; } }
    internal sealed class TVDHolder { internal static TVD Value; }
    internal sealed class ParameterArrayHolder { internal static SQLiteParameter[] Value; }
    internal sealed class StringArrayLength { internal static int Of(string[] array) { return array.Length; } }
    internal sealed class ObjectTypeHandle { internal static System.RuntimeTypeHandle Get() { return typeof(object).TypeHandle; } }
    internal sealed class ParameterBatchHolder { internal static SQLiteParameter[][] Value; }
    internal sealed class SQLiteParameterArrayFactory { internal static System.Data.SQLite.SQLiteParameter[] Create(int length) { return new System.Data.SQLite.SQLiteParameter[length]; } }
    internal sealed class ObjectHolder { internal static object Value; }
    internal sealed class DataAdapterHolder { internal static System.Data.SQLite.SQLiteDataAdapter Value; }
    internal sealed class TypeHolder { internal static System.Type Value; }
    internal sealed class MemoryStreamHolder { internal static System.IO.MemoryStream Value; }

    /// <summary>
    /// The bit values match RowState, but it is a separate enum, so converting between the two
    /// needs an explicit cast through the underlying integer.
    /// </summary>
    [Flags]
    public enum ItemState
    {
        None = 0,
        Detached = 1,
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16
    }
}
