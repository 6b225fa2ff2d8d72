namespace App.Backup.Internal
{
    /// <summary>
    /// The rest of the contact's property lists: finding a property by its id.
    /// </summary>
    partial class ContactItem
    {
        internal partial class PropertyListBase<T, U>
        {
            /// <summary>
            /// The first property with the id, or null.
            /// </summary>
            public T Find(int id)
            {
                foreach (T item in ToArray())
                {
                    if (item.Id == id)
                    {
                        return item;
                    }
                }
                return null;
            }
        }
    }
}
