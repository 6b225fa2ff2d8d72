/*
 * Attribute for properties and fields carrying one flag, Key, which is true when applied without
 * arguments.
 */
using System;

namespace ZALRELIN.Serialization
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class XmlKeyAttribute : Attribute
	{
		private bool isKey;

		public bool Key
		{
			get { return isKey; }
			set { isKey = value; }
		}

		public XmlKeyAttribute()
		{
			isKey = true;
		}

		public XmlKeyAttribute(bool key)
		{
			isKey = key;
		}
	}
}
