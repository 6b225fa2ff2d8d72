/*
 * Wraps a SqliteHelper with query helpers that turn empty or missing results into
 * ArgumentExceptions whose message ends with the SQL text. Each helper has an overload that passes
 * null for the parameters, and a null parameter array selects the helper's parameterless call. The
 * integer and long readers share QueryScalar, which decides what counts as empty and whether that
 * is an error. The column and record readers turn a DataTable into plain lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace App.Media {
    internal class SqliteQueries {
        public static void ExecuteUpdate(ZALRELIN.Common.Data.SqliteHelper helper, string sql, bool allowNoRowsAffected) {
            ExecuteUpdate(helper, sql, null, allowNoRowsAffected);
        }

        public static void ExecuteUpdate(ZALRELIN.Common.Data.SqliteHelper helper, string sql, SQLiteParameter[] parameters, bool allowNoRowsAffected) {
            int result = 0;
            if (parameters != null) {
                result = helper.ExecuteNonQuery(sql, parameters);
            } else {
                result = helper.ExecuteNonQuery(sql);
            }
            // Zero affected rows counts as a failure unless the caller allows it, so a statement
            // that matches no rows throws.
            if (result == 0 && !allowNoRowsAffected) {
                throw new ArgumentException(StringTable.ReadString(68004) + sql);
            }
        }

        public static int ExecuteScalarInt(ZALRELIN.Common.Data.SqliteHelper helper, string sql, string column, bool allowEmpty) {
            return ExecuteScalarInt(helper, sql, null, column, allowEmpty);
        }

        public static int ExecuteScalarInt(ZALRELIN.Common.Data.SqliteHelper helper, string sql, SQLiteParameter[] parameters, string column, bool allowEmpty) {
            object value = QueryScalar(helper, sql, parameters, column, allowEmpty);
            // QueryScalar returns null only when allowEmpty is true and nothing was found, so the
            // caller then gets 0 and cannot tell it from a stored zero.
            if (value != null) {
                // On the parameterless path the value is a string, so Convert parses it, and text
                // that is not an integer throws FormatException.
                return Convert.ToInt32(value);
            }
            return 0;
        }

        public static long ExecuteScalarLong(ZALRELIN.Common.Data.SqliteHelper helper, string sql, string column, bool allowEmpty) {
            return ExecuteScalarLong(helper, sql, null, column, allowEmpty);
        }

        public static long ExecuteScalarLong(ZALRELIN.Common.Data.SqliteHelper helper, string sql, SQLiteParameter[] parameters, string column, bool allowEmpty) {
            object value = QueryScalar(helper, sql, parameters, column, allowEmpty);
            if (value != null) {
                return Convert.ToInt64(value);
            }
            return 0;
        }

        public static List<object> QueryColumn(ZALRELIN.Common.Data.SqliteHelper helper, string sql, string column) {
            return QueryColumn(helper, sql, null, column);
        }

        public static List<object> QueryColumn(ZALRELIN.Common.Data.SqliteHelper helper, string sql, SQLiteParameter[] parameters, string column) {
            List<object> result = new List<object>();
            DataTable dataTable;
            if (parameters != null) {
                dataTable = helper.ExecuteDataTable(sql, parameters);
            } else {
                dataTable = helper.ExecuteDataTable(sql);
            }
            // A null table throws, while a table with no rows yields an empty list.
            if (dataTable != null) {
                if (dataTable.Rows != null && dataTable.Rows.Count > 0) {
                    foreach (DataRow dataRow in dataTable.Rows) {
                        // Adds one entry per row in table order; DBNull cells are added as they
                        // are, not turned into null.
                        result.Add(dataRow[column]);
                    }
                }
                return result;
            }
            throw new ArgumentException(StringTable.ReadString(68023) + sql);
        }

        public static List<Dictionary<string, object>> QueryRecords(ZALRELIN.Common.Data.SqliteHelper helper, string sql, string[] columns) {
            return QueryRecords(helper, sql, null, columns);
        }

        public static List<Dictionary<string, object>> QueryRecords(ZALRELIN.Common.Data.SqliteHelper helper, string sql, SQLiteParameter[] parameters, string[] columns) {
            DataTable dataTable;
            if (parameters != null) {
                dataTable = helper.ExecuteDataTable(sql, parameters);
            } else {
                dataTable = helper.ExecuteDataTable(sql);
            }
            if (dataTable != null) {
                List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
                if (dataTable.Rows != null && dataTable.Rows.Count > 0) {
                    foreach (DataRow dataRow in dataTable.Rows) {
                        Dictionary<string, object> dictionary = new Dictionary<string, object>();
                        // Only the requested names become keys, and a name missing from the result
                        // set makes the DataRow indexer throw.
                        foreach (var columnName in columns) {
                            dictionary[columnName] = dataRow[columnName];
                        }
                        list.Add(dictionary);
                    }
                }
                return list;
            }
            throw new ArgumentException(StringTable.ReadString(68042) + sql);
        }

        /// <summary>
        /// Returns the cell value or a non-empty string. It returns null when allowEmpty permits an
        /// empty result and throws otherwise.
        /// </summary>
        private static object QueryScalar(ZALRELIN.Common.Data.SqliteHelper helper, string sql, SQLiteParameter[] parameters, string column, bool allowEmpty) {
            if (parameters != null) {
                DataTable dataTable = helper.ExecuteDataTable(sql, parameters);
                if (dataTable != null) {
                    if (dataTable.Rows.Count > 0) {
                        // More than one row is an error rather than a reason to take the first
                        // row, while zero rows fall through to the empty handling below.
                        if (dataTable.Rows.Count != 1) {
                            throw new ArgumentException(StringTable.ReadString(68093) + sql);
                        }
                        // A DBNull cell is treated the same as having no row.
                        if (!(dataTable.Rows[0][column] is DBNull)) {
                            return dataTable.Rows[0][column];
                        }
                    }
                }
            } else {
                // Without parameters the column name is not used for reading. The helper's scalar
                // result becomes text, and a null or DBNull result becomes an empty string, which
                // counts as empty.
                string @value = Convert.ToString(helper.ExecuteScalar(sql));
                if (!String.IsNullOrEmpty(@value)) {
                    return @value;
                }
            }
            if (allowEmpty) {
                return null;
            }
            // The message joins two looked-up strings with the column name and the SQL text.
            throw new ArgumentException(StringTable.ReadString(68112) + column + StringTable.ReadString(9707) + sql);
        }
    }
}
