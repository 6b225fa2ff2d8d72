// Stand-in for MonoMac.Foundation's collections: NSArray, NSMutableArray and NSDictionary, holding
// managed objects.
using System.Collections.Generic;
using System.Linq;

namespace MonoMac.Foundation
{
	public class NSArray : NSObject
	{
		internal readonly List<NSObject> Items = new List<NSObject> ();

		public uint Count {
			get { return (uint) Items.Count; }
		}

		public T GetItem<T> (int index) where T : NSObject
		{
			return (T) Items [index];
		}
	}

	public class NSMutableArray : NSArray
	{
		public void Add (NSObject obj)
		{
			Items.Add (obj);
		}
	}

	public class NSDictionary : NSObject
	{
		internal readonly List<KeyValuePair<NSObject, NSObject>> Pairs = new List<KeyValuePair<NSObject, NSObject>> ();

		NSDictionary ()
		{
		}

		public static NSDictionary FromObjectsAndKeys (NSObject [] objects, NSObject [] keys)
		{
			var dictionary = new NSDictionary ();
			for (int i = 0; i < keys.Length; i++)
				dictionary.Pairs.Add (new KeyValuePair<NSObject, NSObject> (keys [i], objects [i]));
			return dictionary;
		}

		/// <summary>String keys match by their text, other keys by identity.</summary>
		public NSObject ObjectForKey (NSObject key)
		{
			return Pairs.FirstOrDefault (pair => pair.Key == key || pair.Key is NSString && key is NSString && pair.Key.ToString () == key.ToString ()).Value;
		}
	}
}
