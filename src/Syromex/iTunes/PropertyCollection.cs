/*
 * Exposes the "hohm" property nodes of a container as Property objects looked up by HohmKind.
 * Lookups go through Find, a linear scan that returns the first property of the given kind. The
 * getters, Try variants and SafeSet methods all build on Find, and the SafeSet methods add a new
 * property when none of that kind exists.
 */
using System;

namespace Syromex.iTunes {

	public class PropertyCollection : NodePropertiesCollection {
		public PropertyCollection(
			NodeContainer nodeContainer,
			Endian endian
		) : base(nodeContainer, "hohm", endian) {
		}

		protected override IItem NewItem(NodeContainer containerData) {
			return new Property(containerData, this.endian);
		}

		public void Add(HohmKind kind, string value) {
			PropertyEncoding encoding = PropertyEncoding.Unicode;
			// Feed URLs are stored as ASCII and Location as UTF-8, while every other kind defaults
			// to Unicode.
			if ( kind == HohmKind.AlbumFeedURL || kind == HohmKind.FeedURL )
				encoding = PropertyEncoding.ASCII;
			else if ( kind == HohmKind.Location )
				encoding = PropertyEncoding.UTF8;
			Property property = new Property(kind, encoding, value, endian);
			base.Add(property);
		}

		public void Add(HohmKind kind, byte[] value) {
			Property property = new Property(kind, value, endian);
			base.Add(property);
		}

		public Property Find(HohmKind kind) {
			foreach ( Property property in this ) {
				if ( property.Kind == kind )
					return property;
			}
			return null;
		}

		public string GetStringValue(HohmKind kind) {
			Property p = Find(kind);
			if ( p != null )
				return p.GetStringValue();
			return String.Empty;
		}

		public bool Remove(HohmKind kind) {
			Property propertyToRemove = Find(kind);
			if ( propertyToRemove != null )
				return Remove(propertyToRemove);
			return false;
		}

		public bool TryGetStringValue(HohmKind kind, out string value) {
			Property p = Find(kind);
			if ( p != null ) {
				value = p.GetStringValue();
				return true;
			}
			value = String.Empty;
			return false;
		}

		public void SafeSetStringValue(HohmKind kind, string value) {
			// A null value is stored as an empty string, so the property is always either created
			// or updated.
			if ( value == null )
				value = String.Empty;

			Property p = Find(kind);
			if ( p != null )
				p.SetStringValue(value);
			else
				Add(kind, value);
		}

		public byte[] GetBytesValue(HohmKind kind) {
			Property p = Find(kind);
			if ( p != null )
				return p.GetBytesValue();
			// An absent kind gives an empty array here, while TryGetBytesValue gives null.
			return new byte[0];
		}

		public bool TryGetBytesValue(HohmKind kind, out byte[] value) {
			Property p = Find(kind);
			if ( p != null ) {
				value = p.GetBytesValue();
				return true;
			}
			value = null;
			return false;
		}

		public void SafeSetBytesValue(HohmKind kind, byte[] value) {
			// An existing property receives the value even if it is null, but a null value never
			// creates a new property.
			Property p = Find(kind);
			if ( p != null )
				p.SetBytesValue(value);
			else if ( value != null )
				Add(kind, value);
		}

		public bool Contains(HohmKind kind) {
			return Find(kind) != null;
		}
	}
}
