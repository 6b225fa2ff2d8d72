using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZALRELIN.Serialization
{
	#region PListSerializer class
	/// <summary>
	/// Provides methods for serializing and deserializing objects to/from property list dictionaries.
	/// </summary>
	public sealed class PListSerializer
	{
		#region Constructors
		public PListSerializer() { }
		#endregion
		#region Deserialization
		#region Deserialize from Array
		/// <summary>
		/// Fills only the first public member not marked XmlIgnore, and a qualifying property
		/// always takes precedence over a qualifying field, because the property loop runs second
		/// and overwrites the match. If no member qualifies or the content is neither an NSArray
		/// nor an NSDictionary, the new instance is returned unset.
		/// </summary>
		public object Deserialize( NSPropertyList proplist, Type objType )
		{
			// objType needs a public parameterless constructor; Activator.CreateInstance throws
			// otherwise.
			object obj = CreateInstance( objType );

			FieldInfo[] fields = objType.GetFields( BindingFlags.Public | BindingFlags.Instance );
			PropertyInfo[] properties = objType.GetProperties( BindingFlags.Public | BindingFlags.Instance );
			MemberInfo member = null;

			//find the first object member that can be set in this object
			foreach ( FieldInfo field in fields )
			{
				object[] xmlIgnoreAttributes = field.GetCustomAttributes( typeof( XmlIgnoreAttribute ), true );
				if ( xmlIgnoreAttributes.Length == 0 )
				{
					member = field;
					break;
				}
			}
			foreach ( PropertyInfo property in properties )
			{
				object[] xmlIgnoreAttributes = property.GetCustomAttributes( typeof( XmlIgnoreAttribute ), true );
				if ( xmlIgnoreAttributes.Length == 0 )
				{
					member = property;
					break;
				}
			}

			//deserialize the content into the object member
			object content = proplist.ContentObject;
			if ( content != null && member != null )
			{
				object objVal = null;
				if ( content is NSArray )
				{
					objVal = DeserializeArrayMember(
						(NSArray)content, member, GetMemberType( member ), string.Empty );
				}
				else if ( content is NSDictionary )
				{
					objVal = Deserialize( (NSDictionary)content, GetMemberType( member ) );
				}
				if ( objVal != null )
				{
					SetValue( member, obj, objVal );
				}
			}

			return ( obj );
		}
		#endregion
		#region Deserialize Dictionary
		/// <summary>
		/// Deserializes a representation of an object in a dictionary into a newly-created object
		/// </summary>
		/// <param name="Node">The representation</param>
		/// <param name="objType">The type of the object to create</param>
		/// <returns>The deserialized object</returns>
		public object Deserialize( NSDictionary Node, Type objType )
		{
			object obj = CreateInstance( objType );

			Deserialize( Node, obj, objType );

			return ( obj );
		}

		/// <summary>
		/// Deserializes a representation of an object in a dictionary into obj
		/// </summary>
		/// <param name="Node">The representation</param>
		/// <param name="obj">The object to be rebuilt</param>
		public void Deserialize( NSDictionary Node, object obj )
		{
			Deserialize( Node, obj, obj.GetType() );
		}

		/// <summary>
		/// Deserializes part of an object in a dictionary into obj
		/// </summary>
		/// <param name="Node">The representation</param>
		/// <param name="obj">An instance of objType</param>
		/// <param name="objType">The type of obj, or a base type</param>
		public void Deserialize( NSDictionary Node, object obj, Type objType )
		{
			FieldInfo[] fields = objType.GetFields( BindingFlags.Public | BindingFlags.Instance );
			PropertyInfo[] properties = objType.GetProperties( BindingFlags.Public | BindingFlags.Instance );

			// Fields are read before properties, so a property setter that shares state with a
			// field sees the field value already set.
			DeserializeMembers( Node, obj, fields );
			DeserializeMembers( Node, obj, properties );

			// The callback runs only after every member has been assigned, so it can rely on the
			// rebuilt state.
			if ( obj is IDeserializationCallback )
			{
				( (IDeserializationCallback)obj ).OnDeserialization( Node );
			}
		}

		/// <summary>
		/// Given a member (field or property), returns the type of that object
		/// </summary>
		/// <param name="member">The reflection object representing the member</param>
		/// <returns>The type of the member</returns>
		private Type GetMemberType( MemberInfo member )
		{
			FieldInfo field = member as FieldInfo;
			if ( field != null )
			{
				return field.FieldType;
			}
			PropertyInfo prop = member as PropertyInfo;
			if ( prop != null )
			{
				return prop.PropertyType;
			}
			return null;
		}

		/// <summary>
		/// Deserializes some (field or property) object members.
		/// </summary>
		/// <param name="Node">The representation</param>
		/// <param name="obj">An instance of the owning type</param>
		/// <param name="members">A collection of MemberInfo objects</param>
		private void DeserializeMembers( NSDictionary Node, object obj, MemberInfo[] members )
		{
			foreach ( MemberInfo m in members )
			{
				Type memberType = GetMemberType( m );

				// Array members bypass the attribute switch below entirely, so XmlIgnore and
				// XmlAttribute have no effect on arrays here.
				if ( memberType.IsArray )
				{
					DeserializeArrayMemberInList( Node, obj, m, memberType );
				}
				else
				{
					//get the custom attributes
					object[] xmlAttributes = m.GetCustomAttributes( true );

					//if there're no attributes, this must be an element
					if ( xmlAttributes.Length == 0 )
					{
						DeserializeDictionaryMember( Node, obj, m, memberType );
					}
					else
					{
						bool default_element = true;

						//iterate over the custom attributes
						foreach ( Attribute a in xmlAttributes )
						{
							if ( a is XmlAttributeAttribute )
							{
								XmlAttributeAttribute xmlAttribute = (XmlAttributeAttribute)a;
								string attributeName = xmlAttribute.AttributeName;
								if ( string.IsNullOrEmpty( attributeName ) )
								{
									attributeName = m.Name;
								}

								object val;
								if ( Node.TryGetValue( attributeName, out val ) )
								{
									// The raw value goes straight to SetValue, which converts it;
									// nested dictionaries under attribute names are not recursed
									// into.
									SetValue( m, obj, val );
								}

								default_element = false;
								break;
							}
							else if ( a is XmlElementAttribute )
							{
								default_element = false;

								XmlElementAttribute xmlElement = (XmlElementAttribute)a;
								string elementName = xmlElement.ElementName;
								if ( string.IsNullOrEmpty( elementName ) )
								{
									elementName = m.Name;
								}

								object val;
								if ( Node.TryGetValue( elementName, out val ) )
								{
									SetValue( m, obj, val );
								}

								break;
							}
							else if ( a is XmlTextAttribute )
							{
								// XmlText members are never read back, though the serializer does
								// write them under the member name.
								default_element = false;
								//can't assign from the text node because it's
								//just a string representation which might not cover everything
								break;
							}
							else if ( a is XmlIgnoreAttribute )
							{
								default_element = false;
								break;
							}
						}

						//no custom attribute affected the value, so treat it like an XmlElementAttribute
						if ( default_element )
						{
							DeserializeDictionaryMember(
								Node, obj, m, memberType );
						}
					}
				}
			}
		}

		/// <summary>
		/// Converts a string representation of an enum to its object form
		/// </summary>
		/// <param name="enumType">The type of the enum</param>
		/// <param name="value">The string representation of the element</param>
		/// <returns>The enum as an object</returns>
		public object XmlValueToEnumValue( Type enumType, object value )
		{
			// Matching against XmlEnum names is case-insensitive. If none matches, the input is
			// returned unchanged, typically still a string; ConvertValue then parses it with
			// Enum.Parse later.
			FieldInfo[] fields = enumType.GetFields( BindingFlags.Static | BindingFlags.GetField | BindingFlags.Public );
			foreach ( FieldInfo info in fields )
			{
				XmlEnumAttribute xmlEnum = (XmlEnumAttribute)Attribute.GetCustomAttribute(
					info, typeof( XmlEnumAttribute ), true );
				if ( xmlEnum != null )
				{
					if ( string.Compare( xmlEnum.Name, value.ToString(), true ) == 0 )
					{
						// The target passed for a static field read is ignored, so value is only a
						// placeholder here.
						return ( enumType.InvokeMember(
							info.Name, BindingFlags.GetField, null, value, null ) );
					}
				}
			}
			//if none matched, perhaps there aren't any custom attributes, so just return the value
			return value;
		}

		/// <summary>
		/// Converts a raw object to the expected type, performing whatever conversions are necessary.
		/// </summary>
		/// <param name="type">The object type the value is to become.</param>
		/// <param name="value">The value to be converted.</param>
		/// <returns>An object of type the converted value.</returns>
		private object ConvertValue( Type type, object value )
		{
			// A byte[] arrives as a Base64 string, the form the property list stores binary data
			// in.
			if ( value is string )
			{
				if ( type.IsArray )
				{
					if ( type == typeof( byte[] ) )
					{
						value = Convert.FromBase64String( (string)value );
						return ( value );
					}
				}
			}
			// Strings are parsed as enum names ignoring case; numbers go through Int32, so enum
			// values outside the Int32 range throw.
			if ( type.IsEnum )
			{
				if ( value is string )
					value = Enum.Parse( type, (string)value, true );
				else
					value = Enum.ToObject( type, Convert.ToInt32( value ) );
			}
			else if ( type.IsAnsiClass && type.IsValueType && !type.IsPrimitive )
			{
				object[] tc = type.GetCustomAttributes( typeof( TypeConverterAttribute ), true );
				if ( tc.Length > 0 )
				{
					// Size strings may be stored with ';' separators; they become ',' so that the
					// invariant-culture converter can parse them. For example "10;20" becomes
					// "10,20".
					if ( type == typeof( Size ) && (value is string) )
						value = ( (string)value ).Replace( ';', ',' );

					TypeConverterAttribute tcAttr = (TypeConverterAttribute)tc[ 0 ];
					TypeConverter converter = (TypeConverter)Activator.CreateInstance(
						Type.GetType( tcAttr.ConverterTypeName ) );
					// The converter is resolved from the name in the attribute, so Type.GetType
					// must be able to find it from this assembly's context.
					value = Convert.ChangeType(
						converter.ConvertFrom(
							null, CultureInfo.InvariantCulture, value ), type );
				}
				else if ( !type.IsInterface && type.IsGenericType
					&& type.GetGenericTypeDefinition().Equals( typeof( Nullable<> ) ) )
				{
					Type nType = type.GetGenericArguments()[ 0 ];
					// Nullable<T> targets are converted to T; boxing T is the same as boxing T?. A
					// null value throws and is caught by the caller.
					value = Convert.ChangeType( value, nType );
				}
				else
				{
					value = Convert.ChangeType( value, type );
				}
			}
			else if ( !type.IsGenericType )
			{
				value = Convert.ChangeType( value, type );
			}
			return ( value );
		}

		/// <summary>
		/// Sets the value of a field or property (member).
		/// </summary>
		/// <param name="member">The reflection object.</param>
		/// <param name="obj">An object of the type declaring member.</param>
		/// <param name="value">The value to assign to the member.</param>
		private void SetValue( MemberInfo member, object obj, object value )
		{
			// Conversion or assignment failures are traced and swallowed, so one bad member leaves
			// its default and the rest of the object still loads.
			FieldInfo field = member as FieldInfo;
			if ( field != null )
			{
				//field
				try
				{
					value = ConvertValue( field.FieldType, value );

					field.SetValue( obj, value );
				}
				catch ( Exception ex )
				{
					// The message and the exception text are joined with no separator.
					Trace.WriteLine( string.Format( "Unable to set {0}.{1}.", obj.GetType().FullName, member.Name ) + ex.Message );
				}
			}
			else
			{
				PropertyInfo prop = member as PropertyInfo;
				if ( prop != null )
				{
					//property
					try
					{
						value = ConvertValue( prop.PropertyType, value );

						prop.SetValue( obj, value, null );
					}
					catch ( Exception ex )
					{
						Trace.WriteLine( string.Format( "Unable to set {0}.{1}.", obj.GetType().FullName, member.Name ) + ex.Message );
					}
				}
			}
		}

		/// <summary>
		/// Handles deserializing an array from an NSArray, using either a custom array wrapper or the
		/// member name
		/// </summary>
		/// <param name="Node">The dictionary to process</param>
		/// <param name="obj">The object that has the field to set.</param>
		/// <param name="member">The reflection object for the array member to set</param>
		/// <param name="memberType">The type of the array that will be assigned.</param>
		private void DeserializeArrayMemberInList(
			NSDictionary Node, object obj, MemberInfo member, Type memberType )
		{
			// XmlElement takes precedence over XmlArray for naming; an empty name on either falls
			// back to the member name.
			string elementName = string.Empty;

			//check for the custom attribute first
			XmlElementAttribute xmlAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(
				member, typeof( XmlElementAttribute ), true );
			if ( xmlAttr != null )
			{
				elementName = xmlAttr.ElementName;
			}
			else
			{
				//otherwise check for an array wrapper
				XmlArrayAttribute xmlArray = (XmlArrayAttribute)Attribute.GetCustomAttribute(
					member, typeof( XmlArrayAttribute ), true );
				if ( xmlArray != null )
				{
					elementName = xmlArray.ElementName;
				}
			}

			//if neither applies, fill in the name with whatever the field's called
			if ( string.IsNullOrEmpty( elementName ) )
			{
				elementName = member.Name;
			}

			NSArray arrayNode;
			// Key lookup is case-insensitive and walks every entry, so it is linear in the
			// dictionary size.
			object content = FindMemberElement( Node, elementName );
			arrayNode = content as NSArray;

			//no more custom attributes for lists
			elementName = string.Empty;

			if ( arrayNode != null )
			{
				object val = null;
				val = DeserializeArrayMember(
					arrayNode, member, memberType, elementName );
				SetValue( member, obj, val );
			}
			else if ( content is string )
			{
				//byte[]
				SetValue( member, obj, Convert.FromBase64String( (string)content ) );
			}
			else if ( content != null )
			{
				SetValue( member, obj, content );
			}
		}

		/// <summary>
		/// Handles deserializing an object or primitive from a named entry
		/// </summary>
		/// <param name="Node">The dictionary to process</param>
		/// <param name="obj">The object that has the field to set.</param>
		/// <param name="member">The reflection object for the member to set from some representation</param>
		/// <param name="memberType">The type of the member that will be assigned.</param>
		private void DeserializeDictionaryMember(
			NSDictionary Node, object obj, MemberInfo member, Type memberType )
		{
			string elementName = string.Empty;

			//check for the custom attribute first
			XmlElementAttribute xmlAttr = (XmlElementAttribute)Attribute.GetCustomAttribute(
				member, typeof( XmlElementAttribute ), true );
			if ( xmlAttr != null )
			{
				elementName =  xmlAttr.ElementName;
			}
			//if it doesn't apply, fill in the name with whatever the field's called
			if ( string.IsNullOrEmpty( elementName ) )
			{
				elementName = member.Name;
			}

			object content = FindMemberElement( Node, elementName );
			NSDictionary dictNode = content as NSDictionary;
			if ( dictNode != null )
			{
				object val = DeserializeDictionaryMemberElement(
					dictNode, member, memberType );
				SetValue( member, obj, val );
			}
			else if ( content is NSArray )
			{
				object val = DeserializeDictionaryMemberElement(
					content, member, memberType );
				SetValue( member, obj, val );
			}
			else if ( content != null )
			{
				SetValue( member, obj, content );
			}
		}

		/// <summary>
		/// Callers pass either a dictionary or an array here. A nested member type assumes a
		/// dictionary and throws InvalidCastException on an NSArray, and an IEnumerable member
		/// assumes an NSArray.
		/// </summary>
		private object DeserializeDictionaryMemberElement( object content, MemberInfo member, Type memberType )
		{
			object val = null;
			// Nested types are checked before enums and value types, so a nested enum or struct
			// also goes down the dictionary path.
			if ( memberType.IsNested )
			{
				val = Deserialize( (NSDictionary)content, memberType );
			}
			else if ( memberType.IsEnum )
			{
				val = XmlValueToEnumValue( memberType, content.ToString() );
			}
			else if ( memberType.IsValueType )
			{
				//simple primitive conversions
				val = content;
			}
			else if ( memberType.IsPrimitive
				|| memberType == typeof( string ) )
			{
				val = content;
			}
			else if ( IsInterfaceImpl( memberType, typeof( IEnumerable ) ) )
			{
				// Strings are caught by the earlier branch, so they never reach this IEnumerable
				// case even though string implements IEnumerable.
				val = DeserializeArrayMember( (NSArray)content, member, memberType );
			}
			else
			{
				//deserialize from the NSDictionary node
				NSDictionary dictNode = content as NSDictionary;
				if ( dictNode != null )
					val = Deserialize( dictNode, memberType );
			}
			return val;
		}

		private object DeserializeArrayMemberElement( object o, Type elementType )
		{
			object val = null;

			if ( elementType.IsEnum )
			{
				val = XmlValueToEnumValue( elementType, o );
			}
			else if ( !elementType.IsNested && elementType.IsValueType )
			{
				val = o;
			}
			else if ( elementType.IsPrimitive
				|| elementType == typeof( string ) )
			{
				val = o;
			}
			else
			{
				NSDictionary dictNode = o as NSDictionary;
				if ( dictNode != null )
				{
					val = Deserialize(
						dictNode, elementType );
				}
			}
			return val;
		}

		/// <summary>
		/// Given a dictionary and a name, finds the child dictionary stored under that name
		/// </summary>
		/// <param name="Node">A dictionary with children.</param>
		/// <param name="xmlName">The name of the child entry.</param>
		/// <returns>A dictionary or null.</returns>
		private NSDictionary FindDictionaryElement( NSDictionary Node, string xmlName )
		{
			foreach ( KeyValuePair<string, object> pair in Node )
			{
				NSDictionary child = pair.Value as NSDictionary;
				if ( child != null )
				{
					// Key comparison ignores case and entries that are not dictionaries are
					// skipped, so the first dictionary whose key matches wins.
					if ( string.Compare( pair.Key, xmlName, true ) == 0 )
						return ( child );
				}
			}
			return ( null );
		}

		private object FindMemberElement( NSDictionary Node, string xmlName )
		{
			foreach ( KeyValuePair<string, object> pair in Node )
			{
				if ( string.Compare( pair.Key, xmlName, true ) == 0 )
					return ( pair.Value );
			}
			return ( null );
		}

		/// <summary>
		/// Figures out if a type is an implementation of one of its interfaces
		/// </summary>
		/// <param name="type">The type to query</param>
		/// <param name="p">A type object of the interface</param>
		/// <returns>True if p is in the interface list of type</returns>
		private bool IsInterfaceImpl( Type type, Type p )
		{
			foreach ( Type t in type.GetInterfaces() )
			{
				if ( t == p )
					return ( true );
			}
			return ( false );
		}

		/// <summary>
		/// Deserializes an array from a representation
		/// </summary>
		/// <param name="Node">The NSArray for the array</param>
		/// <param name="member">The reflection object for a field or property</param>
		/// <param name="memberType">The type of the array.</param>
		/// <param name="elementName">The name of the array elements.</param>
		/// <returns>The deserialized array</returns>
		private object DeserializeArrayMember(
			NSArray Node, MemberInfo member, Type memberType, string elementName )
		{
			//to derive the element name, if an elementName is not set, check the member for an XmlArrayItemAttribute
			//if that's not present, get it from the element type

			Type elementType = memberType.GetElementType();
			if ( string.IsNullOrEmpty( elementName ) )
			{
				XmlArrayItemAttribute xmlArrayItem = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(
					member, typeof( XmlArrayItemAttribute ), true );
				if ( xmlArrayItem != null )
				{
					elementName = xmlArrayItem.ElementName;
					//might be polymorphism at work here - check and override
					if ( xmlArrayItem.Type != null )
					{
						// XmlArrayItem.Type overrides the declared element type, so elements can
						// be built as a derived type.
						elementType = xmlArrayItem.Type;
					}
				}
				else
				{
					elementName = elementType.Name;
				}
			}

			//create a collection
			ArrayList list = new ArrayList();

			//find the elements and populate the collection
			foreach ( object element in Node )
			{
				NSDictionary element_dict = element as NSDictionary;
				if ( element_dict != null )
				{
					object val =
						DeserializeArrayMemberElement( element_dict, elementType );
					list.Add( val );
				}
				else
				{
					// Non-dictionary elements are converted to the element type; a value that
					// cannot be converted throws here.
					object val =
						Convert.ChangeType( element, elementType );
					list.Add( val );
				}
			}
			// ToArray with the element type yields a typed array such as int[] rather than
			// object[], so the result can be assigned to the member.
			return ( list.ToArray( elementType ) );
		}

		private object DeserializeArrayMember(
			NSArray Node, MemberInfo member, Type memberType )
		{
			// Collections need a public parameterless constructor and must implement IEnumerable.
			IEnumerable collection = (IEnumerable)CreateInstance( memberType );
			MethodInfo addMethod = memberType.GetMethod( "Add", new Type[] { typeof( object ) } );
			XmlArrayItemAttribute xmlAttr = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(
							member, typeof( XmlArrayItemAttribute ), true );

			// Only an XmlArrayItem with a public Add(object) uses this path; elements that are not
			// dictionaries are dropped, and a null xmlAttr.Type makes Deserialize throw.
			if ( xmlAttr != null && addMethod != null )
			{
				string elementName = xmlAttr.ElementName;
				Type elementType = xmlAttr.Type;

				//find the elements and populate the enumeration
				foreach ( object elementContent in Node )
				{
					//if there was no element name, find one
					if ( string.IsNullOrEmpty( elementName ) )
					{
						XmlRootAttribute xmlRoot = (XmlRootAttribute)Attribute.GetCustomAttribute(
							elementType, typeof( XmlRootAttribute ), true );
						if ( xmlRoot != null )
						{
							elementName = xmlRoot.ElementName;
						}
					}

					//deserialize the representation into the object
					if ( elementContent is NSDictionary )
					{
						NSDictionary dictElement = (NSDictionary)elementContent;
						
						object obj = Deserialize(
							dictElement, elementType );
						addMethod.Invoke( collection, new object[] { obj } );
					}
				}
			}
			else
			{
				IList list = collection as IList;
				// The element type comes from the int indexer, for example T for List<T>;
				// primitives are added as stored, without conversion.
				PropertyInfo itemInfo = memberType.GetProperty( "Item", new Type[] { typeof( int ) } );
				if ( list != null && itemInfo != null )
				{
					//get the element type
					Type t = itemInfo.PropertyType;

					//find the elements and populate the enumeration
					foreach ( object elementContent in Node )
					{
						if ( elementContent is NSDictionary )
						{
							NSDictionary dictElement = (NSDictionary)elementContent;

							//deserialize the representation into the object
							object obj = Deserialize(
								dictElement, t );
							list.Add( obj );
						}
						else
						{
							list.Add( elementContent );
						}
					}
				}
			}

			return ( collection );
		}
		#endregion
		#endregion
		#region Serialization
		#region Serialization Helper Methods
		/// <summary>
		/// Creates an instance of a new Type
		/// </summary>
		/// <param name="type">The type to create.</param>
		/// <returns>An instance of type</returns>
		private object CreateInstance( Type type )
		{
			object obj = Activator.CreateInstance( type );
			return ( obj );
		}

		private void SerializeMemberToNewDictionary(
			NSDictionary Node, object obj,
			MemberInfo member, object value )
		{
			Type valueType = value.GetType();

			// Members equal to their DefaultValue are omitted, so the reader leaves them at the
			// constructor value; the two must match.
			if ( !HasDefaultValue( member, valueType, value ) )
			{
				string memberName = string.Empty;
				//check for the custom attribute first
				XmlElementAttribute xmlElementAttribute = (XmlElementAttribute)Attribute.GetCustomAttribute(
					member, typeof( XmlElementAttribute ), true );
				if ( xmlElementAttribute != null )
				{
					memberName = xmlElementAttribute.ElementName;
				}
				else
				{
					XmlArrayAttribute xmlArrayAttribute = (XmlArrayAttribute)Attribute.GetCustomAttribute(
						member, typeof( XmlArrayAttribute ), true );
					if ( xmlArrayAttribute != null )
					{
						memberName = xmlArrayAttribute.ElementName;
					}
				}

				//if neither applies, fill in the name with whatever the field's called
				if ( string.IsNullOrEmpty( memberName ) )
				{
					memberName = member.Name;
				}

				// Only arrays marked with XmlElementAttribute take the array path; byte[] stays
				// one Base64 data value.
				if ( valueType.IsArray && xmlElementAttribute != null
					&& !( value is byte[] ) )
				{
					//this is a bunch of stuff inside another element
					SerializeArrayMemberToNewDictionary( Node, member, (Array)value, memberName );
				}
				else
				{
					SerializeDictionaryMemberToNewDictionary(
						Node, member, memberName, valueType, value );
				}
			}
		}

		private void SerializeDictionaryMemberToNewDictionary(
			NSDictionary Node, MemberInfo member, string elementName,
			Type valueType, object value )
		{
			// byte[] is stored whole so that the list writer can emit it as binary data; it is
			// checked before IEnumerable so that it is not split into bytes.
			if ( value is byte[] )
			{
				Node.Add( elementName, value );
			}
			//type conversions
			else if ( !valueType.IsNested && ( valueType.IsPrimitive
				|| value is string || valueType.IsValueType ) )
			{
				if ( valueType.IsEnum )
				{
					Node.Add( elementName, value.ToString() );
				}
				//check for the IEnumerable interface, and serialize it into the containing type,
				//putting the array elements inside
				else if ( value is IEnumerable && valueType.IsValueType )
				{
					NSArray array = new NSArray();
					Node.Add( elementName, array );
					SerializeEnumerableToArrayInList( array, member, (IEnumerable)value );
				}
				else if ( valueType.IsAnsiClass && valueType.IsValueType && !valueType.IsPrimitive )
				{
					object[] tc = valueType.GetCustomAttributes( typeof( TypeConverterAttribute ), true );
					if ( tc.Length > 0 )
					{
						TypeConverterAttribute tcAttr = (TypeConverterAttribute)tc[ 0 ];
						TypeConverter converter = (TypeConverter)Activator.CreateInstance(
							Type.GetType( tcAttr.ConverterTypeName ) );
						// The value is written as an invariant-culture string so that ConvertValue
						// can read it back with the same converter.
						Node.Add( elementName,  converter.ConvertToString(
								null, CultureInfo.InvariantCulture, value ) );
					}
					else
					{
						Node.Add( elementName, value );
					}
				}
				else
				{
					Node.Add( elementName, value );
				}
			}
			else
			{
				//check for the IEnumerable interface
				if ( value is IEnumerable )
				{
					NSArray array = new NSArray();
					Node.Add( elementName, array );
					SerializeEnumerableToArrayInList( array, member, (IEnumerable)value );
				}
				//serialize into a nested type
				else
				{
					NSDictionary child = new NSDictionary();
					Node.Add( elementName, child );
					Serialize( child, value );
				}
			}
		}

		private void SerializeArrayMemberToNewDictionary(
			NSDictionary Node, MemberInfo member, Array value, string elementName )
		{
			Type elementType = value.GetType().GetElementType();
			if ( string.IsNullOrEmpty( elementName ) )
			{
				XmlArrayItemAttribute xmlArrayItem = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(
					member, typeof( XmlArrayItemAttribute ), true );
				if ( xmlArrayItem != null )
				{
					elementName = xmlArrayItem.ElementName;
					//might be polymorphism at work here - check and override
					if ( xmlArrayItem.Type != null )
					{
						elementType = xmlArrayItem.Type;
					}
				}
				else
				{
					elementName = elementType.Name;
				}
			}

			// Arrays are always serializable, so the per-element loop below is not reached for
			// ordinary arrays.
			if ( value.GetType().IsSerializable )
			{
				SerializeDictionaryMemberToNewDictionary( Node, member, elementName, elementType, value );
			}
			else
			{
				foreach ( object elementValue in value )
				{
					SerializeDictionaryMemberToNewDictionary( Node, member, elementName, elementType, elementValue );
				}
			}
		}

		/// <summary>
		/// Serializes an enumerable value into an NSArray
		/// </summary>
		/// <param name="Node">The NSArray to populate.</param>
		/// <param name="member">The member that holds the array</param>
		/// <param name="value">The array to serialize</param>
		private void SerializeEnumerableToArrayInList(
			NSArray Node, MemberInfo member, IEnumerable value )
		{
			string elementName = string.Empty;

			//although the custom attribute is usually on an IEnumerable object, we have access to the member
			//that contains it, so we can pass it
			XmlArrayItemAttribute xmlArrayItem = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(
					member, typeof( XmlArrayItemAttribute ), true );
			if ( xmlArrayItem != null )
			{
				elementName = xmlArrayItem.ElementName;
			}

			foreach ( object valueElement in value )
			{
				//check for an element name
				Type elementType = valueElement.GetType();
				if ( string.IsNullOrEmpty( elementName ) )
				{
					//check the value's type for a root element
					XmlRootAttribute xmlRootAttribute = (XmlRootAttribute)Attribute.GetCustomAttribute(
						elementType, typeof( XmlRootAttribute ), true );
					if ( xmlRootAttribute != null )
					{
						elementName = xmlRootAttribute.ElementName;
					}
				}

				//check for a name again
				if ( string.IsNullOrEmpty( elementName ) )
				{
					//worst case, fill it in with the type name
					elementName = elementType.Name;
				}

				//this is the important part
				if ( elementType.IsClass )
				{
					// IsPrimitive never holds for a class, so only string elements skip the nested
					// dictionary.
					if ( !elementType.IsPrimitive && !( valueElement is string ) )
					{
						NSDictionary childElement = new NSDictionary();
						Node.Add( childElement );
						Serialize( childElement, valueElement );
					}
					else
					{
						Node.Add( valueElement );
					}
				}
				else
				{
					Node.Add( valueElement );
				}
			}
		}

		/// <summary>
		/// Checks whether an object equals its default value.
		/// </summary>
		/// <param name="member">The reflection object of the field</param>
		/// <param name="type">The type of the object to check</param>
		/// <param name="value">The object value to check</param>
		/// <returns>True if value equals its default value</returns>
		private bool HasDefaultValue( MemberInfo member, Type type, object value )
		{
			//find the custom attribute first
			DefaultValueAttribute attr = (DefaultValueAttribute)Attribute.GetCustomAttribute(
				member, typeof( DefaultValueAttribute ), true );
			if ( attr != null )
			{
				try
				{
					//if this is a value type, you can't assign null
					if ( !type.IsValueType || attr.Value != null )
					{
						// The default is converted to the member type first, so for example an int
						// default of 0 matches a long value of 0.
						object change = Convert.ChangeType( attr.Value, type );
						return ( Object.Equals( value, change ) );
					}
				}
				catch ( Exception ) { }
					
				//shove it in there and compare
				return ( Object.Equals( value, attr.Value ) );
				
			}
			
			//fall through situation
			return ( false );
		}

		/// <summary>
		/// Distinguishes object members vs. array-style members and serializes them accordingly
		/// </summary>
		/// <param name="Node">The dictionary to populate.</param>
		/// <param name="value">The object to serialize</param>
		/// <param name="objectMembers">A collection of reflected object member metadata</param>
		private void SerializeMemberToNewDictionary(
			NSDictionary Node, object value, MemberInfo[] objectMembers )
		{
			foreach ( MemberInfo field in objectMembers )
			{
				//value is the object with member values populated
				object memberValue = GetValue( field, value );
				// Null members are never written, so the reader leaves them unset.
				if ( memberValue == null )
				{
					continue;
				}

				//handle array members
				Type memberType = memberValue.GetType();
				bool isByteArray = memberValue is byte[];
				if ( memberType.IsArray && !( memberValue is string ) && !isByteArray )
				{
					SerializeMemberToNewDictionary( Node, value, field, memberValue );
				}
				else
				{
					object[] xmlAttributes = field.GetCustomAttributes( true );
					if ( xmlAttributes.Length == 0 )
					{
						SerializeMemberToNewDictionary(
							Node, value, field, memberValue );
					}
					else
					{
						bool default_element = true;

						//iterate over the custom attributes
						foreach ( Attribute a in xmlAttributes )
						{
							if ( a is XmlAttributeAttribute )
							{
								XmlAttributeAttribute xmlAttribute = (XmlAttributeAttribute)a;
								string attributeName = xmlAttribute.AttributeName;
								if ( string.IsNullOrEmpty( attributeName ) )
								{
									attributeName = field.Name;
								}

								if ( !HasDefaultValue( field, memberType, memberValue ) )
								{
									// Indexer assignment overwrites any earlier entry with this
									// name, whereas the Add calls elsewhere require unique keys.
									Node[ attributeName ] = memberValue;
								}
								default_element = false;
								break;
							}
							else if ( a is XmlElementAttribute )
							{
								XmlElementAttribute xmlElement = (XmlElementAttribute)a;
								string elementName = xmlElement.ElementName;
								if ( string.IsNullOrEmpty( elementName ) )
								{
									elementName = field.Name;
								}

								if ( !HasDefaultValue( field, memberType, memberValue ) )
								{
									Node[ elementName ] = memberValue;
								}
								default_element = false;
								break;
							}
							else if ( a is XmlTextAttribute )
							{
								// XmlText members are written under the member name but skipped on
								// read.
								Node[ field.Name ] = memberValue;
								default_element = false;
								break;
							}
							else if ( a is XmlIgnoreAttribute )
							{
								default_element = false;
								break;
							}
						}

						if ( default_element )
						{
							SerializeMemberToNewDictionary(
								Node, value, field, memberValue );
						}
					}
				}
			}
		}

		/// <summary>
		/// Serializes an object into a new child dictionary of Node.
		/// </summary>
		/// <param name="Node">The parent dictionary.</param>
		/// <param name="obj">The object to serialize</param>
		/// <returns>A dictionary representing the serialized object</returns>
		public NSDictionary SerializeToNewChild( NSDictionary Node, object obj )
		{
			string elementName;
			XmlRootAttribute xmlRootAttribute = (XmlRootAttribute)Attribute.GetCustomAttribute(
				obj.GetType(), typeof( XmlRootAttribute ), true );
			if ( xmlRootAttribute != null )
			{
				elementName = xmlRootAttribute.ElementName;
			}
			else
			{
				elementName = obj.GetType().Name;
			}

			NSDictionary dictionary = new NSDictionary();
			Node.Add( elementName, dictionary );
			Serialize( dictionary, obj );
			return ( dictionary );
		}
		#endregion

		public void Serialize( NSDictionary Node, object obj )
		{
			Type objType = obj.GetType();
			Serialize( Node, objType, obj );
		}

		public void Serialize( NSDictionary Node, Type objType, object obj )
		{
			// The callback runs before any member is written, so it can prepare state or add its
			// own entries first.
			ISerializationCallback cb = obj as ISerializationCallback;
			if ( cb != null ) cb.OnSerialization( Node );

			FieldInfo[] fields = objType.GetFields( BindingFlags.Public | BindingFlags.Instance );
			PropertyInfo[] properties = objType.GetProperties( BindingFlags.Public | BindingFlags.Instance );

			SerializeMemberToNewDictionary( Node, obj, fields );
			SerializeMemberToNewDictionary( Node, obj, properties );
		}

		public object GetEnumValue( Type enumType, object value )
		{
			FieldInfo[] fields = enumType.GetFields( BindingFlags.Static | BindingFlags.GetField | BindingFlags.Public );
			foreach ( FieldInfo info in fields )
			{
				object enumVal = enumType.InvokeMember(
					info.Name, BindingFlags.GetField, null, value, null );
				// Enum values are matched by Equals, so the argument must be boxed as the enum
				// type itself; a boxed int never matches, and the value is returned unchanged.
				if ( enumVal.Equals( value ) )
				{
					XmlEnumAttribute xmlEnum = (XmlEnumAttribute)Attribute.GetCustomAttribute(
						info, typeof( XmlEnumAttribute ), true );
					if ( xmlEnum != null )
					{
						return ( xmlEnum.Name );
					}
					else
					{
						break;
					}
				}
			}
			//if none matched, perhaps there aren't any custom attributes, so just return the value
			return ( value );
		}

		/// <summary>
		/// Returns the value of a field or property for serializing.
		/// </summary>
		/// <param name="member">The reflection object representing the field.</param>
		/// <param name="obj">The object that contains the field.</param>
		/// <returns>The member value, or null if it could not be read</returns>
		private object GetValue( MemberInfo member, object obj )
		{
			FieldInfo field = member as FieldInfo;
			if ( field != null )
			{
				try
				{
					object val = field.GetValue( obj );
					if ( field.FieldType.IsEnum )
					{
						return ( GetEnumValue( field.FieldType, val ) );
					}
					else if ( field.FieldType.IsGenericType )
					{
						return val;
					}
					else if ( val is byte[] )
					{
						return val;
					}
					else
					{
						// Convert.ChangeType leaves a value that is already of the target type as
						// it is; a value that is not IConvertible, such as an instance held by a
						// member typed as a base class or object, is kept as it is.
						return ( ( val is IConvertible ) ? Convert.ChangeType( val, field.FieldType ) : val );
					}
				}
				catch ( Exception ex )
				{
					Trace.WriteLine( ex.Message );
				}
			}
			else
			{
				PropertyInfo prop = member as PropertyInfo;
				if ( prop != null )
				{
					try
					{
						object val = prop.GetValue( obj, null );
						if ( prop.PropertyType.IsEnum )
						{
							// The value stays boxed as the enum type so that GetEnumValue can
							// match it against the XmlEnum names.
							return ( GetEnumValue( prop.PropertyType, val ) );
						}
						else if ( prop.PropertyType.IsGenericType )
						{
							return ( val );
						}
						else if ( val is byte[] )
						{
							return ( val );
						}
						else
						{
							return ( ( val is IConvertible ) ? Convert.ChangeType( val, prop.PropertyType ) : val );
						}
					}
					catch ( Exception ex )
					{
						Trace.WriteLine( ex.Message );
					}
				}
			}
			return ( null );
		}
		#endregion
		#region Serialize to Existing Element
		/// <summary>
		/// Serializes the members of newObj that differ from oldObj into a child dictionary of Node.
		/// </summary>
		/// <param name="Node">The parent dictionary.</param>
		/// <param name="objType">The type whose members are serialized.</param>
		/// <param name="newObj">The changed object.</param>
		/// <param name="oldObj">The object the new object will be compared to.</param>
		public void SerializeToNewChild( NSDictionary Node, Type objType, object newObj, object oldObj )
		{
			string elementName;
			XmlRootAttribute xmlRootAttribute = (XmlRootAttribute)Attribute.GetCustomAttribute(
				objType, typeof( XmlRootAttribute ), true );
			if ( xmlRootAttribute != null )
			{
				elementName = xmlRootAttribute.ElementName;
			}
			else
			{
				elementName = objType.Name;
			}

			// An existing child dictionary under the same name is reused so that repeated diffs
			// merge into one entry; the cast assumes that any existing value is an NSDictionary.
			object element;
			if ( !Node.TryGetValue( elementName, out element ) )
			{
				element = new NSDictionary();
				Node.Add( elementName, element );
			}
			Serialize( (NSDictionary)element, objType, newObj, oldObj );
		}

		public void Serialize( NSDictionary Node, Type objType, object newObj, object oldObj )
		{
			FieldInfo[] fields = objType.GetFields( BindingFlags.Public | BindingFlags.Instance );
			PropertyInfo[] properties = objType.GetProperties( BindingFlags.Public | BindingFlags.Instance );
			
			SerializeMemberToNewDictionary( Node, newObj, oldObj, fields );
			SerializeMemberToNewDictionary( Node, newObj, oldObj, properties );
		}

		private void SerializeMemberToNewDictionary(
			NSDictionary Node,
			object newObj, object oldObj,
			MemberInfo[] objectMembers )
		{
			foreach ( MemberInfo field in objectMembers )
			{
				object newValue = GetValue( field, newObj );
				// The old value is read from oldObj using the member metadata of objType, so
				// oldObj must expose the same public members; GetValue returns null when a read
				// throws.
				object oldValue = GetValue( field, oldObj );
				// A member that becomes null is not written, so a change to null is never recorded
				// here.
				if ( newValue == null )
				{
					continue;
				}

				// The same HasChanged test runs again inside the per-member overload; both checks
				// must agree for a value to be written.
				if ( HasChanged( field, newValue, oldValue ) )
				{
					Type valueType = newValue.GetType();

					//if this is some kind of array, we'll want to add an array with the
					//values inside it
					if ( valueType.IsArray )
					{
						SerializeMemberToNewDictionary( Node, newObj, field, newValue, oldValue );
					}

					else
					{
						object[] xmlAttributes = field.GetCustomAttributes( true );
						if ( xmlAttributes.Length == 0 )
						{
							SerializeMemberToNewDictionary( Node, newObj, field, newValue, oldValue );
						}
						else
						{
							bool default_element = true;

							//populate the dictionary
							foreach ( Attribute a in xmlAttributes )
							{
								// Unlike the full serializer there is no XmlElementAttribute
								// branch here, so element-marked members fall through to the
								// default path and take their name from the attribute there.
								if ( a is XmlAttributeAttribute )
								{
									XmlAttributeAttribute xmlAttribute = (XmlAttributeAttribute)a;
									string attributeName = xmlAttribute.AttributeName;
									if ( string.IsNullOrEmpty( attributeName ) )
									{
										attributeName = field.Name;
									}

									if ( !HasDefaultValue( field, valueType, newValue ) )
									{
										Node[ attributeName ] = newValue;
									}
									default_element = false;
									break;
								}
								else if ( a is XmlTextAttribute )
								{
									Node[ field.Name ] = newValue;
									default_element = false;
									break;
								}
								else if ( a is XmlIgnoreAttribute )
								{
									default_element = false;
									break;
								}
							}

							if ( default_element )
							{
								SerializeMemberToNewDictionary(
									Node, newObj, field, newValue, oldValue );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Parameters are named (oldValue, newValue) but every caller passes (newValue, oldValue);
		/// the comparison is symmetric, so the order does not change the result. A member marked
		/// with an XmlKeyAttribute whose Key is true always counts as changed, so it is written
		/// even when equal.
		/// </summary>
		private bool HasChanged(
			MemberInfo member,
			object oldValue, object newValue )
		{
			XmlKeyAttribute xmlKeyAttribute = (XmlKeyAttribute)Attribute.GetCustomAttribute(
				member, typeof( XmlKeyAttribute ), true );
			bool key = ( xmlKeyAttribute != null && xmlKeyAttribute.Key );
			if ( !key )
			{
				// Reference equality first covers both values being null, or the same boxed
				// instance, without calling Equals.
				if ( oldValue == newValue )
				{
					return ( false );
				}
				else if ( oldValue != null )
				{
					return ( oldValue.Equals( newValue ) == false );
				}
				else if ( newValue != null )
				{
					return ( newValue.Equals( oldValue ) == false );
				}
			}
			// Reached for key members, and also when the non-key branch falls through (which the
			// checks above do not allow once either value is non-null).
			return ( true );
		}

		private void SerializeMemberToNewDictionary(
			NSDictionary Node,
			object obj,
			MemberInfo member,
			object newValue, object oldValue )
		{
			Type valueType = newValue.GetType();

			if ( HasChanged( member, newValue, oldValue ) )
			{
				string memberName = string.Empty;
				//check for the custom attribute first
				XmlElementAttribute xmlElementAttribute = (XmlElementAttribute)Attribute.GetCustomAttribute(
					member, typeof( XmlElementAttribute ), true );
				if ( xmlElementAttribute != null )
				{
					memberName = xmlElementAttribute.ElementName;
				}
				else
				{
					XmlArrayAttribute xmlArrayAttribute = (XmlArrayAttribute)Attribute.GetCustomAttribute(
						member, typeof( XmlArrayAttribute ), true );
					if ( xmlArrayAttribute != null )
					{
						memberName = xmlArrayAttribute.ElementName;
					}
				}

				//if neither applies, fill in the name with whatever the field's called
				if ( string.IsNullOrEmpty( memberName ) )
				{
					memberName = member.Name;
				}

				// Unlike the full serializer, byte arrays are not excluded here; a byte[] member
				// marked with XmlElementAttribute is written through the array path.
				if ( valueType.IsArray && xmlElementAttribute != null )
				{
					//a bunch of stuff inside another element
					SerializeArrayMemberToNewDictionary( Node, member, (Array)newValue, memberName );
				}
				else
				{
					SerializeMemberToNewDictionary( Node, memberName, member, valueType, newValue, oldValue );
				}
			}
		}

		private void SerializeMemberToNewDictionary(
			NSDictionary Node, string elementName,
			MemberInfo member, Type valueType, object newValue, object oldValue )
		{
			//type conversions
			if ( !valueType.IsNested && ( valueType.IsPrimitive
				|| valueType == typeof( string ) || valueType.IsValueType ) )
			{
				if ( valueType.IsEnum )
				{
					// Enums are stored by their name string, matching how the full serializer
					// writes them.
					Node.Add( elementName, newValue.ToString() );
				}
				else
				{
					Node.Add( elementName, newValue );
				}
			}
			else
			{
				//check for the IEnumerable interface
				if ( newValue is IEnumerable )
				{
					NSArray array = new NSArray();
					Node.Add( elementName, array );
					SerializeEnumerableToArrayInList( array, member, (IEnumerable)newValue );
				}
				//serialize into a nested type
				else
				{
					NSDictionary child = new NSDictionary();
					Node.Add( elementName, child );
					// Nested objects are diffed recursively by declared type, so only the changed
					// members of the child are written into the new child dictionary.
					SerializeMemberToNewDictionary( child, member, valueType, newValue, oldValue );
				}
			}
		}

		private void SerializeMemberToNewDictionary(
			NSDictionary Node, MemberInfo member, Type valueType,
			object newValue, object oldValue )
		{
			Serialize( Node, valueType, newValue, oldValue );
		}

		/// <summary>
		/// Serializes both objects in full and keeps the top-level entries of the new one that
		/// differ. For example, old {A=1, B=2} and new {A=1, B=3} give {B=3}.
		/// </summary>
		public NSDictionary GetChanges( object oldObj, object newObj )
		{
			NSDictionary oldDict = new NSDictionary();
			Serialize( oldDict, oldObj );

			NSDictionary newDict = new NSDictionary();
			Serialize( newDict, newObj );

			return GetChanges( oldDict, newDict );
		}

		/// <summary>
		/// Only keys present in newDict are examined, so a key removed from the new object produces
		/// no entry. Nested NSDictionary or NSArray values are compared with Object.Equals, so
		/// whether an unchanged child is skipped depends on how those types define equality.
		/// </summary>
		private NSDictionary GetChanges( NSDictionary oldDict, NSDictionary newDict )
		{
			NSDictionary node = new NSDictionary();

			foreach ( KeyValuePair<string, object> pair in newDict )
			{
				// A key missing from oldDict compares as null, so any non-null new value under a
				// new key is reported as a change.
				object oldVal = oldDict.TryGetValue( pair.Key, (object)null );
				if ( !Object.Equals( pair.Value, oldVal ) )
				{
					node.Add( pair.Key, pair.Value );
				}
			}

			return node;
		}
		#endregion
	}
	#endregion
}
