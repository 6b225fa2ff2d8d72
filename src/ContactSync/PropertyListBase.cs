namespace ContactSync
{
    internal partial class Contact
    {
        internal partial class PropertyListBase<T, TItem>
        {
            /// <summary>
            /// The first property of the list with the given id, or null.
            /// </summary>
            public T FindById(int id)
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
