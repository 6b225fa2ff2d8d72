using System.Collections.Generic;

namespace ZALRELIN.UI.DataCollectUtil
{
    /// <summary>
    /// A usage data unit: the key and value pairs, in the order appended, that one collect action
    /// submits.
    /// </summary>
    public class CollectDataBase
    {
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public CollectDataBase Append(string key, string value)
        {
            items.Add(new KeyValuePair<string, string>(key, value));
            return this;
        }
    }
}
