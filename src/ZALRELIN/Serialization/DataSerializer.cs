namespace ZALRELIN.Serialization
{
    using A;
    using ZALRELIN.Device;

    public sealed class DataSerializer
    {
        // 私有的欄位
        private readonly System.Data.DataTable table;

        private readonly System.Type type;
        private readonly System.Reflection.FieldInfo[] fields;
        private readonly System.Reflection.PropertyInfo[] properties;
        private readonly System.Collections.Generic.Dictionary<System.Reflection.MemberInfo, System.Data.DataColumn> columns = new System.Collections.Generic.Dictionary<System.Reflection.MemberInfo, System.Data.DataColumn>();


        /// <summary>
        /// Only members whose column already exists in the table are mapped. Members with no
        /// matching column are ignored in both directions.
        /// </summary>
        public DataSerializer(System.Type type, System.Data.DataTable table)
        {
            this.table = table;
            this.type = type;
            System.Reflection.FieldInfo[] fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            System.Reflection.PropertyInfo[] properties = type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            this.MapExistingColumns(table, fields);
            this.MapExistingColumns(table, properties);
        }


        #region 將 T 轉換成 List<T>

        /// <summary>
        /// The mapped type needs a public parameterless constructor and must be assignable to T, or
        /// creating the items fails.
        /// </summary>
        public System.Collections.Generic.List<T> Deserialize<T>()
        {
            System.Reflection.ConstructorInfo constructor = this.type.GetConstructor(System.Type.EmptyTypes);
            // The list's capacity is set to the row count because each row yields exactly one
            // item.
            System.Collections.Generic.List<T> items = new System.Collections.Generic.List<T>(this.table.Rows.Count);
            foreach (System.Data.DataRow row in this.table.Rows)
            {
                T item = (T)constructor.Invoke(null);
                this.FillObject(row, (object)item);
                items.Add(item);
            }
            return items;
        }
        public object ToObject(System.Data.DataRow row)
        {
            object instance = this.CreateInstance(this.type);
            this.FillObject(row, instance);
            return instance;
        }
        private object CreateInstance(System.Type type) { return System.Activator.CreateInstance(type); }

        private void FillObject(System.Data.DataRow row, object target)
        {
            foreach (System.Collections.Generic.KeyValuePair<System.Reflection.MemberInfo, System.Data.DataColumn> pair in this.columns)
            {
                object value = row[pair.Value];
                // DBNull cells are skipped, so the member keeps whatever the constructor gave it.
                if (value != null && !(value is System.DBNull))
                {
                    this.SetMemberValue(pair.Key, target, value);
                }
            }
            {
                // After all members are set, an object implementing IDeserializationCallback
                // receives the source row as the sender argument, so it can read columns that are
                // not mapped.
                System.Runtime.Serialization.IDeserializationCallback callback = target as System.Runtime.Serialization.IDeserializationCallback;
                if (callback != null)
                {
                    callback.OnDeserialization(row);
                }
            }
        }

        /// <summary>
        /// A conversion or assignment failure affects only this member. It is written to Trace and
        /// mapping goes on with the next column.
        /// </summary>
        private void SetMemberValue(System.Reflection.MemberInfo member, object target, object value)
        {
            System.Reflection.FieldInfo field = member as System.Reflection.FieldInfo;

            if (field != null)
            {
                try
                {
                    field.SetValue(target, this.ConvertValue(member, field.FieldType, target, value));
                }
                catch (System.Exception ex)
                {
                    // 轉換時可能會出現型別不匹配的問題
                    System.Diagnostics.Trace.WriteLine(string.Format(KWD.I(996), (object)target.GetType().FullName, (object)member.Name) + ex.Message);
                }
            }
            else
            {
                System.Reflection.PropertyInfo property = member as System.Reflection.PropertyInfo;
                if (property != null)
                {
                    try
                    {
                        property.SetValue(target, this.ConvertValue(member, property.PropertyType, target, value), null);
                    }
                    catch (System.Exception ex)
                    {
                        // 轉換時可能會出現型別不匹配的問題
                        System.Diagnostics.Trace.WriteLine(string.Format(KWD.I(996), (object)target.GetType().FullName, (object)member.Name) + ex.Message);
                    }
                }
            }
        }

        private object ConvertValue(System.Reflection.MemberInfo member, System.Type memberType, object target, object value)
        {
            if (memberType == typeof(object))
            {
                return value;
            }

            // A string read into a byte[] member is treated as Base64. Text that is not Base64
            // throws FormatException, which SetMemberValue catches and traces.
            if (value is string && memberType.IsArray && memberType == typeof(byte[]))
            {
                return System.Convert.FromBase64String((string)value);
            }

            if (memberType.IsEnum)
            {
                if (value is string)
                {
                    // Enum names are matched ignoring case. An unknown name throws and is traced,
                    // and the member keeps its prior value.
                    value = System.Enum.Parse(memberType, (string)value, true);
                }
                else
                {
                    // Numeric values are cast to the enum, e.g. 2 becomes the member with value 2,
                    // even if no name is defined for it.
                    value = System.Enum.ToObject(memberType, value);
                }
            }
            else if (!memberType.IsGenericType)
            {
                if (value is System.IConvertible)
                {
                    // Converts between primitive types, e.g. Int64 42 becomes Int32 42 for an int
                    // field. A value out of range, such as 3000000000 into int, throws
                    // OverflowException and is traced.
                    value = System.Convert.ChangeType(value, memberType);
                }
                else if (memberType == typeof(string) && value is byte[])
                {
                    // The reverse of FillRow: UTF-8 bytes from a byte[] column become a string
                    // member.
                    value = System.Text.Encoding.UTF8.GetString((byte[])value);
                }
            }

            return value;
        }
        #endregion


        #region 將 List<T> 轉換成 DataTable


        /// <summary>
        /// Each item becomes a new row in the Added state, appended to this mapper's own table, and
        /// that same table is returned. Calling twice appends the rows twice.
        /// </summary>
        public System.Data.DataTable Serialize<T>(System.Collections.Generic.IList<T> items)
        {
            foreach (T item in items)
            {
                System.Data.DataRow row = this.table.NewRow();
                this.FillRow(this.type, this.fields, this.properties, (object)item, row);
                this.table.Rows.Add(row);
            }

            return this.table;
        }
        public System.Data.DataTable Serialize(object original, object current, DataItemState state)
        {

            System.Data.DataRow row = this.table.NewRow();

            // The row joins the table before it is filled, so AcceptChanges and Delete below act
            // on an attached row and its state moves through Added, Unchanged, Deleted or Modified
            // as a data adapter expects.
            this.table.Rows.Add(row);

            switch (state)
            {
                // The row stays in the Added state from Rows.Add, with only the current values.
                case DataItemState.Added:
                    this.FillRow(this.type, this.fields, this.properties, current, row);
                    break;
                // Accepting first makes the filled values the row's Original version, so Delete
                // leaves a Deleted row that still carries the values needed to find the record.
                case DataItemState.Deleted:
                    this.FillRow(this.type, this.fields, this.properties, current, row);
                    row.AcceptChanges();
                    row.Delete();
                    break;
                // Filling with the original and accepting stores the original as the Original
                // version; the edit then writes the current values, so the row ends Modified with
                // both versions.
                case DataItemState.Modified:
                    // A null string field writing to a byte[] column is skipped in FillRow, so in
                    // the second fill such a cell keeps the original's value rather than becoming
                    // DBNull.
                    this.FillRow(this.type, this.fields, this.properties, original, row);
                    row.AcceptChanges();
                    row.BeginEdit();
                    this.FillRow(this.type, this.fields, this.properties, current, row);
                    row.EndEdit();
                    break;
                // Filling and accepting leaves an Unchanged row, which a data adapter skips.
                case DataItemState.Unchanged:
                    this.FillRow(this.type, this.fields, this.properties, current, row);
                    row.AcceptChanges();
                    break;
            }

            return this.table;
        }


        #endregion


        #region 將 T 轉換成 DataRow
        private void FillRow(System.Type type, System.Reflection.FieldInfo[] fields, System.Reflection.PropertyInfo[] properties, object item, System.Data.DataRow row)
        {

            foreach (System.Collections.Generic.KeyValuePair<System.Reflection.MemberInfo, System.Data.DataColumn> pair in this.columns)
            {
                System.Reflection.FieldInfo field = pair.Key as System.Reflection.FieldInfo;
                if (field != null)
                {
                    // A string field stored in a byte[] column is written as UTF-8 bytes, the
                    // reverse of ConvertValue. A null string leaves the cell unchanged. Properties
                    // get no such conversion.
                    if (pair.Value.DataType == typeof(byte[]) && field.FieldType == typeof(string))
                    {
                        string text = (string)field.GetValue(item);
                        if (text != null)
                        {
                            row[pair.Value] = System.Text.Encoding.UTF8.GetBytes(text);
                        }
                    }
                    else
                    {
                        row[pair.Value] = field.GetValue(item);
                    }
                }
                else
                {
                    System.Reflection.PropertyInfo property = pair.Key as System.Reflection.PropertyInfo;
                    if (property != null)
                    {
                        row[pair.Value] = property.GetValue(item, null);
                    }
                }
            }
        }
        #endregion


        #region 動態組 schema
        /// <summary>
        /// Members marked [NonSerialized] are never mapped. A non-empty XmlAttribute name overrides
        /// the member name as the column name.
        /// </summary>
        private void MapExistingColumn(System.Data.DataTable table, System.Reflection.MemberInfo member)
        {
            System.NonSerializedAttribute nonSerialized = (System.NonSerializedAttribute)System.Attribute.GetCustomAttribute(member, typeof(System.NonSerializedAttribute), true);
            if (nonSerialized == null)
            {
                System.Xml.Serialization.XmlAttributeAttribute attribute = (System.Xml.Serialization.XmlAttributeAttribute)System.Attribute.GetCustomAttribute(member, typeof(System.Xml.Serialization.XmlAttributeAttribute), true);
                string name;
                if (attribute != null && !string.IsNullOrEmpty(attribute.AttributeName))
                {
                    name = attribute.AttributeName;
                }
                else
                {
                    name = member.Name;
                }
                // The string indexer of DataColumnCollection returns null when no column matches,
                // and falls back to a case-insensitive match.
                System.Data.DataColumn column = table.Columns[name];
                if (column != null)
                {
                    // Dictionary.Add throws on a repeated key, so each member is mapped once.
                    this.columns.Add(member, column);
                }
            }
        }


        /// <summary>
        /// Unlike MapExistingColumn, a missing column is created with the member's type, so every
        /// member not marked [NonSerialized] gets a column.
        /// </summary>
        private void MapOrAddColumn(System.Data.DataTable table, System.Reflection.MemberInfo member, System.Type columnType)
        {
            System.NonSerializedAttribute nonSerialized = (System.NonSerializedAttribute)System.Attribute.GetCustomAttribute(member, typeof(System.NonSerializedAttribute), true);
            if (nonSerialized == null)
            {
                System.Xml.Serialization.XmlAttributeAttribute attribute = (System.Xml.Serialization.XmlAttributeAttribute)System.Attribute.GetCustomAttribute(member, typeof(System.Xml.Serialization.XmlAttributeAttribute), true);
                string name;
                if (attribute != null && !string.IsNullOrEmpty(attribute.AttributeName))
                {
                    name = attribute.AttributeName;
                }
                else
                {
                    name = member.Name;
                }
                System.Data.DataColumn column = table.Columns[name];
                if (column == null)
                {
                    column = table.Columns.Add(name, columnType);
                }
                this.columns.Add(member, column);
            }
        }

        // 遍歷每一個欄位 、屬性
        private void MapExistingColumns(System.Data.DataTable table, System.Reflection.FieldInfo[] members)
        {
            foreach (System.Reflection.FieldInfo field in members)
            {

                this.MapExistingColumn(table, field);
            }
        }

        private void MapExistingColumns(System.Data.DataTable table, System.Reflection.PropertyInfo[] members)
        {
            foreach (System.Reflection.PropertyInfo property in members)
            {
                this.MapExistingColumn(table, property);
            }
        }

        private void MapOrAddColumns(System.Data.DataTable table, System.Reflection.FieldInfo[] members)
        {
            foreach (System.Reflection.FieldInfo field in members)
            {

                this.MapOrAddColumn(table, field, field.FieldType);
            }
        }

        private void MapOrAddColumns(System.Data.DataTable table, System.Reflection.PropertyInfo[] members)
        {
            foreach (System.Reflection.PropertyInfo property in members)
            {

                this.MapOrAddColumn(table, property, property.PropertyType);
            }
        }


        #endregion 動態組 schema


    }

}

namespace A
{
    /// <summary>
    /// The serializer's hidden string table; its encoded resource is not part of this source.
    /// </summary>
    internal sealed class KWD
    {
        internal static string I(int index)
        {
            throw new System.NotSupportedException("The hidden string table is not part of this source (entry " + index + ").");
        }
    }
}
