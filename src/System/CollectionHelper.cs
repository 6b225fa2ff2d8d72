namespace System
{
    public static class CollectionHelper
    {
        public static T[] ToArray<T>(System.Collections.ICollection collection)
        {
            T[] items = new T[collection.Count];
            collection.CopyTo(items, 0);
            return items;
        }

        public static bool CharInArray(this char c, char[] array)
        {
            return System.StringUtils.Contains(c, array);
        }
    }
}
