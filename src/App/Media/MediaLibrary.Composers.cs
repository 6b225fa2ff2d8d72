/*
 * Composer rows and per-track bookkeeping are written to a SQLite database through SqliteQueries,
 * with statement text from SqlQueries and parameter and column names from StringTable.
 * ResolveTrackComposer is the main path. It uses FindComposer to look up a placeholder composer
 * and the track's named composer. It then either reuses an existing row or inserts a new entry at
 * its sorted position. Every entry after the new one is renumbered and saved through
 * SaveComposerOrder. Ids and orders stay linked as order = id * 100, so a fresh id is derived from
 * the current maximum order as (max + 100) / 100.
 */
using System;
using System.Media;
using System.Timers;

using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Common.Data;

namespace App.Media
{
	internal partial class MediaLibrary
	{
		#region ArtistSyncWorker
		private partial class ArtistSyncWorker
		{

			/// <summary>
			/// Binds seven named values from genre, storing the two flags as 1 or 0. The statement
			/// used depends on schemaVersion: Text111 when it equals 1, Text110 otherwise.
			/// </summary>
			private void InsertComposer(GenreRecord genre)
			{
				List<SQLiteParameter> parameters = new List<SQLiteParameter>();
				parameters.Add(new SQLiteParameter(StringTable.ReadString(19475), genre.Id));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(21765), genre.Name));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(19447), genre.NewGenreOrder));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(21795), genre.IsVisible ? 1 : 0));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(21812), genre.IsLocked ? 1 : 0));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(21831), genre.TrackCount));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(21856), genre.AlbumCount));
				SqliteQueries.ExecuteUpdate(database, (schemaVersion == 1) ? SqlQueries.Text111 : SqlQueries.Text110, parameters.ToArray(), false);
			}

			
			/// <summary>
			/// The page count, the next physical order and the track's PersistentId are formatted
			/// into Text117 as text. The same order is then copied onto the track, so the in-memory
			/// item matches the row just written.
			/// </summary>
			private void UpdatePhysicalOrder(MediaItem track)
			{
				long pageCount = CountPages();
				int physical_order = GetNextPhysicalOrder();
				string query = string.Format(SqlQueries.Text117, track.PersistentId, pageCount, physical_order);
				SqliteQueries.ExecuteUpdate(database, query, false);
				track.PhysicalOrder = physical_order;
			}

			private int GetNextPhysicalOrder()
			{
				int result = SqliteQueries.ExecuteScalarInt(database, SqlQueries.Text115, StringTable.ReadString(20216), true);
				return result;
			}
			/// <summary>
			/// All composer changes for one track are worked out here. An empty Composer maps to
			/// the placeholder entry, a known name reuses its row, and an unknown name is inserted
			/// in sorted order.
			/// </summary>
			private void ResolveTrackComposer(MediaItem track)
			{
				ComposerEntry tag = FindComposer(true, string.Empty);

				if (tag != null)
				{
					// When a placeholder row exists, JoinedText124 runs before any other change in
					// this method.
					SqliteQueries.ExecuteUpdate(database, SqlQueries.JoinedText124, false);
				}

				if (string.IsNullOrEmpty(track.Composer))
				{
					// The placeholder is created only in memory when none was found. With a
					// maximum order of 300, its Id is (300 + 100) / 100 = 4.
					if (tag == null)
					{
						tag = new ComposerEntry();
						tag.Id = (GetMaxComposerOrder() + 100) / 100;
						tag.IsVisible = true;
						tag.Name = StringTable.ReadString(21879);
						tag.SortName = StringTable.ReadString(21879);
						tag.NameOrder = uint.MaxValue;
					}

					track.ComposerId = tag.Id;
					// The track order is computed the same way, so the example gives 400, which
					// matches Id 4 times 100.
					track.ComposerOrder = GetMaxComposerOrder() + 100;

					tag.NewId = tag.Id;
					tag.NewNameOrder = tag.NameOrder;
					// Uses |= so the lock flag can only be raised here, never cleared.
					tag.IsLocked |= track.Format == AccessFlags.Read;

					SaveComposerOrder(tag);
				}
				else
				{
					ComposerEntry tag1 = FindComposer(false, track.Composer);

					// found a row
					if(tag1 != null)
					{
						track.ComposerId = tag1.Id;
						track.ComposerOrder = (int)tag1.NameOrder;

						// An existing entry is changed only to raise its lock flag, and Text130
						// writes that flag only when it was not set before.
						if (!tag1.IsLocked && track.Format == AccessFlags.Read)
						{
							tag1.IsLocked = true;

							string query = string.Format(SqlQueries.Text130, 1, tag1.Id);
							SqliteQueries.ExecuteUpdate(database, query, false);
						}
					}
					else
					{
						// An unknown name becomes a hidden entry whose id is a provisional value
						// until its sorted position is known.
						ComposerChange tag3 = new ComposerChange();
						tag3.expected = new ComposerEntry();
						tag3.expected.IsLocked = track.Format == AccessFlags.Read;
						tag3.expected.Id = (GetMaxComposerOrder() + 100) / 100;
						tag3.expected.IsVisible = false;
						tag3.expected.Name = track.Composer;
						tag3.expected.SortName = track.SortComposerName;

						List<ComposerEntry> tags = LoadComposers();
						List<ComposerEntry> allGenres = tags;

						// The existing composers and the new entry are sorted together by
						// ArtistOrderComparer. The new entry's zero-based position sets its id and
						// order: index 2 gives Id 3 and order 300.
						List<Candidate> sortedTags = allGenres.ConvertAll<Candidate>(PersonToCandidate);

						sortedTags.Add(tag3.expected);
						sortedTags.Sort(new ArtistOrderComparer());
						int index = sortedTags.FindIndex(new Predicate<Candidate>(tag3.Matches));

						if (index != -1)
						{
							tag3.expected.NewId = index + 1;
							tag3.expected.Id = index + 1;
							tag3.expected.NameOrder = ((long) index + 1) * 100;
							tag3.expected.NewNameOrder = ((long) index + 1) * 100;
							track.ComposerId = tag3.expected.NewId;
							track.ComposerOrder = (int)tag3.expected.NewNameOrder;
						}
						else
						{
							// If the entry is not found after sorting, the method throws, so no
							// renumbering happens.
							throw new ArgumentException(StringTable.ReadString(21912));
						}

						SqliteQueries.ExecuteUpdate(database, string.Format(SqlQueries.JoinedText125, tag3.expected.Id), true);

						// Inserting at Id - 1 shifts every later entry one place, and the loop
						// below relies on that.
						allGenres.Insert(tag3.expected.Id - 1, tag3.expected);
						bool unchanged = true;

						// Saves the new entry and every entry after it. Each later entry at index
						// i gets NewId i + 1 and order (i + 1) * 100. unchanged stays true only
						// when nothing follows the new entry.
						for (int i = 0; i < allGenres.Count; i++)
						{
							if (i >= tag3.expected.Id - 1)
							{
								ComposerEntry genreTag2 = allGenres[i];

								if (i > tag3.expected.Id - 1)
								{
									genreTag2.NewId = i + 1;
									genreTag2.NewNameOrder = ((long)i + 1) * 100;
									unchanged = false;
								}

								SaveComposerOrder(genreTag2);
							}
						}
						string query = string.Format(SqlQueries.Text129, tag3.expected.NewId);

						SqliteQueries.ExecuteUpdate(database, query, unchanged);
					}

					// The maximum order is read again after the inserts, so an existing
					// placeholder is moved to the id just past the current maximum.
					if (tag != null)
					{
						tag.NewId = (GetMaxComposerOrder() + 100) / 100;
						tag.NewNameOrder = tag.NameOrder;
						SaveComposerOrder(tag);
					}
				}
			}

			/// <summary>
			/// Saves the specified composer with its new id and order
			/// </summary>
			/// <param name="tag">composer to save</param>
			private void SaveComposerOrder(ComposerEntry tag)
			{
				// Writes NewId and NewNameOrder rather than Id and NameOrder, so callers must set
				// both New fields before calling.
				List<SQLiteParameter> parameters = new List<SQLiteParameter>();
				parameters.Add(new SQLiteParameter(StringTable.ReadString(19475), tag.NewId));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(20205), tag.Name));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(19447), tag.NewNameOrder));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(21927), tag.SortName));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(21795), tag.IsVisible ? 1 : 0));
				parameters.Add(new SQLiteParameter(StringTable.ReadString(21812), tag.IsLocked ? 1 : 0));

				SqliteQueries.ExecuteUpdate(database, 
					SqlQueries.Text127, parameters.ToArray(), false);
			}

			/// <summary>
			/// Retrieves the specified composer from the database if it exists
			/// </summary>
			/// <param name="unknown">Whether to look up the placeholder composer</param>
			/// <param name="name">composer to find</param>
			/// <returns>Composer entry, or null</returns>
			private ComposerEntry FindComposer(bool unknown, string name)
			{
				// When unknown is true, JoinedText121 runs without parameters and name is ignored.
				// Otherwise the name is bound as a parameter.
				List<Dictionary<string, object>> dbreaders = null;

				if (unknown)
				{
					string query = SqlQueries.JoinedText121;
					dbreaders = SqliteQueries.QueryRecords(database, query, callTableColumns);
				}
				else
				{
					List<SQLiteParameter> parameters = new List<SQLiteParameter>();
					parameters.Add(new SQLiteParameter(StringTable.ReadString(20205), name));
					dbreaders = SqliteQueries.QueryRecords(database,
						SqlQueries.JoinedText120,
						parameters.ToArray(), callTableColumns);
				}
				// An entry is returned only for exactly one row. Zero rows, several rows or a null
				// result all give null.
				if (dbreaders != null && dbreaders.Count == 1)
				{
					ComposerEntry genreTag = ReadComposer(dbreaders[0]);
					return genreTag;
				}
				return null;
			}

			/// <summary>
			/// Returns an empty list rather than null when the query yields nothing.
			/// </summary>
			private List<ComposerEntry> LoadComposers()
			{
				List<Dictionary<string, object>> dbreaders = SqliteQueries.QueryRecords(database,
					SqlQueries.Text119,
					callTableColumns);

				List<ComposerEntry> list = new List<ComposerEntry>();

				if (dbreaders != null)
				{
					for (int i = 0; i < dbreaders.Count; i++)
					{
						ComposerEntry tag = ReadComposer(dbreaders[i]);
						list.Add(tag);
					}
				}
				return list;
			}

			/// <summary>
			/// Each flag becomes true only when its stored value converts to exactly 1. A missing
			/// column key makes the dictionary indexer throw.
			/// </summary>
			private ComposerEntry ReadComposer(Dictionary<string, object> pHashtable)
			{
				ComposerEntry tag = new ComposerEntry();

				// read row from database
				tag.IsLocked = Convert.ToInt32(pHashtable[StringTable.ReadString(21730)]) == 1 ? true : false;
				tag.Id = Convert.ToInt32(pHashtable[StringTable.ReadString(13509)]);
				tag.IsVisible = Convert.ToInt32(pHashtable[StringTable.ReadString(21008)]) == 1 ? true : false;
				tag.Name = pHashtable[StringTable.ReadString(20045)].ToString();
				tag.NameOrder = Convert.ToInt64(pHashtable[StringTable.ReadString(20968)]);
				tag.SortName = pHashtable[StringTable.ReadString(20989)].ToString();

				return tag;
			}

			/// <summary>
			/// The maximum composer order, read as a scalar from Text122, is the base for every new
			/// id and order computed above.
			/// </summary>
			private int GetMaxComposerOrder()
			{
				int result = SqliteQueries.ExecuteScalarInt(database, 
					SqlQueries.Text122, StringTable.ReadString(20216), true);
				return result;
			}
			
			/// <summary>
			/// The track's Kind selects one of four statements, and FileSize2 is formatted into it.
			/// Any kind not listed throws before anything is written.
			/// </summary>
			private void LogTrackKind(MediaItem track)
			{
				string query = string.Empty;
				switch (track.Kind)
				{
					case TrackKind.Movie:
						{
							query = string.Format(SqlQueries.Text131, track.FileSize2);
							break;
						}
					case TrackKind.TvShow:
					case TrackKind.Video:
						{
							query = string.Format(SqlQueries.JoinedText134, track.FileSize2);
							break;
						}
					case TrackKind.MusicVideo:
					case TrackKind.Ringtone:
						{
							query = string.Format(SqlQueries.JoinedText132, track.FileSize2);
							break;
						}
					case TrackKind.Audio:
					case TrackKind.Podcast:
					case TrackKind.Rental:
					case TrackKind.Book:
						{
							query = string.Format(SqlQueries.JoinedText133, track.FileSize2);
							break;
						}
					default:
						throw new ArgumentException(StringTable.ReadString(20233));
				}
				SqliteQueries.ExecuteUpdate(database, query, false);
			}
		}
		#endregion
	}
}
