/*
 * Keeps a track's artist, composer and genre rows in step with the SQLite library when a track
 * changes, and loads the single-row records and usage counts this needs. Each lookup runs either
 * formatted SQL text or a query with a bound row id through SqliteQueries on the shared database,
 * and accepts a result only when exactly one row comes back. The sync methods follow a common
 * pattern. When an entry's usage count reaches zero, the entry is marked, its row is deleted and
 * the remaining entries are renumbered downward in ids and in orders spaced 100 apart. When the
 * entry is still in use, a flag update is posted instead. An order of uint.MaxValue marks entries
 * that are never deleted or renumbered.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
namespace App.Media
{
	internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable
	{
		private partial class ArtistSyncWorker
		{
			/// <summary>
			/// Formats the id straight into the query text and reads the rows using columnNames.
			/// Returns null when the query yields null, no rows or more than one row.
			/// </summary>
			private MediaLibrary.AlbumRecord LoadAlbum(long id)
			{
				string commandText = string.Format(MediaLibrary.SqlQueries.JoinedText177, id);
				List<Dictionary<string, object>> list = SqliteQueries.QueryRecords(this.database, commandText, this.columnNames);
				MediaLibrary.AlbumRecord result;
				if (list != null && list.Count == 1)
				{
					result = this.ReadArtist(list[0]);
				}
				else
				{
					result = null;
				}
				return result;
			}

			/// <summary>
			/// Binds rowId as a named parameter and reads three columns of the single matching row,
			/// looking each value up by column name. When the row is not found exactly once, all
			/// three outputs are reset to zero rather than left as passed in.
			/// </summary>
			private void LoadTrackCounts(ref int artistId, ref int artistCount, ref int artistOrder, long rowId)
			{
				string[] columns = new string[]
				{
					StringTable.ReadString(20371),
					StringTable.ReadString(20390),
					StringTable.ReadString(20405)
				};
				SQLiteParameter[] parameters = new SQLiteParameter[]
				{
					new SQLiteParameter(StringTable.ReadString(19475), rowId)
				};
				List<Dictionary<string, object>> list = SqliteQueries.QueryRecords(this.database, MediaLibrary.SqlQueries.Text180, parameters, columns);
				if (list != null && list.Count == 1)
				{
					artistId = Convert.ToInt32(list[0][StringTable.ReadString(20371)]);
					artistCount = Convert.ToInt32(list[0][StringTable.ReadString(20390)]);
					artistOrder = Convert.ToInt32(list[0][StringTable.ReadString(20405)]);
				}
				else
				{
					artistId = (artistCount = (artistOrder = 0));
				}
			}

			/// <summary>
			/// schemaVersion picks the query and the column set as a pair: version 1 uses
			/// JoinedText179 with currentColumns, and any other version uses JoinedText178 with
			/// allColumns.
			/// </summary>
			private MediaLibrary.TrackRecord FindAlbum(long albumId)
			{
				string commandText = string.Format((this.schemaVersion == 1) ? MediaLibrary.SqlQueries.JoinedText179 : MediaLibrary.SqlQueries.JoinedText178, albumId);
				List<Dictionary<string, object>> list = SqliteQueries.QueryRecords(this.database, commandText, (this.schemaVersion != 1) ? this.allColumns : this.currentColumns);
				MediaLibrary.TrackRecord result;
				if (list != null && list.Count == 1)
				{
					result = this.ReadAlbum(list[0]);
				}
				else
				{
					result = null;
				}
				return result;
			}

			/// <summary>
			/// Values are read by column name, so the order of the columns array does not have to
			/// match the order of the ref parameters. For example, the fourth listed column fills
			/// trackOrder.
			/// </summary>
			private void LoadTrackPositions(ref int artistId, ref int artistCount, ref int trackValue, ref int artistOrder, ref int trackOrder, long trackId)
			{
				SQLiteParameter[] parameters = new SQLiteParameter[]
				{
					new SQLiteParameter(StringTable.ReadString(19475), trackId)
				};
				string[] columns = new string[]
				{
					StringTable.ReadString(20371),
					StringTable.ReadString(20390),
					StringTable.ReadString(20426),
					StringTable.ReadString(20447),
					StringTable.ReadString(20405)
				};
				List<Dictionary<string, object>> list = SqliteQueries.QueryRecords(this.database, MediaLibrary.SqlQueries.Text181, parameters, columns);
				if (list != null && list.Count == 1)
				{
					artistId = Convert.ToInt32(list[0][StringTable.ReadString(20371)]);
					artistCount = Convert.ToInt32(list[0][StringTable.ReadString(20390)]);
					trackValue = Convert.ToInt32(list[0][StringTable.ReadString(20426)]);
					artistOrder = Convert.ToInt32(list[0][StringTable.ReadString(20405)]);
					trackOrder = Convert.ToInt32(list[0][StringTable.ReadString(20447)]);
				}
				else
				{
					artistId = (artistCount = (trackValue = (artistOrder = (trackOrder = 0))));
				}
			}

			/// <summary>
			/// For Share items, the track's own artist is first removed if nothing uses it any
			/// more. The artist at the item's order is then checked the same way. For all other
			/// formats, only the track's own artist is checked.
			/// </summary>
			private void SyncTrackArtist(MediaLibrary.MediaItem item)
			{
				MediaLibrary.ArtistRecord newArtist = this.FindArtist(item.TrackArtistId);
				MediaLibrary.ArtistRecord otherArtist;
				if (item.Format == AccessFlags.Share)
				{
					int usedId = 0;
					int usedCount = 0;
					int association = 0;
					int trackArtistUsage = 0;
					this.LoadTrackOrder(ref usedId, ref usedCount, ref association, ref trackArtistUsage, item.TrackArtistId);
					if (trackArtistUsage == 0)
					{
						this.SetArtistVisibility(item.TrackArtistId, false);
						// The artist list is read before the row is deleted, so every record
						// returned is saved with its Id lowered by one and copied into Kind.
						List<MediaLibrary.ArtistRecord> list = this.FindArtists(true, item.TrackArtistId);
						SqliteQueries.ExecuteUpdate(this.database, string.Format(MediaLibrary.SqlQueries.JoinedText092, item.TrackArtistId), true);
						for (int i = 0; i < list.Count; i++)
						{
							MediaLibrary.ArtistRecord artist = list[i];
							artist.Id -= 1;
							artist.Kind = artist.Id;
							this.SaveArtist(artist);
						}
						string commandText = string.Format(MediaLibrary.SqlQueries.Text097, newArtist.Id);
						SqliteQueries.ExecuteUpdate(this.database, commandText, true);
					}
					int itemCount = this.CountAlbumItems();
					// Example: if CountAlbumItems returns 5 and TrackArtistOrder is 105, the order
					// points one step past the last item. In that case the sentinel order
					// uint.MaxValue is looked up instead.
					if (itemCount + 100 == item.TrackArtistOrder)
					{
						otherArtist = this.FindArtistByOrder(uint.MaxValue);
					}
					else
					{
						otherArtist = this.FindArtistByOrder(item.TrackArtistOrder);
					}
				}
				else
				{
					otherArtist = newArtist;
				}
				if (otherArtist != null)
				{
					int usedId2 = 0;
					int usedCount2 = 0;
					int association2 = 0;
					int usage = 0;
					// LoadTrackOrder throws ArgumentException if the artist row is not found
					// exactly once, which aborts the rest of the sync.
					this.LoadTrackOrder(ref usedId2, ref usedCount2, ref association2, ref usage, otherArtist.Id);
					if (item.Format == AccessFlags.Share)
					{
						// For Share items the usage count is replaced by a scalar keyed on
						// TrackArtistOrder. The other three values loaded above still feed
						// PostOrderUpdate.
						usage = SqliteQueries.ExecuteScalarInt(this.database, string.Format(MediaLibrary.SqlQueries.Text197, item.TrackArtistOrder), string.Empty, true);
					}
					if (usage == 0)
					{
						// An artist with the sentinel Popularity is only marked, with the refresh
						// statement run; it is neither deleted nor renumbered.
						if (otherArtist.Popularity == uint.MaxValue)
						{
							this.SetArtistVisibility(otherArtist.Id, true);
						}
						else
						{
							this.SetArtistVisibility(otherArtist.Id, false);
							List<MediaLibrary.ArtistRecord> list2 = this.FindArtists(false, otherArtist.Id);
							SqliteQueries.ExecuteUpdate(this.database, string.Format(MediaLibrary.SqlQueries.JoinedText092, otherArtist.Id), true);
							// Only entries above the removed Id shift. Example: if Id 4 is
							// removed, Id 6 with Popularity 700 becomes Id 5 with Popularity 600.
							// Every listed entry is still saved, with Kind and NewNameOrder copied
							// from Id and Popularity.
							for (int j = 0; j < list2.Count; j++)
							{
								MediaLibrary.ArtistRecord artist2 = list2[j];
								if (artist2.Id > otherArtist.Id)
								{
									artist2.Id -= 1;
									if (artist2.Popularity != uint.MaxValue)
									{
										artist2.Popularity -= 100L;
									}
								}
								artist2.Kind = artist2.Id;
								artist2.NewNameOrder = artist2.Popularity;
								this.SaveArtist(artist2);
							}
							string commandText2 = string.Format(MediaLibrary.SqlQueries.Text096, otherArtist.Id);
							SqliteQueries.ExecuteUpdate(this.database, commandText2, true);
						}
					}
					else
					{
						// While the artist is still in use, its flags are refreshed instead of the
						// row being removed.
						this.PostOrderUpdate(usedId2, usedCount2, association2, otherArtist.Id);
					}
				}
			}

			/// <summary>
			/// Unlike LoadTrackCounts, a missing or duplicated row throws ArgumentException here,
			/// and the outputs keep their incoming values.
			/// </summary>
			private void LoadTrackOrder(ref int artistId, ref int artistCount, ref int association, ref int artistOrder, int rowId)
			{
				SQLiteParameter[] parameters = new SQLiteParameter[]
				{
					new SQLiteParameter(StringTable.ReadString(19475), rowId)
				};
				string[] columns = new string[]
				{
					StringTable.ReadString(20371),
					StringTable.ReadString(20390),
					StringTable.ReadString(20405),
					StringTable.ReadString(20470)
				};
				List<Dictionary<string, object>> list = SqliteQueries.QueryRecords(this.database, MediaLibrary.SqlQueries.Text196, parameters, columns);
				if (list != null && list.Count == 1)
				{
					artistId = Convert.ToInt32(list[0][StringTable.ReadString(20371)]);
					artistCount = Convert.ToInt32(list[0][StringTable.ReadString(20390)]);
					artistOrder = Convert.ToInt32(list[0][StringTable.ReadString(20405)]);
					association = Convert.ToInt32(list[0][StringTable.ReadString(20470)]);
				}
				else
				{
					throw new ArgumentException(StringTable.ReadString(20491));
				}
			}

			private MediaLibrary.ArtistRecord FindArtist(int id)
			{
				string commandText = string.Format(MediaLibrary.SqlQueries.JoinedText194, id);
				List<Dictionary<string, object>> list = SqliteQueries.QueryRecords(this.database, commandText, this.columns);
				MediaLibrary.ArtistRecord result;
				if (list != null && list.Count == 1)
				{
					result = this.ReadItemRow(list[0]);
				}
				else
				{
					result = null;
				}
				return result;
			}

			/// <summary>
			/// Orders below 100 return null without querying, which matches order values that start
			/// at 100 and move in steps of 100.
			/// </summary>
			private MediaLibrary.ArtistRecord FindArtistByOrder(long order)
			{
				MediaLibrary.ArtistRecord result;
				if (order < 100L)
				{
					result = null;
				}
				else
				{
					string commandText = string.Format(MediaLibrary.SqlQueries.JoinedText195, order);
					List<Dictionary<string, object>> list = SqliteQueries.QueryRecords(this.database, commandText, this.columns);
					if (list != null && list.Count == 1)
					{
						result = this.ReadItemRow(list[0]);
					}
					else
					{
						result = null;
					}
				}
				return result;
			}

			/// <summary>
			/// The two counts collapse to 0/1 flags, while association and id pass through
			/// unchanged. Example: (3, 0, 7, 12) formats Text198 with {1, 0, 7, 12}.
			/// </summary>
			private void PostOrderUpdate(int artistId, int artistCount, int association, int id)
			{
				string format = MediaLibrary.SqlQueries.Text198;
				object[] array = new object[4];
				array[0] = ((artistId > 0) ? 1 : 0);
				array[1] = ((artistCount > 0) ? 1 : 0);
				array[2] = association;
				array[3] = id;
				string commandText = string.Format(format, array);
				SqliteQueries.ExecuteUpdate(this.database, commandText, false);
			}

			/// <summary>
			/// Text199 always runs for the id. Text200 takes no arguments and runs only when
			/// refreshAll is true.
			/// </summary>
			private void SetArtistVisibility(int id, bool refreshAll)
			{
				string commandText = string.Format(MediaLibrary.SqlQueries.Text199, id);
				SqliteQueries.ExecuteUpdate(this.database, commandText, false);
				if (refreshAll)
				{
					SqliteQueries.ExecuteUpdate(this.database, MediaLibrary.SqlQueries.Text200, true);
				}
			}

			/// <summary>
			/// Mirrors the artist removal for composers. Unlike the artist loop, it saves only the
			/// composers whose Id moved down.
			/// </summary>
			private void SyncComposer(MediaLibrary.MediaItem item)
			{
				MediaLibrary.ComposerEntry newComposer = this.FindComposer(item.ComposerId);
				int usedId = 0;
				int usedOrder = 0;
				this.LoadComposerCounts(ref usedId, ref usedOrder, newComposer.Id);
				if (usedOrder == 0)
				{
					string commandText = string.Format(MediaLibrary.SqlQueries.Text203, newComposer.Id);
					SqliteQueries.ExecuteUpdate(this.database, commandText, false);
					// A composer with the sentinel NameOrder is only updated by Text203; the list
					// is not shifted.
					if (newComposer.NameOrder != uint.MaxValue)
					{
						List<MediaLibrary.ComposerEntry> list = this.LoadComposers();
						SqliteQueries.ExecuteUpdate(this.database, string.Format(MediaLibrary.SqlQueries.JoinedText125, newComposer.Id), true);
						for (int i = 0; i < list.Count; i++)
						{
							MediaLibrary.ComposerEntry composer = list[i];
							if (composer.Id > newComposer.Id)
							{
								composer.Id -= 1;
								if (composer.NameOrder != uint.MaxValue)
								{
									composer.NameOrder -= 100L;
								}
								composer.NewId = composer.Id;
								composer.NewNameOrder = composer.NameOrder;
								this.SaveComposerOrder(composer);
							}
						}
						string commandText2 = string.Format(MediaLibrary.SqlQueries.Text128, newComposer.Id);
						SqliteQueries.ExecuteUpdate(this.database, commandText2, true);
					}
				}
				else
				{
					// The post runs only when usedId is 0, so the flag it formats is always 0 on
					// this path.
					if (newComposer.IsLocked && usedId == 0)
					{
						this.PostComposerUpdate(usedId, item.ComposerId);
					}
				}
			}

			private MediaLibrary.ComposerEntry FindComposer(int id)
			{
				string commandText = string.Format(MediaLibrary.SqlQueries.JoinedText204, id);
				List<Dictionary<string, object>> list = SqliteQueries.QueryRecords(this.database, commandText, this.callTableColumns);
				MediaLibrary.ComposerEntry result;
				if (list != null && list.Count == 1)
				{
					result = this.ReadComposer(list[0]);
				}
				else
				{
					result = null;
				}
				return result;
			}

			/// <summary>
			/// Throws ArgumentException unless exactly one row matches rowId.
			/// </summary>
			private void LoadComposerCounts(ref int usedId, ref int usedOrder, int rowId)
			{
				SQLiteParameter[] parameters = new SQLiteParameter[]
				{
					new SQLiteParameter(StringTable.ReadString(19475), rowId)
				};
				string[] columns = new string[]
				{
					StringTable.ReadString(20371),
					StringTable.ReadString(20405)
				};
				List<Dictionary<string, object>> list = SqliteQueries.QueryRecords(this.database, MediaLibrary.SqlQueries.Text201, parameters, columns);
				if (list != null && list.Count == 1)
				{
					usedId = Convert.ToInt32(list[0][StringTable.ReadString(20371)]);
					usedOrder = Convert.ToInt32(list[0][StringTable.ReadString(20405)]);
				}
				else
				{
					throw new ArgumentException(StringTable.ReadString(20548));
				}
			}

			private void PostComposerUpdate(int usedId, int id)
			{
				string commandText = string.Format(MediaLibrary.SqlQueries.Text202, (usedId > 0) ? 1 : 0, id);
				SqliteQueries.ExecuteUpdate(this.database, commandText, false);
			}

			/// <summary>
			/// The first stats load (flag true) decides whether the genre is still used, judged by
			/// its fourth output.
			/// </summary>
			private void SyncGenre(MediaLibrary.MediaItem item)
			{
				MediaLibrary.GenreRecord genre = this.LoadGenre(item.GenreId);
				int num = 0;
				int num2 = 0;
				int num3 = 0;
				int num4 = 0;
				this.LoadTrackStats(ref num, ref num2, ref num3, ref num4, item.GenreId, true);
				if (num4 == 0)
				{
					string commandText = string.Format(MediaLibrary.SqlQueries.Text209, item.GenreId);
					SqliteQueries.ExecuteUpdate(this.database, commandText, false);
					if (genre.GenreOrder2 != uint.MaxValue)
					{
						// Genres with the sentinel GenreOrder2 keep their place and are not
						// shifted.
						this.ShiftGenreOrders(genre);
					}
				}
				else
				{
					int num5 = 0;
					int num6 = 0;
					int num7 = 0;
					int num8 = 0;
					// A second load with the flag false supplies the three values passed to
					// UpdateTrackStats.
					this.LoadTrackStats(ref num5, ref num6, ref num7, ref num8, item.GenreId, false);
					this.UpdateTrackStats(num5, num6, num7, item.GenreId);
				}
			}
		}
	}
}
