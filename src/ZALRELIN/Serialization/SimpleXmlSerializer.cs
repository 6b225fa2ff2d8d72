/*
 * Maps the public instance fields and properties of objects to and from XmlElement trees by
 * reflection, steered by the System.Xml.Serialization attributes on each member. Deserialize
 * creates the object with its parameterless constructor. Members marked XmlAttribute are read from
 * attributes, XmlText from inner text, and XmlIgnore members are skipped. All other members come
 * from a child element, recursing into nested objects, arrays and collections, and
 * DeserializeMember converts and assigns each value. Serialize walks the same members the other
 * way, skipping nulls and values equal to their DefaultValue, while the overloads taking a second
 * object write only members whose value differs from it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using App.BinaryPlist;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Has no fields, so each call depends only on its arguments and on reflection over their
	/// types.
	/// </summary>
	public sealed class SimpleXmlSerializer
	{
		public SimpleXmlSerializer()
		{
		}

		/// <summary>
		/// objType needs a public parameterless constructor, because Construct uses
		/// Activator.CreateInstance and lets its exception propagate.
		/// </summary>
		public object Deserialize(XmlElement Node, Type objType)
		{
			object obj = Construct(objType);
			Deserialize(Node, obj, objType);
			return obj;
		}

		public void Deserialize(XmlElement Node, object obj)
		{
			// Uses the runtime type, so members declared on a derived class are read even when the
			// caller holds a base-typed reference.
			Type objType = obj.GetType();
			Deserialize(Node, obj, objType);
		}

		public void Deserialize(XmlElement Node, object obj, Type objType)
		{
			FieldInfo[] fields = objType.GetFields(BindingFlags.Instance | BindingFlags.Public);
			PropertyInfo[] properties = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			// Fields are filled before properties, so a property that maps to the same XML as a
			// field is assigned last and wins.
			DeserializeMembers(Node, obj, fields);
			DeserializeMembers(Node, obj, properties);
			// Runs only after every member has been assigned, and receives the source XmlElement
			// as its sender argument.
			if (obj is IDeserializationCallback)
			{
				(obj as IDeserializationCallback).OnDeserialization(Node);
			}
		}

		/// <summary>
		/// Yields null for member kinds other than fields and properties; the callers here pass
		/// only those two kinds.
		/// </summary>
		private Type GetMemberType(MemberInfo m)
		{
			FieldInfo fieldInfo = m as FieldInfo;
			if (fieldInfo != null)
			{
				return fieldInfo.FieldType;
			}

			PropertyInfo propertyInfo = m as PropertyInfo;
			if (propertyInfo != null)
			{
				return propertyInfo.PropertyType;
			}

			return null;
		}

		private void DeserializeMembers(
			XmlElement Node,
			object obj,
			MemberInfo[] members)
		{
			// Picks one source per member. Arrays other than byte[] go to DeserializeArray
			// whatever their attributes, and members with no custom attributes go to the
			// child-element lookup. Otherwise the first XmlAttribute, XmlText or XmlIgnore in
			// attribute order decides. A member carrying only other attributes, such as XmlElement
			// or DefaultValue, falls back to the child-element lookup.
			foreach (MemberInfo memberInfo in members)
			{
				Type memberType = GetMemberType(memberInfo);
				// byte[] is excluded because DeserializeMember decodes it from base64 text instead
				// of reading it as a list of items.
				if (memberType.IsArray && memberType != typeof(byte[]))
				{
					DeserializeArray(Node, obj, memberInfo, memberType);
					continue;
				}

				object[] customAttributes = memberInfo.GetCustomAttributes(true);
				if (customAttributes.Length == 0)
				{
					DeserializeNotXml(Node, obj, memberInfo, memberType);
					continue;
				}

				bool parseAttr = true;
				foreach (Attribute attr in customAttributes)
				{
					if (attr is XmlAttributeAttribute)
					{
						XmlAttributeAttribute att = (XmlAttributeAttribute)attr;
						string name = att.AttributeName;
						if (string.IsNullOrEmpty(name))
						{
							name = memberInfo.Name;
						}
						// When the attribute is absent, the member keeps whatever value the
						// constructor gave it.
						if (Node.HasAttribute(name))
						{
							DeserializeMember(memberInfo, obj, Node.GetAttribute(name));
						}

						parseAttr = false;
						break;
					}
					else if (attr is XmlTextAttribute)
					{
						// Empty inner text leaves the member unchanged instead of assigning an
						// empty string.
						if (!string.IsNullOrEmpty(Node.InnerText))
						{
							DeserializeMember(memberInfo, obj, Node.InnerText);
						}

						parseAttr = false;
						break;
					}
					else if (attr is XmlIgnoreAttribute)
					{
						parseAttr = false;
						break;
					}
				}

				if (parseAttr)
				{
					DeserializeNotXml(Node, obj, memberInfo, memberType);
				}
			}
		}

		/// <summary>
		/// First compares the text against each XmlEnum name, ignoring case. It then falls back to
		/// Enum.Parse ignoring case, which accepts member names and numeric strings. If that throws
		/// ArgumentException, the input is returned unchanged rather than raising.
		/// </summary>
		public object XmlValueToEnumValue(Type enumType, object value)
		{
			FieldInfo[] efields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
			foreach (FieldInfo eMemberInfo in efields)
			{
				XmlEnumAttribute xAttr = (XmlEnumAttribute)Attribute.GetCustomAttribute(eMemberInfo, typeof(XmlEnumAttribute), true);
				if (xAttr != null)
				{
					if (string.Compare(xAttr.Name, value.ToString(), true) == 0)
					{
						return enumType.InvokeMember(eMemberInfo.Name, BindingFlags.GetField, null, value, null);
					}
				}
			}

			try
			{
				return Enum.Parse(enumType, value.ToString(), true);
			}
			catch (ArgumentException)
			{
				return value;
			}
		}

		/// <summary>
		/// Converts the value to the declared member type and assigns it. A string bound for a
		/// byte[] member is base64-decoded first, and members of generic type receive the value as
		/// built, such as a collection from DeserializeContainer. Any exception while decoding,
		/// converting or setting is caught and traced with the owner type and member name, so one
		/// bad member does not stop the others.
		/// </summary>
		private void DeserializeMember(
			MemberInfo memberInfo,
			object obj,
			object value)
		{
			FieldInfo fieldInfo = memberInfo as FieldInfo;
			if (fieldInfo != null)
			{
				try
				{
					if (value is string)
					{
						if (fieldInfo.FieldType.IsArray)
						{
							if (fieldInfo.FieldType == typeof(byte[]))
							{
								value = Convert.FromBase64String((string)value);
							}
						}
					}

					// Convert.ChangeType turns text such as "42" into 42 for an int member. A
					// value whose type already matches the member, such as a built array or nested
					// object, passes through unchanged.
					if (!fieldInfo.FieldType.IsGenericType)
						value = Convert.ChangeType(value, fieldInfo.FieldType);
					fieldInfo.SetValue(obj, value);
				}
				catch (Exception exc)
				{
					Trace.WriteLine(String.Format(StringTable.ReadString(1079), obj.GetType().FullName, memberInfo.Name) + exc.Message);
				}
				return;
			}
			PropertyInfo propertyInfo = memberInfo as PropertyInfo;
			if (propertyInfo != null)
			{
				try
				{
					if (value is string)
					{
						if (propertyInfo.PropertyType.IsArray)
						{
							if (propertyInfo.PropertyType == typeof(byte[]))
							{
								value = Convert.FromBase64String((string)value);
							}
						}
					}
					if(!propertyInfo.PropertyType.IsGenericType)
						value = Convert.ChangeType(value, propertyInfo.PropertyType);
					propertyInfo.SetValue(obj, value, null);
				}
				catch (Exception exc)
				{
					Trace.WriteLine(string.Format(StringTable.ReadString(1079), obj.GetType().FullName, memberInfo.Name) + exc.Message);
				}
			}
		}

		/// <summary>
		/// With XmlElement, the items sit directly under the parent node. With XmlArray or no
		/// attribute, they sit inside a wrapper child found by case-insensitive name. Clearing name
		/// in that case makes DeserializeArrayMember take the item name from XmlArrayItem or the
		/// element type. For example, an Item[] member named Items with no attributes reads the
		/// &lt;Item&gt; children of the &lt;Items&gt; element.
		/// </summary>
		private void DeserializeArray(XmlElement parentNode, object parentObj, MemberInfo memberInfo, Type memberType)
		{
			string name = string.Empty;

			XmlElementAttribute elementAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlElementAttribute), true);
			if (elementAttr != null)
			{
				name = elementAttr.ElementName;
			}
			else
			{
				XmlArrayAttribute arrayAttr = (XmlArrayAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayAttribute), true);
				if (arrayAttr != null)
				{
					name = arrayAttr.ElementName;
				}
			}

			if (string.IsNullOrEmpty(name))
			{
				name = memberInfo.Name;
			}

			XmlElement arrayElement;
			if (elementAttr != null)
			{
				arrayElement = parentNode;
			}
			else
			{
				arrayElement = GetFirstElement(parentNode, name);
				name = string.Empty;
			}

			// With no wrapper element present, the member is left untouched rather than set to an
			// empty array.
			if (arrayElement != null)
			{
				System.Array array = null;
				array = (System.Array)DeserializeArrayMember(arrayElement, memberInfo, memberType, name);
				DeserializeMember(memberInfo, parentObj, array);
			}
		}

		/// <summary>
		/// Matches the first child node of any kind, ignoring case. A matching element is built by
		/// DeserializeNotXmlMember, while any other matching node kind contributes only its inner
		/// text.
		/// </summary>
		private void DeserializeNotXml(XmlElement parentNode, object parentObj, MemberInfo memberInfo, Type memberType)
		{
			string name = string.Empty;

			XmlElementAttribute elementAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlElementAttribute), true);
			if (elementAttr != null)
			{
				name = elementAttr.ElementName;
			}

			if (string.IsNullOrEmpty(name))
			{
				name = memberInfo.Name;
			}

			XmlNode subNode = GetFirstChildNode(parentNode, name);
			XmlElement subElement = subNode as XmlElement;
			if(subElement!=null)
			{
				object value = DeserializeNotXmlMember(subElement, memberInfo, memberType);
				DeserializeMember(memberInfo, parentObj, value);
			}
			else if(subNode!=null)
			{
				DeserializeMember(memberInfo, parentObj, subNode.InnerText);
			}
		}

		/// <summary>
		/// The order of checks matters. Nested types that are not enums recurse as objects even
		/// when they are value types. Other value types and primitives come back as raw text for
		/// DeserializeMember to convert. string and byte[] are caught before the IEnumerable test,
		/// so they are never treated as collections.
		/// </summary>
		private object DeserializeNotXmlMember(
			XmlElement Node,
			MemberInfo memberInfo,
			Type memberType)
		{
			object obj = null;
			if (memberType.IsNested && !memberType.IsEnum)
			{
				obj = Deserialize(Node, memberType);
			}
			else if (memberType.IsEnum)
			{
				obj = XmlValueToEnumValue(memberType, Node.InnerText);
			}
			else if (memberType.IsValueType)
			{
				obj = Node.InnerText;
			}
			else if (memberType.IsPrimitive || memberType == typeof(string) || memberType == typeof(byte[]))
			{
				obj = Node.InnerText;
			}
			else if (IsContainer(memberType, typeof(System.Collections.IEnumerable)))
			{
				obj = DeserializeContainer(Node, memberInfo, memberType);
			}
			else
			{
				obj = Deserialize(Node, memberType);
			}
			return obj;
		}

		/// <summary>
		/// Unlike the member path, non-nested value types are converted here, because the result is
		/// stored in a typed array; "3" with an int item type gives 3.
		/// </summary>
		private object DeserializeArrayItem(
			XmlElement Node,
			Type itemType)
		{
			object obj = null;
			if (itemType.IsEnum)
			{
				obj = XmlValueToEnumValue(itemType, Node.InnerText);
			}
			else if (!itemType.IsNested && itemType.IsValueType)
			{
				obj = Convert.ChangeType(Node.InnerText, itemType);
			}
			else if (itemType.IsPrimitive || itemType == typeof(string))
			{
				obj = Node.InnerText;
			}
			else
			{
				obj = Deserialize(Node, itemType);
			}
			return obj;
		}

		/// <summary>
		/// Considers element nodes only and compares names ignoring case.
		/// </summary>
		private XmlElement GetFirstElement(XmlElement parentNode, string name)
		{
			foreach (XmlNode childNode in parentNode.ChildNodes)
			{
				XmlElement childElement = childNode as XmlElement;
				if (childElement != null)
				{
					if (string.Compare(childNode.Name, name, true) == 0)
					{
						return childElement;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike GetFirstElement, this returns any matching node kind, which lets
		/// DeserializeNotXml fall back to inner text.
		/// </summary>
		private XmlNode GetFirstChildNode(XmlElement parentNode, string name)
		{
			foreach (XmlNode childNode in parentNode.ChildNodes)
			{
				if (string.Compare(childNode.Name, name, true) == 0)
				{
					return childNode;
				}
			}

			return null;
		}

		/// <summary>
		/// GetInterfaces also lists inherited interfaces, so any type implementing
		/// IEnumerable&lt;T&gt; matches IEnumerable too.
		/// </summary>
		private bool IsContainer(Type type, Type interfaceType)
		{
			foreach (Type implemented in type.GetInterfaces())
			{
				if (implemented == interfaceType)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An empty itemName is taken from XmlArrayItem, whose Type can also override the element
		/// type, or else from the element type's name. Item names are compared case-sensitively,
		/// unlike the wrapper lookup. When no child matches, the result is an empty typed array,
		/// not null.
		/// </summary>
		private object DeserializeArrayMember(
			XmlElement Node,
			MemberInfo memberInfo,
			Type memberType,
			string itemName)
		{
			Type itemType = memberType.GetElementType();
			if (string.IsNullOrEmpty(itemName))
			{
				XmlArrayItemAttribute arrAttr = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayItemAttribute), true);
				if (arrAttr != null)
				{
					itemName = arrAttr.ElementName;
					if (arrAttr.Type != null)
					{
						itemType = arrAttr.Type;
					}
				}
				else
				{
					itemName = itemType.Name;
				}
			}

			ArrayList arrayList = new ArrayList();
			foreach (XmlNode childNode in Node.ChildNodes)
			{
				XmlElement childElement = childNode as XmlElement;
				if (childElement != null)
				{
					if (childElement.Name == itemName)
					{
						object obj = DeserializeArrayItem(childElement, itemType);
						arrayList.Add(obj);
					}
				}
			}

			return arrayList.ToArray(itemType);
		}

		private object DeserializeContainer(
			XmlElement Node,
			MemberInfo memberInfo,
			Type memberType)
		{
			// Creates the collection first, so even when no items are read the member receives an
			// empty instance.
			IEnumerable obj = (IEnumerable)Construct(memberType);
			// Looks up a public method whose name comes from StringTable, first taking object. For
			// a generic type with one type argument, it then looks for a method taking that
			// argument.
			MethodInfo addMethod = memberType.GetMethod(StringTable.ReadString(1132), new Type[] { typeof(object) });
			if (addMethod == null && memberType.IsGenericType && memberType.GetGenericArguments().Length == 1)
				addMethod = memberType.GetMethod(StringTable.ReadString(1132), memberType.GetGenericArguments());
			XmlArrayItemAttribute itemAttr = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayItemAttribute), true);
			// Items are read only when the member has XmlArrayItem and the method was found;
			// otherwise the collection stays empty.
			if (itemAttr != null)
			{
				if (addMethod != null)
				{
					string itemName = itemAttr.ElementName;
					Type itemType = itemAttr.Type ?? addMethod.GetParameters()[0].ParameterType;
					foreach (XmlNode childNode in Node.ChildNodes)
					{
						// The item name comes from the XmlArrayItem name, then the XmlRoot name of
						// the item type, then the type name. It is settled on the first pass and
						// reused for later children.
						if (string.IsNullOrEmpty(itemName))
						{
							XmlRootAttribute rootAttr =
								(XmlRootAttribute)Attribute.GetCustomAttribute(itemType, typeof(XmlRootAttribute), true);
							if (rootAttr != null)
							{
								itemName = rootAttr.ElementName;
							}
						}
						if (string.IsNullOrEmpty(itemName))
						{
							itemName = itemType.Name;
						}

						if (childNode.NodeType == XmlNodeType.Element)
						{
							// Matches case-sensitively and skips non-element children such as text
							// or comments.
							if (itemName == childNode.Name)
							{
								XmlElement item = (XmlElement)childNode;
								object o = DeserializeArrayItem(item, itemType);
								addMethod.Invoke(obj, new object[] { o });
							}
						}
					}
				}
			}

			return obj;
		}

		/// <summary>
		/// Throws if t has no public parameterless constructor; nothing here catches it.
		/// </summary>
		private object Construct(Type t)
		{
			return Activator.CreateInstance(t);
		}

		/// <summary>
		/// The caller guarantees value is non-null. Values equal to their DefaultValue are not
		/// written at all, so on reading the member keeps its constructor value.
		/// </summary>
		private void SerializeMember(
			XmlElement Node,
			object obj,
			MemberInfo memberInfo,
			object value)
		{
			Type memberType = value.GetType();

			if (IsDefaultValue(memberInfo, memberType, value))
				return;

			string name = string.Empty;

			XmlElementAttribute elementAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlElementAttribute), true);
			if (elementAttr != null)
			{
				name = elementAttr.ElementName;
			}
			else
			{
				XmlArrayAttribute arrayAttr = (XmlArrayAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayAttribute), true);
				if (arrayAttr != null)
				{
					name = arrayAttr.ElementName;
				}
			}

			if (string.IsNullOrEmpty(name))
			{
				name = memberInfo.Name;
			}

			// For an array with XmlElement and no name, the items are written straight into Node.
			// With a name, each item becomes a sibling element of that name, matching how
			// DeserializeArray reads XmlElement arrays.
			if (memberType.IsArray && elementAttr != null)
			{
				if (string.IsNullOrEmpty(elementAttr.ElementName))
				{
					SerializeArrayMember(Node, memberInfo, memberType, value);
				}
				else
				{
					SerializeContainerMember(Node, memberInfo, (System.Array)value, name);
				}
			}
			else
			{
				// Every other value gets its own wrapper element, so Node must belong to a
				// document for OwnerDocument to create it.
				XmlElement encloseElement = Node.OwnerDocument.CreateElement(name);
				Node.AppendChild(encloseElement);
				SerializeArrayMember(encloseElement, memberInfo, memberType, value);
			}
		}

		/// <summary>
		/// Non-nested primitives, value types, strings and enums are written as ToString text.
		/// GetMemberValue has already turned XmlEnum-named enums and byte[] into strings, so those
		/// arrive here as text. Enumerables are expanded item by item, and anything else recurses
		/// as an object.
		/// </summary>
		private void SerializeArrayMember(
			XmlElement Node,
			MemberInfo memberInfo,
			Type memberType,
			object value)
		{
			if ((!memberType.IsNested || memberType.IsEnum) && (memberType.IsPrimitive || value is string || memberType.IsValueType))
			{
				Node.InnerText = value.ToString();
			}
			else if (value is System.Collections.IEnumerable)
			{
				SerializeContainer(Node, memberInfo, (System.Collections.IEnumerable)value);
			}
			else
			{
				Serialize(Node, value);
			}
		}

		/// <summary>
		/// Writes one element per array item. valueType, which can come from XmlArrayItem.Type,
		/// steers how each item is formatted, not the item's runtime type.
		/// </summary>
		private void SerializeContainerMember(
			XmlElement Node,
			MemberInfo memberInfo,
			System.Array value,
			string itemName)
		{
			Type valueType = value.GetType().GetElementType();

			if (string.IsNullOrEmpty(itemName))
			{
				XmlArrayItemAttribute itemAttr =
					(XmlArrayItemAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayItemAttribute), true);
				if (itemAttr != null)
				{
					itemName = itemAttr.ElementName;
					if (itemAttr.Type != null)
					{
						valueType = itemAttr.Type;
					}
				}
				else
				{
					itemName = valueType.Name;
				}
			}

			foreach (object item in value)
			{
				XmlElement encloseElement = Node.OwnerDocument.CreateElement(itemName);
				Node.AppendChild(encloseElement);
				SerializeArrayMember(encloseElement, memberInfo, valueType, item);
			}
		}

		/// <summary>
		/// Each item's element name comes from XmlArrayItem, then the XmlRoot of the item's runtime
		/// type, then its type name. For example, a List&lt;int&gt; with no attributes writes
		/// &lt;Int32&gt;5&lt;/Int32&gt;. Primitives and strings become text, and all other items
		/// are serialized as objects.
		/// </summary>
		private void SerializeContainer(
			XmlElement Node,
			MemberInfo memberInfo,
			System.Collections.IEnumerable value)
		{
			string itemName = string.Empty;

			XmlArrayItemAttribute itemAttr =
				(XmlArrayItemAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayItemAttribute), true);
			if (itemAttr != null)
			{
				itemName = itemAttr.ElementName;
			}

			foreach (object item in value)
			{
				string elemName = string.Empty;
				Type itemType = item.GetType();

				if (string.IsNullOrEmpty(itemName))
				{
					XmlRootAttribute rootAttr =
						(XmlRootAttribute)Attribute.GetCustomAttribute(itemType, typeof(XmlRootAttribute), true);
					if (rootAttr != null)
					{
						elemName = rootAttr.ElementName;
					}
				}
				else
				{
					elemName = itemName;
				}

				if (string.IsNullOrEmpty(elemName))
				{
					elemName = itemType.Name;
				}

				XmlElement element = Node.OwnerDocument.CreateElement(elemName);
				Node.AppendChild(element);
				if (itemType.IsPrimitive || item is string)
				{
					element.InnerText = item.ToString();
				}
				else
				{
					Serialize(element, item);
				}
			}
		}

		/// <summary>
		/// Converts DefaultValue to the value's type before comparing. For example,
		/// [DefaultValue(0)] on a long holding 0L converts 0 to 0L and matches, whereas
		/// 0L.Equals(0) alone would be false. If the conversion throws, the unconverted default is
		/// compared instead.
		/// </summary>
		private bool IsDefaultValue(MemberInfo memberInfo, Type memberType, object value)
		{
			DefaultValueAttribute defAttr =
				(DefaultValueAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(DefaultValueAttribute), true);
			if (defAttr != null)
			{
				try
				{
					object v = Convert.ChangeType(defAttr.Value, memberType);
					return value.Equals(v);
				}
				catch(Exception)
				{
					// Fallback to tradition comparison
				}
				return value.Equals(defAttr.Value);
			}

			return false;
		}

		/// <summary>
		/// Null values are never written. Arrays skip the attribute checks and go to
		/// SerializeMember, as in the reading path.
		/// </summary>
		private void SerializeMembers(
			XmlElement Node,
			object obj,
			MemberInfo[] members)
		{
			foreach (MemberInfo memberInfo in members)
			{
				object value = GetMemberValue(memberInfo, obj);
				if (value == null)
					continue;

				// This is the runtime type after GetMemberValue's conversions, so an enum with an
				// XmlEnum name or a byte[] is seen here as string.
				Type memberType = value.GetType();

				if (memberType.IsArray && !(value is string))
				{
					SerializeMember(Node, obj, memberInfo, value);
					continue;
				}

				object[] customAttributes = memberInfo.GetCustomAttributes(true);
				if (customAttributes.Length == 0)
				{
					SerializeMember(Node, obj, memberInfo, value);
					continue;
				}

				bool parseAttr = true;
				foreach (Attribute attr in customAttributes)
				{
					if (attr is XmlAttributeAttribute)
					{
						XmlAttributeAttribute att = (XmlAttributeAttribute)attr;
						string name = att.AttributeName;
						if (string.IsNullOrEmpty(name))
						{
							name = memberInfo.Name;
						}
						if (!IsDefaultValue(memberInfo, memberType, value))
						{
							Node.SetAttribute(name, value.ToString());
						}

						parseAttr = false;
						break;
					}
					else if (attr is XmlTextAttribute)
					{
						if (!IsDefaultValue(memberInfo, memberType, value))
						{
							Node.InnerText = value.ToString();
						}
						parseAttr = false;
						break;
					}
					else if (attr is XmlIgnoreAttribute)
					{
						parseAttr = false;
						break;
					}
				}

				if (parseAttr)
				{
					SerializeMember(Node, obj, memberInfo, value);
				}
			}
		}

		/// <summary>
		/// The child is named by the XmlRoot element name of the runtime type, or else the type
		/// name. It is obtained through XmlUtils.CheckAddChildElement, filled by Serialize and
		/// returned.
		/// </summary>
		public XmlElement SerializeToNewChild(XmlElement Node, object obj)
		{
			string name;
			XmlRootAttribute rootAttr = (XmlRootAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(XmlRootAttribute), true);
			if (rootAttr != null)
			{
				name = rootAttr.ElementName;
			}
			else
			{
				name = obj.GetType().Name;
			}

			XmlElement element = XmlUtils.CheckAddChildElement(Node, name);
			Serialize(element, obj);
			return element;
		}

		/// <summary>
		/// Writes members into Node itself; no wrapper element of its own is created.
		/// </summary>
		public void Serialize(XmlElement Node, object obj)
		{
			Type objType = obj.GetType();
			FieldInfo[] fields = objType.GetFields(BindingFlags.Instance | BindingFlags.Public);
			PropertyInfo[] properties = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			SerializeMembers(Node, obj, fields);
			SerializeMembers(Node, obj, properties);
		}


		/// <summary>
		/// Finds the enum field whose value equals value and returns its XmlEnum name if it has
		/// one. For example, [XmlEnum("on")] On gives "on". Otherwise the enum value is returned
		/// unchanged, and the search stops at the first equal field.
		/// </summary>
		public object GetEnumValue(Type enumType, object value)
		{
			FieldInfo[] efields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
			foreach (FieldInfo eMemberInfo in efields)
			{
				object val = enumType.InvokeMember(eMemberInfo.Name, BindingFlags.GetField, null, value, null);
				if (val.Equals(value))
				{
					XmlEnumAttribute xAttr = (XmlEnumAttribute)Attribute.GetCustomAttribute(eMemberInfo, typeof(XmlEnumAttribute), true);
					if (xAttr != null)
					{
						return xAttr.Name;
					}
					break;
				}
			}

			return value;
		}

		/// <summary>
		/// Enums map through GetEnumValue, generic-typed members are returned as they are, and
		/// byte[] becomes base64 text. Other IConvertible values are converted to the declared
		/// type. Any exception is traced and null is returned, so callers skip that member.
		/// </summary>
		private object GetMemberValue(
			MemberInfo memberInfo,
			object obj)
		{
			FieldInfo fieldInfo = memberInfo as FieldInfo;
			if (fieldInfo != null)
			{
				try
				{
					object val = fieldInfo.GetValue(obj);
					if (fieldInfo.FieldType.IsEnum)
					{
						return GetEnumValue(fieldInfo.FieldType, val);
					}
					else if (fieldInfo.FieldType.IsGenericType)
					{
						return val;
					}
					else if (val is byte[])
					{
						return Convert.ToBase64String((byte[])val);
					}

					return (val is IConvertible) ? Convert.ChangeType(val, fieldInfo.FieldType) : val;
				} 
				catch(Exception exc)
				{
					Trace.WriteLine(exc.Message);
				}
				return null;
			}
			PropertyInfo propertyInfo = memberInfo as PropertyInfo;
			if (propertyInfo != null)
			{
				try
				{
					object val = propertyInfo.GetValue(obj, null);
					if (propertyInfo.PropertyType.IsEnum)
					{
						return GetEnumValue(propertyInfo.PropertyType, val);
					}
					else if (propertyInfo.PropertyType.IsGenericType)
					{
						return val;
					}
					else if (val is byte[])
					{
						return Convert.ToBase64String((byte[])val);
					}

					return (val is IConvertible) ? Convert.ChangeType(val, propertyInfo.PropertyType) : val;
				}
				catch(Exception exc)
				{
					Trace.WriteLine(exc.Message);
				}
			}

			return null;
		}

		/// <summary>
		/// Names the child like the one-object overload but from the given objType. The child is
		/// obtained even when no member differs.
		/// </summary>
		public void SerializeToNewChild(
			XmlElement Node,
			Type objType,
			object newObj,
			object oldObj)
		{
			string name;
			XmlRootAttribute rootAttr = (XmlRootAttribute)Attribute.GetCustomAttribute(objType, typeof(XmlRootAttribute), true);
			if (rootAttr != null)
			{
				name = rootAttr.ElementName;
			}
			else
			{
				name = objType.Name;
			}

			XmlElement element = XmlUtils.CheckAddChildElement(Node, name);
			Serialize(element, objType, newObj, oldObj);
		}

		/// <summary>
		/// Both objects are read through objType's members. If reading a member from oldObj throws,
		/// GetMemberValue yields null, so that member counts as changed.
		/// </summary>
		public void Serialize(
			XmlElement Node,
			Type objType,
			object newObj,
			object oldObj)
		{
			FieldInfo[] fields = objType.GetFields(BindingFlags.Instance | BindingFlags.Public);
			PropertyInfo[] properties = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			SerializeMembers(Node, newObj, oldObj, fields);
			SerializeMembers(Node, newObj, oldObj, properties);
		}

		/// <summary>
		/// Skips null new values and members IsEqual reports as unchanged. Unlike the one-object
		/// path, arrays and unattributed members go to the five-argument SerializeArrayMember.
		/// </summary>
		private void SerializeMembers(
			XmlElement Node,
			object newObj,
			object oldObj, 
			MemberInfo[] members)
		{
			foreach (MemberInfo memberInfo in members)
			{
				object newValue = GetMemberValue(memberInfo, newObj);
				object oldValue = GetMemberValue(memberInfo, oldObj);
				if (newValue == null)
					continue;

				if (IsEqual(memberInfo, newValue, oldValue))
				{
					continue;
				}

				Type memberType = newValue.GetType();

				if (memberType.IsArray)
				{
					SerializeArrayMember(Node, newObj, memberInfo, newValue, oldValue);
					continue;
				}

				object[] customAttributes = memberInfo.GetCustomAttributes(true);
				if (customAttributes.Length == 0)
				{
					SerializeArrayMember(Node, newObj, memberInfo, newValue, oldValue);
					continue;
				}

				bool parseAttr = true;
				foreach (Attribute attr in customAttributes)
				{
					if (attr is XmlAttributeAttribute)
					{
						XmlAttributeAttribute att = (XmlAttributeAttribute)attr;
						string name = att.AttributeName;
						if (string.IsNullOrEmpty(name))
						{
							name = memberInfo.Name;
						}
						if (!IsDefaultValue(memberInfo, memberType, newValue))
						{
							Node.SetAttribute(name, newValue.ToString());
						}

						parseAttr = false;
						break;
					}
					else if (attr is XmlTextAttribute)
					{
						if (!IsDefaultValue(memberInfo, memberType, newValue))
						{
							Node.InnerText = newValue.ToString();
						}
						parseAttr = false;
						break;
					}
					else if (attr is XmlIgnoreAttribute)
					{
						parseAttr = false;
						break;
					}
				}

				if (parseAttr)
				{
					SerializeArrayMember(Node, newObj, memberInfo, newValue, oldValue);
				}
			}
		}

		/// <summary>
		/// Members whose XmlKey attribute has Key true never compare equal, so they are written
		/// whenever non-null. Other values compare by reference, then by Equals. Arrays therefore
		/// count as changed whenever they are different instances, even with identical contents.
		/// </summary>
		private bool IsEqual(
			MemberInfo memberInfo,
			object newValue,
			object oldValue)
		{
			XmlKeyAttribute keyAttr = (XmlKeyAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlKeyAttribute), true);
			bool key = keyAttr != null && keyAttr.Key;
			if (!key)
			{
				if (newValue == oldValue)
				{
					return true;
				}
				if (newValue != null)
				{
					return newValue.Equals(oldValue);
				}
				if (oldValue != null)
				{
					return oldValue.Equals(newValue);
				}
			}

			return false;
		}

		/// <summary>
		/// Rechecks IsEqual, so it also works when called directly. Unlike SerializeMember, an
		/// array with XmlElement is always expanded item by item, even with an empty ElementName,
		/// in which case item names come from XmlArrayItem or the element type.
		/// </summary>
		private void SerializeArrayMember(
			XmlElement Node,
			object parentObj,
			MemberInfo memberInfo,
			object newValue,
			object oldValue)
		{
			Type memberType = newValue.GetType();

			if (IsEqual(memberInfo, newValue, oldValue))
				return;

			string name = string.Empty;

			XmlElementAttribute elementAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlElementAttribute), true);
			if (elementAttr != null)
			{
				name = elementAttr.ElementName;
			}
			else
			{
				XmlArrayAttribute arrayAttr = (XmlArrayAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(XmlArrayAttribute), true);
				if (arrayAttr != null)
				{
					name = arrayAttr.ElementName;
				}
			}

			if (string.IsNullOrEmpty(name))
			{
				name = memberInfo.Name;
			}

			if (memberType.IsArray && elementAttr != null)
			{
				SerializeContainerMember(Node, memberInfo, (System.Array)newValue, name);
			}
			else
			{
				// Every value that is not such an array is wrapped in its own element and handed
				// to the delta writer below with both values.
				XmlElement encloseElement = Node.OwnerDocument.CreateElement(name);
				Node.AppendChild(encloseElement);
				SerializeArrayMember(encloseElement, memberInfo, memberType, newValue, oldValue);
			}
		}
		/// <summary>
		/// Scalars and enums are written as text and enumerables in full. Nested objects recurse
		/// with both old and new values, so only their changed sub-members are written.
		/// </summary>
		private void SerializeArrayMember(
			XmlElement Node,
			MemberInfo memberInfo,
			Type memberType,
			object newValue,
			object oldValue)
		{
			if ((!memberType.IsNested || memberType.IsEnum) && (memberType.IsPrimitive || memberType == typeof(string) || memberType.IsValueType))
			{
				Node.InnerText = newValue.ToString();
			}
			else if (newValue is System.Collections.IEnumerable)
			{
				SerializeContainer(Node, memberInfo, (System.Collections.IEnumerable)newValue);
			}
			else
			{
				Serialize(Node, memberType, newValue, oldValue);
			}
		}
	}
}
