/*
 * Keeps each item's name and batch memberships in one of two stores, chosen per item by the IsSql
 * flag of the DeviceItem from GetMediaItem: SQLite rows in database (and archiveDatabase), or an
 * XML property-list document read into an NSDictionary. Every public mutator first mirrors the
 * change to the IDeviceStorage through DeviceSyncHelper and then updates the chosen store. It
 * reports that store through the ref isDevice flag and, when it gets that far, queues a
 * CancelRegistration wrapping the callback in Changes. Early exits call callback.NotifyComplete
 * directly instead. LoadDocument and SaveDocument share one path built from the item id, and
 * SaveDocument records the id in ItemIds.
 */
using System;
namespace App.Media
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using ZALRELIN.Common.Data;
    using ZALRELIN.Serialization;
    using System.Data.SQLite;

    internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable
    {
        #region Inner class

        private partial class ArtistSyncWorker
        {
            #region FindPageIds

            /// <summary>
            /// Returns the batch ids linked to the item that also pass a per-batch count query
            /// filtered by flags. An unknown id yields an empty list. For example, if the item
            /// lists batches 5 and 9 and the count query returns 0 for batch 9, the result is [5].
            /// Ids keep the order in which the store returned them.
            /// </summary>
            public List<long> FindPageIds(long id, AccessFlags flags)
            {
                DeviceItem setting
                    = GetMediaItem(id);
                List<long> batchIdList = new List<long>();
                if (setting == null)
                {
                    return batchIdList;
                }
                // The filter clause is built once from flags and appended after each formatted
                // Text030 query below, so every batch is counted under the same grouping and sort.
                var sql = FormatGroupingSort(flags, string.Empty, SqlQueries.Text028, SqlQueries.Text029);
                if (setting.IsSql)
                {
                    var sqlPath = string.Format(SqlQueries.Text027, id);
                    // Each returned value goes through Convert.ToInt64, so a non-numeric value
                    // throws instead of being skipped.
                    List<object> reslut = QueryListWithRetry(database, sqlPath, StringTable.ReadString(13509));
                    foreach (var item in reslut)
                    {
                        long batch_id = Convert.ToInt64(item);
                        var sqlStr = string.Format(SqlQueries.Text030, batch_id) + sql;
                        var batch_id_count = QueryIntWithRetry(database, sqlStr, StringTable.ReadString(20196));
                        if (batch_id_count != 0)
                        {
                            batchIdList.Add(batch_id);
                        }
                    }
                }
                else
                {
                    // The id is written in uppercase hexadecimal, so id 255 puts "FF" into the
                    // format string.
                    var xml_path = string.Format(StringTable.ReadString(17720), Convert.ToString(id, 16).ToUpper());
                    // This lookup reads from basePath with filePrefix, whereas LoadDocument and
                    // SaveDocument use baseDirectory without a prefix.
                    var metadataXmlPath = Path.Combine(basePath, filePrefix + xml_path + StringTable.ReadString(17745));
                    FileInfo metadataFile = new FileInfo(metadataXmlPath);
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, references to external resources in the document are not
                    // fetched while it loads.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(metadataFile.FullName);
                    NSDictionary iTunes_library = new NSDictionary(xmlDoc);
                    // Batch ids are read only when the key exists and its array holds at least one
                    // element, and an empty list is returned otherwise.
                    if ((iTunes_library.ContainsKey(StringTable.ReadString(20116)) == true)
                        && ((iTunes_library[StringTable.ReadString(20116)] as NSArray).Count > 0))
                    {
                        NSArray batch_id_array = iTunes_library[StringTable.ReadString(20116)] as NSArray;
                        for (int i = 0; i < batch_id_array.Count; i++)
                        {
                            long batch_id = Convert.ToInt64(batch_id_array[i]);
                            var sqlStr = string.Format(SqlQueries.Text030, batch_id) + sql;
                            var batch_id_count = QueryIntWithRetry(database, sqlStr, StringTable.ReadString(20196));
                            if (batch_id_count != 0)
                            {
                                batchIdList.Add(batch_id);
                            }
                        }
                    }
                }
                return batchIdList;
            }

            #endregion

            #region CountPages

            /// <summary>
            /// Returns the single long value produced by the Text116 query on database.
            /// </summary>
            private long CountPages()
            {
                var count = SqliteQueries.ExecuteScalarLong(
                   database,
                   SqlQueries.Text116,
                   StringTable.ReadString(13509),
                   false);
                return count;
            }

            #endregion

            #region RemovePage

            /// <summary>
            /// Deletes the item from the device and from its store, and returns whether the store
            /// deletion succeeded. Unknown ids and items flagged IsTempMetada are rejected before
            /// the device is touched. The device removal runs first, so it stays in effect if a
            /// later store step throws.
            /// </summary>
            public bool RemovePage(long id, IDeviceStorage storage, ISyncCallback callback, ref bool isDevice)
            {
                DeviceItem setting
                    = GetMediaItem(id);
                if (setting == null || setting.IsTempMetada == true)
                {
                    callback.NotifyComplete();
                    return false;
                }
                DeviceSyncHelper.RemoveItem(storage, id);
                bool result = true;
                if (setting.IsSql)
                {
                    string sql = string.Format(SqlQueries.Text233, id);
                    string linkSql = string.Format(SqlQueries.Text234, id);
                    string archiveSql = string.Format(SqlQueries.Text235, id);
                    // Three deletes run in order: the item row, its link rows, and the matching
                    // row in archiveDatabase. The result stays true because the update calls give
                    // no outcome here.
                    SqliteQueries.ExecuteUpdate(database, sql, true);
                    SqliteQueries.ExecuteUpdate(database, linkSql, false);
                    SqliteQueries.ExecuteUpdate(archiveDatabase, archiveSql, true);
                    isDevice = true;
                }
                else
                {
                    isDevice = false;
                    string xml_path = string.Format(StringTable.ReadString(17720), Convert.ToString(id, 16).ToUpper());
                    string metadataXmlPath = Path.Combine(baseDirectory, xml_path + StringTable.ReadString(17745));
                    // A local metadata file under baseDirectory is deleted directly and its id
                    // recorded in ItemIds. Otherwise the result depends on deleting the prefixed
                    // copy under basePath through fileSystem.
                    if (File.Exists(metadataXmlPath))
                    {
                        File.Delete(metadataXmlPath);
                        result = true;
                        ItemIds.Add(id);
                    }
                    else
                    {
                        result = fileSystem.DeleteFile(Path.Combine(basePath, filePrefix + xml_path + StringTable.ReadString(17745)));
                    }
                }
                // This runs even when the file-system delete returned false, so the callback is
                // queued rather than notified on that path.
                Changes.Add(new CancelRegistration(callback));
                return result;
            }

            #endregion

            #region UpdatePageValue

            /// <summary>
            /// Renames the item on the device and then stores val as its new value. It returns
            /// false only for an unknown or temporary item or when no metadata document is
            /// returned.
            /// </summary>
            public bool UpdatePageValue(long id, IDeviceStorage storage, string val, ISyncCallback callback, ref bool isDevice)
            {
                DeviceItem setting
                    = GetMediaItem(id);
                if (setting == null || setting.IsTempMetada == true)
                {
                    callback.NotifyComplete();
                    return false;
                }
                DeviceSyncHelper.RenameItem(storage, id, val);
                if (setting.IsSql)
                {
                    // val and id are bound as SQLite parameters, so the text of val is never
                    // spliced into the Text237 statement.
                    System.Data.SQLite.SQLiteParameter[] parameters = new System.Data.SQLite.SQLiteParameter[]
                    {
                        new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(20205), val),
                        new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(19475), id)
                    };
                    SqliteQueries.ExecuteUpdate(database, SqlQueries.Text237, parameters, false);
                    isDevice = true;
                }
                else
                {
                    NSDictionary metadataNSDic = LoadDocument(id);
                    if (metadataNSDic == null)
                    {
                        callback.NotifyComplete();
                        return false;
                    }
                    // The key is overwritten when present and added otherwise, so a document
                    // lacking it still ends up with the value.
                    if (metadataNSDic.ContainsKey(StringTable.ReadString(20045)))
                    {
                        metadataNSDic[StringTable.ReadString(20045)] = val;
                    }
                    else
                    {
                        metadataNSDic.Add(StringTable.ReadString(20045), val);
                    }
                    SaveDocument(id, metadataNSDic);
                    isDevice = false;
                }
                Changes.Add(new CancelRegistration(callback));
                return true;
            }

            #endregion

            #region AddPageLink

            /// <summary>
            /// Links the item to batch_id on the device and then in the store. In SQLite the new
            /// link's position is one past the item's current link count, so with 3 existing links
            /// it gets 4.
            /// </summary>
            public bool AddPageLink(long id, IDeviceStorage storage, long batch_id, ISyncCallback callback, ref bool isDevice)
            {
                DeviceItem setting
                    = GetMediaItem(id);
                if (setting == null || setting.IsTempMetada == true)
                {
                    callback.NotifyComplete();
                    return false;
                }
                DeviceSyncHelper.AddToPlaylist(storage, id, batch_id);
                if (setting.IsSql)
                {
                    string countSql = string.Format(SqlQueries.JoinedText118, id);
                    int count = SqliteQueries.ExecuteScalarInt(database, countSql, StringTable.ReadString(20216), true);
                    string sql = string.Format(SqlQueries.Text117, batch_id, id, count + 1);
                    SqliteQueries.ExecuteUpdate(database, sql, false);
                    isDevice = true;
                }
                else
                {
                    NSDictionary metadataNSDic = LoadDocument(id);
                    if (metadataNSDic == null)
                    {
                        callback.NotifyComplete();
                        return false;
                    }
                    if (metadataNSDic.ContainsKey(StringTable.ReadString(20116)))
                    {
                        NSArray nowBatchIdArray = metadataNSDic[StringTable.ReadString(20116)] as NSArray;
                        nowBatchIdArray.Add(batch_id);
                    }
                    else
                    {
                        // A document with no batch array gets a new one holding just this id. No
                        // duplicate check is made on either path, so linking the same batch twice
                        // stores it twice.
                        NSArray nowBatchIdArray = new NSArray();
                        nowBatchIdArray.Add(batch_id);
                        metadataNSDic.Add(StringTable.ReadString(20116), nowBatchIdArray);
                    }
                    SaveDocument(id, metadataNSDic);
                    isDevice = false;
                }
                Changes.Add(new CancelRegistration(callback));
                return true;
            }
            #endregion

            #region RemovePageLink

            /// <summary>
            /// Unlinks the item from batch_id. The SQLite branch always reports success, while the
            /// XML branch succeeds only if the batch id was present in the document.
            /// </summary>
            public bool RemovePageLink(long id, IDeviceStorage storage, long batch_id, ISyncCallback callback, ref bool isDevice)
            {
                DeviceItem setting
                    = GetMediaItem(id);
                if (setting == null || setting.IsTempMetada == true)
                {
                    callback.NotifyComplete();
                    return false;
                }
                DeviceSyncHelper.RemoveFromPlaylist(storage, id, batch_id);
                if (setting.IsSql)
                {
                    // The Text174 lookup runs before the Text236 delete, so it reads the rows as
                    // they were before removal.
                    string selSql = string.Format(SqlQueries.Text174, batch_id, id);

                    // Convert.ToString turns a null or DBNull scalar into an empty string, which
                    // skips the follow-up update below.
                    string batchId = Convert.ToString(database.ExecuteScalar(selSql));
                    string sql = string.Format(SqlQueries.Text236, id, batch_id);
                    SqliteQueries.ExecuteUpdate(database, sql, true);
                    if (!string.IsNullOrEmpty(batchId))
                    {
                        // Convert.ToInt32 throws if the value is non-numeric or outside the int
                        // range.
                        int nowBatchId = Convert.ToInt32(batchId);
                        string UnBatchSql = string.Format(SqlQueries.Text175, id, nowBatchId);
                        SqliteQueries.ExecuteUpdate(database, UnBatchSql, true);
                    }
                    isDevice = true;
                    Changes.Add(new CancelRegistration(callback));
                    return true;
                }
                else
                {
                    NSDictionary metadataNSDic = LoadDocument(id);
                    if (metadataNSDic == null)
                    {
                        callback.NotifyComplete();
                        return false;
                    }
                    isDevice = false;
                    if (metadataNSDic.ContainsKey(StringTable.ReadString(20116)))
                    {
                        NSArray nowBatchIdArray = metadataNSDic[StringTable.ReadString(20116)] as NSArray;
                        if (nowBatchIdArray.Contains(batch_id))
                        {
                            nowBatchIdArray.Remove(batch_id);
                            SaveDocument(id, metadataNSDic);
                            Changes.Add(new CancelRegistration(callback));
                            return true;
                        }
                    }
                    // When the key or the id is missing, nothing is saved, the callback is
                    // notified at once, and isDevice is already false.
                    callback.NotifyComplete();
                    return false;
                }
            }
            #endregion

            #region Metadata document

            /// <summary>
            /// Reads the item's metadata document from baseDirectory and parses it into an
            /// NSDictionary. It proceeds only when fileSystem.DeleteDirectory returns true for the
            /// path, and otherwise throws ArgumentException carrying the path.
            /// </summary>
            private NSDictionary LoadDocument(long id)
            {
                string xml_path = string.Format(StringTable.ReadString(17720), Convert.ToString(id, 16).ToUpper());
                string metadataXmlPath = Path.Combine(baseDirectory, xml_path + StringTable.ReadString(17745));
                byte[] data = null;
                if (fileSystem.DeleteDirectory(metadataXmlPath))
                {
                    using (Stream stream = fileSystem.OpenStream(metadataXmlPath, FileOpenMode.RdOnly))
                    {
                        // The buffer is sized from the stream length, and the bytes are decoded as
                        // UTF-8 before parsing.
                        data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                    }
                }
                else
                {
                    throw new ArgumentException(metadataXmlPath);
                }
                string xml = Encoding.UTF8.GetString(data);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);
                NSDictionary metadataNSDic = new NSDictionary(xmlDoc);
                return metadataNSDic;
            }

            /// <summary>
            /// Writes the dictionary back as UTF-8 XML to the same path LoadDocument reads. The id
            /// is added to ItemIds only once, however many times the item is saved.
            /// </summary>
            private void SaveDocument(long id, NSDictionary metadataNSDic)
            {
                if (!ItemIds.Contains(id))
                {
                    ItemIds.Add(id);
                }
                XmlDocument xmlDoc = metadataNSDic.ToXml();
                byte[] data = Encoding.UTF8.GetBytes(xmlDoc.InnerXml);
                string xml_path = string.Format(StringTable.ReadString(17720), Convert.ToString(id, 16).ToUpper());
                string metadataXmlPath = Path.Combine(baseDirectory, xml_path + StringTable.ReadString(17745));
                using (Stream stream = fileSystem.OpenWrite(metadataXmlPath))
                {
                    stream.Write(data, 0, data.Length);
                }
            }

            #endregion

        }
        #endregion

    }
}
