/*
 * Queries a server for the drivers available to one device and OS and flattens the response into
 * DriverEntries. OnWork sends the hardware ID with '&' replaced by '#', the USB vendor, product
 * and revision IDs, and the OS value. It then walks a list of items, each with a key and an array
 * of drivers, and records every item-driver pair. DriverEntries stays empty when OnWork fails.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ZALRELIN.Device;
using ZALRELIN.Net;

namespace DriverUpdate
{
    internal class DriverListQueryTask : AsyncTask
    {
        public DriverListQueryTask(string hardwareId, string vendorId, string productId, string revisionId, string osInfo)
        {
            this.hardwareId = hardwareId;
            this.osInfo = osInfo;
            this.vendorId = vendorId;
            this.productId = productId;
            this.revisionId = revisionId;
        }

        private static readonly string QueryUrl = StringTable.GetString(258);

        /// <summary>
        /// Returns the live dictionary, not a copy. Each key joins the item key and the driver key
        /// with a string-table separator, and each value holds the two parts separately.
        /// </summary>
        public Dictionary<string, KeyValuePair<string, string>> DriverEntries
        {
            get
            {
                return this.driverEntries;
            }
        }

        protected override bool OnWork(object workUserState)
        {
            List<RequestParameter> parameters = new List<RequestParameter>();
            // Uses the same '&' to '#' rewrite as DriverDownloadTask; a null hardwareId throws
            // here.
            string normalizedId = this.hardwareId.Replace('&', '#');
            parameters.Add(new RequestParameter(StringTable.GetString(136), normalizedId));
            parameters.Add(new RequestParameter(StringTable.GetString(149), this.vendorId));
            parameters.Add(new RequestParameter(StringTable.GetString(156), this.productId));
            parameters.Add(new RequestParameter(StringTable.GetString(163), this.revisionId));
            parameters.Add(new RequestParameter(StringTable.GetString(168), this.osInfo));
            WasTimestampRequestTask request = new WasTimestampRequestTask(DriverListQueryTask.QueryUrl, true, true, parameters.ToArray());
            bool result = base.ExecuteTask(request);
            JObject resultObject = request.ResultObject;
            if (!result || resultObject == null)
            {
                return false;
            }
            // A failed request, an empty response or a missing item list gives false before any
            // entry is added.
            if (!(resultObject.SelectToken(StringTable.GetString(181)) is JArray items))
            {
                return false;
            }
            foreach (JToken item in items)
            {
                object itemKey = item.SelectToken(StringTable.GetString(202));
                // Items without a key or without a driver array are skipped without error, as are
                // drivers without a key.
                if (itemKey != null)
                {
                    if (!(item.SelectToken(StringTable.GetString(217)) is JArray drivers))
                    {
                        continue;
                    }
                    foreach (JToken driver in drivers)
                    {
                        object driverKey = driver.SelectToken(StringTable.GetString(240));
                        if (driverKey != null)
                        {
                            string key = itemKey.ToString() + StringTable.GetString(255) + driverKey.ToString();
                            // When a combined key repeats, the first pair seen is kept; for item
                            // key A, driver key B and separator S, the key is ASB and the value is
                            // (A, B).
                            if (!this.driverEntries.ContainsKey(key))
                            {
                                this.driverEntries.Add(key, new KeyValuePair<string, string>(itemKey.ToString(), driverKey.ToString()));
                            }
                        }
                    }
                }
            }
            return true;
        }

        private string hardwareId;

        private string osInfo;

        private string vendorId;

        private string productId;

        private string revisionId;

        private Dictionary<string, KeyValuePair<string, string>> driverEntries = new Dictionary<string, KeyValuePair<string, string>>();
    }
}
