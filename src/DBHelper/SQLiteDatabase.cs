/*
 * Wraps one SQLiteConnection per instance and runs SQL through it. The constructors build the
 * connection string without opening it, deciding whether to keep a password from the file's
 * opening characters via IsPDADatabase. PrepareCommand then opens the connection lazily before a
 * command runs. Reads come back as a DataTable, as lists mapped through NameMap, as scalars or as
 * a live reader. Writes go through ExecuteNonQuery, through multi-statement transactions, or
 * through a cache of adapters keyed by query text whose generated INSERT, UPDATE and DELETE
 * commands push DataTable changes back. Many failures are shown through ComNoti and turned into
 * return values such as 0, -1, false or an empty table instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Data;
using System.Data.SQLite;
using CalbeNiaCSharp;
using System.Collections;

namespace DBHelper
{
    /// <summary>
    /// 对象系统功能访问类
    /// 实现对数据库的访问
    /// </summary>
    public sealed partial class SQLiteDatabase : IDisposable
    {
        /// <summary>
        /// sqlite 数据连接实例
        /// </summary>
        private SQLiteConnection conn = null;

        /// <summary>
        /// true表示数据库文件存在，false表示数据库文件不存在
        /// </summary>
        private bool bIsDatabaseExist = false;

        // 构造函数

        /// <summary>
        /// 建立一个新的对SQLite的数据库的访问类实例
        /// 
        /// 此构造方法适用于对当前打开着的数据库的操作
        /// 默认使用 UTF8 编码方式
        /// </summary>
        /// <param name="file">数据库文件路径</param>
        public SQLiteDatabase(string file)
            : this(file, String.Empty, false)
        {
        }

        /// <summary>
        /// 建立一个新的对SQLite的数据库的访问类实例
        /// 
        /// 此构造方法适用于对当前打开着的数据库的操作
        /// </summary>
        /// <param name="file">数据库文件路径</param>
        /// <param name="pass">数据文件密码</param>
        /// <param name="pooling">是否对连接使用池技术</param>
        public SQLiteDatabase(string file, string pass, bool pooling)
        {
            // Two passes: an exception that is not an SQLiteException waits 200 ms on the first
            // pass and is rethrown on the second.
            int attempts = 2;

            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    // IsPDADatabase also reports through bIsDatabaseExist whether the file exists;
                    // it returns true only for an existing file whose opening characters differ
                    // from c_FileHeader.
                    bool bIsPDADatabase = IsPDADatabase(file, out bIsDatabaseExist);

                    // The password survives only for an existing file whose header differs from
                    // c_FileHeader; a missing file, or one starting with c_FileHeader, gets a
                    // connection string without Password.
                    if (!bIsPDADatabase || !bIsDatabaseExist)
                    {
                        // 不是PDA的数据库，不使用密码

                        pass = string.Empty;
                    }

                    SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();

                    builder.DataSource = file;

                    if (!string.IsNullOrEmpty(pass))
                    {
                        builder.Password = pass;
                    }

                    builder.Pooling = pooling;

                    // The connection is only created here, not opened; PrepareCommand opens it on
                    // first use.
                    conn = new SQLiteConnection(builder.ToString());

                    if (bIsDatabaseExist && !bIsPDADatabase)
                    {
                        // 文件存在但不是PDA数据库时，设置密码
                        if (!string.IsNullOrEmpty(pass))
                        {
                            conn.Close();
                            // 设置密码
                            conn = CreateConnection(file, pass, pooling);
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    // On NotADatabase with a non-empty password, CreateConnection opens the file
                    // with that password and applies it through ChangePassword, and the loop body
                    // runs again; with an empty password, and for every other SQLite error, the
                    // exception is rethrown unchanged.
                    if (ex.ResultCode == SQLiteErrorCode.NotADatabase)
                    {
                        // 文件存在，但文件头不是SQLite数据库的文件头
                        if (!string.IsNullOrEmpty(pass))
                        {
                            conn = CreateConnection(file, pass, pooling);

                            continue;
                        }
                    }

                    throw;

                }
                catch (Exception ex)
                {

                    // i starts at 0, so with attempts = 2 the failure at i = 0 sleeps and retries,
                    // and the failure at i = 1 is rethrown.
                    if (i >= attempts - 1)
                    {
                        throw;
                    }
                    Thread.Sleep(200);
                    continue;
                }

                // Reached only after a pass that threw nothing.
                break;
            }
        }

        /// <summary>
        /// 建立一个新的对SQLite的数据库的访问类实例
        /// 此构造方法适用于对当前打开着的数据库的操作
        /// </summary>
        /// <param name="file">数据库文件路径</param>
        public SQLiteDatabase(string file, SQLiteDateFormats StrDateFormat, DateTimeKind LocalDateTime) : this(file, StrDateFormat, LocalDateTime, SQLiteJournalModeEnum.Default)
        {
        }

        /// <summary>
        /// Cache of FILL entries keyed by the exact query text passed to FindFill; entries live
        /// until Dispose, which disposes each one and sets the field to null.
        /// </summary>
        private Dictionary<string, FILL> m_FillCache = new Dictionary<string, FILL>();

        /// <summary>
        /// 建立一个新的对SQLite的数据库的访问类实例
        /// 此构造方法适用于不管文件是否存在
        /// </summary>
        /// <param name="file">数据库文件路径</param>
        public SQLiteDatabase(string file, SQLiteDateFormats StrDateFormat, DateTimeKind LocalDateTime, SQLiteJournalModeEnum sQLiteJournalMode)
        {
            // The file is marked as existing without being checked; FailIfMissing makes opening
            // fail on a missing path instead of creating a new empty database.
            bIsDatabaseExist = true;
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = file;
            builder.Pooling = false;
            builder.FailIfMissing = true;
            // Date storage format, DateTimeKind and journal mode come from the arguments; the
            // three-argument overload passes SQLiteJournalModeEnum.Default.
            builder.DateTimeFormat = StrDateFormat;
            builder.DateTimeKind = LocalDateTime;
            builder.JournalMode = sQLiteJournalMode;

            conn = new SQLiteConnection(builder.ToString());

        }

        /// <summary>
        /// 建立一个新的对SQLite的数据库的访问类实例
        /// 
        /// 此构造方法适用于对当前打开着的数据库的操作
        /// </summary>
        /// <param name="con">数据库连接</param>
        public SQLiteDatabase(SQLiteConnection con)
        {
            // The given connection is used as is, neither opened nor checked, and bIsDatabaseExist
            // stays false; Dispose later closes and disposes it, so this instance takes it over.
            conn = con;
        }

        // 析构函数

        /// <summary>
        /// 资源析构函数
        /// </summary>
        ~SQLiteDatabase()
        {

            // Dispose(false) does nothing, because all cleanup sits in the bDisposing branch, so
            // the finalizer never touches managed objects.
            Dispose(false);
        }

        /// <summary>
        /// 释放不在终结器控制中的进程
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is skipped for this instance.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放不再终结器控制中的进程
        /// </summary>
        public void Close()
        {
            // Identical to Dispose: the connection is disposed and the instance can't run further
            // commands.
            Dispose();
        }

        /// <summary>
        /// 资源释放函数
        /// </summary>
        /// <param name="bDisposing">是否释放资源</param>
        private void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // Each cached FILL disposes its table and adapter; nulling the field makes a
                // second Dispose skip this block.
                var sqlcache = m_FillCache;
                if (sqlcache != null)
                {
                    foreach (var fill in sqlcache)
                    {
                        fill.Value.Dispose();
                    }
                    m_FillCache = null;
                }

                var c = conn;
                if (c != null)
                {
                    try
                    {
                        // A close error is shown through ComNoti and not rethrown, so the
                        // connection is still disposed and conn cleared; after that PrepareCommand
                        // throws DataException because conn is null.
                        if (c.State == ConnectionState.Open)
                        {
                            c.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        ComNoti.ShowAlarmExclamationOkAsync(ex);
                    }
                    c.Dispose();
                    conn = null;
                }
            }
        }

        /// <summary>
        /// 创建指定文件路径的数据库文件
        /// <param name="path">
        /// 数据库的路径指定，绝对路径
        /// </param>
        /// </summary>
        public static bool CreateFile(string path)
        {
            // Failure is shown through ComNoti and reported as false instead of being thrown.
            bool bSucceeded = true;
            try
            {
                SQLiteConnection.CreateFile(path);
            }
            catch (Exception ex)
            {
                bSucceeded = false;
                ComNoti.ShowAlarmExclamationOkAsync($@"文件的SQLite 数据库文件失败，错误：{ex}");
            }

            return bSucceeded;
        }

        /// <summary>
        /// 检测数据库文件，是否为PDA的数据
        /// </summary>
        /// <param name="filePath">数据库文件路径</param>
        /// <param name="bDatabaseFileExist">数据库文件是否存在 true表示存在；false表示不存在</param>
        /// <returns></returns>
        public static bool IsPDADatabase(string filePath, out bool bDatabaseFileExist)
        {
            // 数据库文件存在
            if (bDatabaseFileExist = File.Exists(filePath))
            {
                // The file is opened read-only with FileShare.ReadWrite, so the check can run
                // while another handle has it open for writing; any I/O error is swallowed and the
                // method returns false.
                try
                {
                    using (FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // A file no longer than c_FileHeader falls through to false, as does a
                        // missing file.
                        if (fileStream.Length > c_FileHeader.Length)
                        {
                            // 读取文件头判断

                            BinaryReader br = new BinaryReader(fileStream, Encoding.UTF8);

                            // ReadChars decodes UTF-8, so the count is in characters, not bytes; a
                            // header equal to c_FileHeader returns false, and anything else
                            // returns true.
                            char[] header = br.ReadChars(c_FileHeader.Length);

                            var header_string = new string(header);

                            return !string.Equals(header_string, c_FileHeader);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            return false;
        }

        /// <summary>
        /// 创建带有指定文件连接
        /// </summary>
        /// <param name="file"></param>
        /// <param name="pass"></param>
        /// <param name="pooling"></param>
        /// <returns></returns>
        private static SQLiteConnection CreateConnection(string file, string pass, bool pooling)
        {
            // Built the same way as in the password constructor, but this connection is opened
            // here.
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();

            builder.DataSource = file;

            if (!string.IsNullOrEmpty(pass))
            {
                builder.Password = pass;
            }

            builder.Pooling = pooling;

            var con = new SQLiteConnection(builder.ToString());

            // ChangePassword needs an open connection, so the returned connection is already open,
            // unlike the ones built in the constructors.
            con.Open();

            con.ChangePassword(pass);
            return con;
        }

        /// <summary>
        /// 执行一条语句
        /// 参数指定了SQL 语句的代表的意义
        /// </summary>
        /// <param name="cmd">SQL 语句对象</param>
        /// <param name="sqlStr">SQL 语句</param>
        /// <param name="param">SQL 语句对应的参数，可以没有，或为多条</param>
        private void PrepareCommand(SQLiteCommand cmd, string sqlStr, params SQLiteParameter[] param)
        {
            // Every parameterized path runs through here before executing; clearing Parameters
            // first matters when one SQLiteCommand is reused for several statements, as the
            // transactional Update does.
            if (conn != null)
            {
                cmd.Parameters.Clear();

                cmd.Connection = conn;

                cmd.CommandText = sqlStr;

                // Each command prepared here gets a 30-second timeout.
                cmd.CommandTimeout = 30;

                // A null array, as passed by ExecuteScalar(string) and ExecuteDataSet(string),
                // adds no parameters.
                if (param != null)
                    cmd.Parameters.AddRange(param);

                // The connection is opened lazily and stays open afterwards, until a reader opened
                // with CloseConnection closes it or Dispose runs.
                if (conn.State != ConnectionState.Open) conn.Open();
            }
            else
            {
                // Reached after Dispose, or when the connection constructor was given null.
                throw new DataException($"SQLite-数据库链接失败");
            }
        }

        #region executeDataset 与>

        /************************************************************************************************************
        * 执行查询语句，并返回一个填充了的数据集的DataTable类对象DataAdapter.Fill(dataAdapter.SelectCommand)
        * 查询字符串
        * param查询参数
        *  查询数据库，返回一个DataTable类型表。
        ***************************************************************************************************************/
        public DataTable ExecuteDataSet(string query, params SQLiteParameter[] param)
        {
            // Locking on the instance makes calls into the locking methods on the shared
            // connection run one at a time.
            lock (this)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, query, param);

                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);

                    try
                    {
                        DataTable ds = new DataTable();

                        // Fill loads every result row into a new table on each call.
                        int ret = adapter.Fill(ds);

                        return ds;
                    }
                    finally
                    {
                        // The adapter is disposed here and the command by using; the returned
                        // table belongs to the caller.
                        if (adapter != null)
                        {
                            adapter.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 执行查询语句，并返回一个填充了的数据集的DataTable类对象（不继续设置任何参数）
        /// 
        /// 查询字符串
        /// 
        /// 查询数据库，返回一个DataTable类型表。
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public DataTable ExecuteDataSet(string query)
        {
            SQLiteParameter[] noparam = null;
            // Passing a typed null array selects the params overload instead of this one and
            // leaves param null, so PrepareCommand adds no parameters.
            return ExecuteDataSet(query, noparam);
        }

        #endregion

        #region Query

        /// <summary>
        /// 执行查询语句，将结果集的每一行映射为指定类型的对象，返回对象列表
        /// </summary>
        /// <param name="query"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public List<T> ExecuteQuery<T>(string query, params SQLiteParameter[] param)
        {
            // NameMap builds the T objects from the table's columns and rows, and the table is
            // disposed once Query returns.
            using (DataTable table = ExecuteDataSet(query, param))
            {
                if (table != null)
                {
                    NameMap map = new NameMap(typeof(T), table);
                    return map.Query<T>();
                }
                return null;
            }
        }

        /// <summary>
        /// 执行查询语句，返回每一行第一列的值
        /// <param name="sql">
        /// SQL 语句
        /// </param>
        /// <param name="param">
        /// 参数列表
        /// </param>
        /// <returns></returns>
        /// </summary>
        public List<T> ExecuteProcedure<T>(string sql, params SQLiteParameter[] param)
        {
            List<T> list = new List<T>();

            using (DataTable table = ExecuteDataSet(sql, param))
            {
                if (table != null)
                {
                    foreach (DataRow item in table.Rows)
                    {
                        // The cast unboxes, so T must match exactly the CLR type of the first
                        // column's values, and a DBNull cell throws InvalidCastException unless T
                        // is object; an empty result gives an empty list, not null.
                        list.Add((T)item[0]);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 创建指定查询语句的适配器
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        private SQLiteDataAdapter Create(string sqlStr)
        {
            string query = sqlStr;

            // Text not starting with select (case-insensitive) is taken as a table name: "Orders"
            // becomes "select * from Orders".
            if (!query.StartsWith("select", StringComparison.OrdinalIgnoreCase))
            {
                query = $"select * from {sqlStr}";
            }

            SQLiteCommand cmd = new SQLiteCommand(query, conn);

            SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);

            SQLiteCommandBuilder cmdBld = new SQLiteCommandBuilder(adapter);

            // 如果本地已删除该行数据，对应sqlite数据库中数据没同步删掉，进行更新会受影响行为0
            // 语句默认刷新以前的记录（OverwriteChanges）
            cmdBld.ConflictOption = ConflictOption.OverwriteChanges;

            // SetAllValues = false makes the generated UPDATE set only the columns that changed.
            cmdBld.SetAllValues = false;

            // With true, the generated parameters are named after the columns.
            adapter.InsertCommand = cmdBld.GetInsertCommand(true);

            // Update and delete commands need a primary key; without one the error is shown
            // through ComNoti and only InsertCommand is set, so writing back modified or deleted
            // rows later fails inside the Update methods, which then return 0.
            try
            {
                adapter.DeleteCommand = cmdBld.GetDeleteCommand(true);
                adapter.UpdateCommand = cmdBld.GetUpdateCommand(true);
            }
            catch (Exception ex)
            {
                ComNoti.ShowAlarmExclamationOkAsync("需要主键才能更新，删除数据", ex);
            }
            return adapter;

        }

        /// <summary>
        /// 查找语句，返回适配器
        ///
        /// 如果在缓冲中有该语句，则返回缓冲中的语句；
        /// 如果不在缓冲中，则重新创建给出的语句
        /// </summary>
        /// <param name="query">查询语句</param>
        /// <returns>查询到的适配器，该适配器纳缓冲池管理</returns>
        private SQLiteDataAdapter Find(string query, Type t)
        {
            // Only the adapter of the entry is used, yet FindFill still clears the cached table on
            // a hit.
            FILL fillData = FindFill(query, t);
            return fillData.m_Adapter;
        }


        /// <summary>
        /// 查找语句，返回缓冲数据
        ///
        /// 如果在缓冲中有该语句，则返回缓冲中的语句；
        /// 如果不在缓冲中，则重新创建给出的语句
        /// </summary>
        /// <param name="query">查询语句</param>
        /// <returns>查询到的缓冲数据，纳缓冲池管理</returns>
        private FILL FindFill(string query, Type t)
        {
            FILL fillData;
            // The key is the query text alone, so t matters only when the entry is first built; a
            // later call with the same query but another type reuses the first NameMap.
            if (m_FillCache.TryGetValue(query, out fillData))
            {
                // 清除掉数据已删除的行，以便添加新行时，主键不冲突
                fillData.dataTable.Clear();
            }
            else
            {
                // A miss runs the query once and loads every row into the cached table before
                // NameMap indexes it.
                fillData = new FILL();

                fillData.m_Adapter = Create(query);

                fillData.dataTable = new DataTable();
                int r = fillData.m_Adapter.Fill(fillData.dataTable);

                fillData.dataIndex = new NameMap(t, fillData.dataTable);

                m_FillCache.Add(query, fillData);
            }

            return fillData;
        }



        // Commit就是执行提交，把数据正式记录到数据库中，修改正式生效，数据可以从服务器端查出来了。
        // Rollback是执行回滚，就是全部撤销刚才所做的动作，包括但不限于update操作
        ///<summary>
        /// 更新指定（已存在）的数据库表，将表中修改记录同步回参数指定的表
        /// 
        /// 调用SQLiteDataAdapter.Update()
        /// 
        /// DataTable中必须含有能确定唯一性主键作为条件的语句
        /// </summary>
        /// <param name="query">需要更新的表</param>
        /// <param name="table">表中的参数</param>
        /// <returns>受影响的行数</returns>
        public int Update(string query, DataTable table)
        {
            // Rows of the caller's table are written back according to their RowState (Added,
            // Modified, Deleted) using the cached generated commands.
            SQLiteDataAdapter adapter = Find(query, typeof(DataTable));
            if (conn.State != ConnectionState.Open) conn.Open();
            try
            {
                return adapter.Update(table);
            }
            catch (Exception ex)
            {
                // Errors are shown and reported as 0, the same value a table with no pending
                // changes returns.
                ComNoti.ShowAlarmExclamationOkAsync("Update操作失败", ex);
                return 0;
            }

        }

        /// <summary>
        /// 更新该指定（已存在）的数据表
        /// 
        /// 调用SQLiteDataAdapter.Update()
        /// 
        /// DataRow[]中必须含有能确定唯一性主键作为条件的语句
        /// </summary>
        /// <param name="query">需要更新的表</param>
        /// <param name="row">表中的参数</param>
        /// <remarks>
        ///         object o=row.ItemArray[0];//行对象数组中的第0位数据
        /// </remarks>
        /// <returns>受影响的行数</returns>
        public int Update(string query, DataRow[] row)
        {
            // Same as the DataTable overload, but only the given rows are written back.
            SQLiteDataAdapter adapter = Find(query, typeof(DataTable));
            if (conn.State != ConnectionState.Open) conn.Open();
            try
            {
                return adapter.Update(row);
            }
            catch (Exception ex)
            {
                ComNoti.ShowAlarmExclamationOkAsync("Update操作失败", ex);
                return 0;
            }
        }

        /// <summary>
        /// 更新该指定（已存在）的数据表行
        /// 
        /// 调用SQLiteDataAdapter.Update()
        /// 
        /// DataRow中必须含有能确定唯一性主键作为条件的语句
        /// </summary>
        /// <param name="query">需要更新的表</param>
        /// <param name="row">表中的参数</param>
        /// <remarks>
        ///         object o=row.ItemArray[0];//行对象数组中的第0位数据
        /// </remarks>
        /// <returns>受影响的行数</returns>
        public int Update(string query, DataRow row)
        {
            // Wraps the single row in a one-element array and takes the DataRow[] path.
            string n = query;
            DataRow[] rows = new DataRow[1];
            rows[0] = row;
            return Update(n, rows);
        }

        ///<summary>
        /// 按指定条件与更新方式更新指定（已存在）的数据库表
        /// 
        /// 调用SQLiteDataAdapter.Update()
        /// </summary>
        /// <param name="query">需要更新的表</param>
        /// <param name="update">更新方式</param>
        /// <param name="where">条件对象</param>
        /// <returns>受影响的行数</returns>
        public int Update(string query, EUpdateMethod update, object where)
        {
            // With no set object, the type for a new cache entry comes from where.
            return Update(query, update, null, where);
        }

        /// <summary>
        /// 按指定的设置对象、条件对象与更新方式，将变化的内容同步到现已存在的数据库中
        /// 
        /// 调用SQLiteDataAdapter.Update()
        /// </summary>
        /// <param name="query">需要更新的表</param>
        /// <param name="update">更新方式</param>
        /// <param name="set">设置对象</param>
        /// <param name="where">条件对象</param>
        /// <returns>受影响的行数</returns>
        public int Update(string query, EUpdateMethod update, object set, object where)
        {
            // Type for a new cache entry: set's type if given, else where's, else DataTable; for
            // example set = null with where of type X gives X.
            Type t = typeof(DataTable);
            if (set != null)
            {
                t = set.GetType();
            }
            else if (where != null)
            {
                t = where.GetType();
            }
            FILL fillData = FindFill(query, t);
            DataTable cmd = fillData.dataIndex.Find(set, where, update);
            if (conn.State != ConnectionState.Open) conn.Open();
            try
            {
                // The adapter writes back whatever row changes the cached table holds after
                // dataIndex.Find, not the table Find returned.
                return fillData.m_Adapter.Update(fillData.dataTable);
            }
            catch (Exception ex)
            {
                ComNoti.ShowAlarmExclamationOkAsync("Update操作失败", ex);
                return 0;
            }
        }
        /// <summary>
        /// 将集合中的数据更新到数据库中
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query">sql语句</param>
        /// <param name="rows">使用SqlBuilder()模块进行构建类</param>
        /// <returns></returns>
        public int Update<T>(string query, IList<T> rows)
        {
            // Build turns rows into a DataTable through the cached NameMap; Update(query, table)
            // then finds the same cache entry again by its query text.
            FILL fillData = FindFill(query, typeof(T));
            DataTable table = fillData.dataIndex.Build(rows);
            return Update(query, table);
        }



        #endregion

        // SqlCommand.ExecuteScalar ：返回结果集中的首行的首列。执行Sql脚本，一般为 Count() 或 Sum()等聚合函数。
        // SqlCommand.ExecuteReade：返回一个结果集，通过结果集中提供的方法依次读取每一行的数据。例如：SqlDataReader.Read()，可以定义多个Read()来读取多行数据。
        // SqlDataAdapter.Fill(dataset)：执行查询，并将返回的结果集填充到数据集的表中，如果已经存在该表，进行数据的追加。
        // ExecuteNonQuery方法主要是针对数据所做到操作，常用在数据的添加，修改，删除。并且可通过返回值判断操作是否成功，非常方便。
        #region ExecuteNonQuery

        /// <summary>
        /// 执行非查询语句
        ///
        /// 支持insert delete update 命令
        /// </summary>
        /// <param name="query">命令语句</param>
        /// <param name="param">命令参数</param>
        /// <returns>受影响的行数</returns>
        public int ExecuteNonQuery(string query, params SQLiteParameter[] param)
        {
            lock (this)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    // A single statement run outside any transaction; exceptions reach the caller.
                    PrepareCommand(cmd, query, param);
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 在一个事务中执行多条非查询语句，返回修改结果
        /// 多语句共用参数
        /// </summary>
        /// <param name="query">命令语句</param>
        /// <param name="param">每条语句共用的命令参数</param>
        /// <returns>成功执行语句影响到的行数，失败返回-1</returns>
        public int ExecuteNonQuery(string[] query, params SQLiteParameter[] param)
        {
            lock (this)
            {
                int result = 0;

                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // All statements share one transaction and the same parameter array; the result
                // sums affected rows, so statements touching 3 and 1 rows return 4.
                SQLiteTransaction trans = conn.BeginTransaction();
                try
                {
                    foreach (var e in query)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand())
                        {
                            cmd.Transaction = trans;
                            PrepareCommand(cmd, e, param);
                            result += cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit(); //提交更改

                }
                catch (Exception ex)
                {
                    // Any failure rolls back every statement in the batch, shows the error and
                    // yields -1; an empty query array commits an empty transaction and returns 0.
                    ComNoti.ShowAlarmExclamationOkAsync(ex);
                    trans.Rollback();//回滚事务

                    result = -1;
                }
                finally
                {

                    trans.Dispose();//销毁该transaction
                }
                return result;
            }

        }

        /// <summary>
        /// 执行查询语句，返回填充了结果的DataTable；出错时返回空表
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public DataTable Query(string sqlStr)
        {
            SQLiteDataAdapter adapter = null;
            DataTable dataTable = new DataTable();

            try
            {

                // This method takes no lock and no parameters; the adapter below builds its own
                // command from sqlStr.
                using (SQLiteCommand command = conn.CreateCommand())
                {

                    if (conn.State != ConnectionState.Open)
                    {
                        // The connection is opened before Fill, so it stays open afterwards.
                        conn.Open();
                    }
                    adapter = new SQLiteDataAdapter(sqlStr, conn);

                    int result = adapter.Fill(dataTable);
                }


            }
            catch (Exception ex)
            {
                // Errors are shown and the table is returned anyway, so a failure looks like an
                // empty or partial result.
                ComNoti.ShowAlarmExclamationOkAsync(ex);
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
            }

            return dataTable;
        }

        /// <summary>
        /// last_insert_rowid is per connection: it gives the rowid of the most recent insert on
        /// this instance's connection, or 0 if none has happened.
        /// </summary>
        public long DataQuery()
        {
            return ExecuteScalarLong("SELECT last_insert_rowid();");
        }

        /// <summary>
        /// 执行非查询语句，返回受影响的行数
        /// </summary>
        /// <param name="sqlStr"></param>
        /// <returns></returns>
        public int QueryCount(string sqlStr)
        {
            // Runs sqlStr through ExecuteNonQuery without parameters and returns its count.
            return ExecuteNonQuery(sqlStr);
        }

        #region ExecuteReader

        /// <summary>
        /// 执行一条返回结果集的SQL语句 
        /// <param name="sqlStr">
        /// SQL 查询语句
        /// </param>
        /// </summary>
        public SQLiteDataReader ExecuteReader(string sqlStr, params SQLiteParameter[] param)
        {
            lock (this)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, sqlStr, param);
                    // With CommandBehavior.CloseConnection, closing the reader closes the shared
                    // connection, which PrepareCommand reopens on the next call; the caller owns
                    // the reader and must close it, and the lock is released while the reader is
                    // still open.
                    SQLiteDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    return reader;
                }
            }
        }

        #endregion

        /// <summary>
        /// 执行一条返回第一条记录第一列的SQL语句
        ///
        /// select:执行给定 SQL 语句的指定查询，返回第一行的第一列
        /// </summary>
        /// <param name="sqlStr">
        /// SQL 查询语句
        /// </param>
        /// <returns>第一行第一列的数据</returns>
        public object ExecuteScalar(string sqlStr, params SQLiteParameter[] param)
        {
            lock (this)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    PrepareCommand(cmd, sqlStr, param);
                    // DBNull becomes null, and ExecuteScalar also yields null when the query
                    // returns no rows.
                    object result = cmd.ExecuteScalar();
                    if (result is DBNull) return null;
                    return result;
                }
            }
        }//返回查询结果的第一行第一列;可进行计数查询

        public object ExecuteScalar(string sqlStr)
        {
            // The null fills the params array, so no parameters are added.
            return ExecuteScalar(sqlStr, null);
        }

        public int ExecuteScalarInt(string sqlStr, params SQLiteParameter[] param)
        {
            // ExecuteScalar already maps DBNull to null, and Convert.ToInt32(null) is 0, so a NULL
            // or missing value gives 0.
            object result = ExecuteScalar(sqlStr, param);
            if (result is DBNull) return 0;
            return Convert.ToInt32(result);
        }

        public long ExecuteScalarLong(string sqlStr)
        {
            // Same mapping as ExecuteScalarInt: a NULL or missing value gives 0L.
            object result = ExecuteScalar(sqlStr, null);
            if (result is DBNull) return 0;
            return Convert.ToInt64(result);
        }

        public string ExecuteScalarString(string sqlStr)
        {
            // Convert.ToString of null returns an empty string, so a NULL or missing value gives
            // string.Empty.
            object result = ExecuteScalar(sqlStr, null);
            if (result is DBNull) return string.Empty;
            return Convert.ToString(result);
        }

        /// <summary>
        /// 连接所指的数据库文件是否存在
        /// </summary>
        public bool Exists
        {
            get
            {
                try
                {
                    // The file path is read back from the connection string; any failure, such as
                    // conn being null after Dispose, returns false.
                    var connDatasource = new SQLiteConnectionStringBuilder(conn.ConnectionString).DataSource;

                    if (File.Exists(connDatasource))
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// 判断指定的表是否已存在，存在则返回true，否则返回false
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public bool TableExist(string tableName)
        {
            // Counts sqlite_master rows of type table with that name, passed in as a parameter; a
            // count of 1 returns true.
            string sql = "select count(tbl_name) from sqlite_master where type = 'table' and tbl_name = @tblname";

            SQLiteParameter[] param =
          {
                new SQLiteParameter(@"@tblname",tableName)
            };

            return Convert.ToInt32(ExecuteScalar(sql, param)) > 0;
        }

        /// <summary>
        /// 在一个事务中执行多条不带参数的语句
        /// </summary>
        /// <param name="query">命令语句</param>
        /// <returns></returns>
        public bool Update(string[] query)
        {
            // A null parameter array makes every statement run without parameters.
            return Update(query, null);
        }


        /// <summary>
        /// 在一个事务中执行多条非查询语句，返回执行结果
        ///
        /// 全部成功时提交事务，任何一条失败则回滚。
        ///
        /// 多语句多参数
        /// </summary>
        /// <param name="query">命令语句</param>
        /// <param name="param">多参数，某条语句的命令参数，如果某条语句没有参数需填 "new SQLiteParameter[]{}" 或"null"</param>
        /// <returns>执行语句是否成功</returns>
        public bool Update(string[] query, SQLiteParameter[][] param)
        {
            // A null array returns false without touching the connection; an empty array commits
            // an empty transaction and returns true.
            if (query == null)
            {
                return false;
            }

            lock (this)
            {
                // One command is reused for every statement; PrepareCommand clears its parameters
                // and replaces its text each time.
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SQLiteTransaction trans = conn.BeginTransaction();
                    cmd.Transaction = trans;

                    try
                    {
                        for (int i = 0; i < query.Length; i++)
                        {
                            // A non-null param needs an entry for each statement; a shorter array
                            // throws inside the try and rolls everything back.
                            if (param == null)
                            {
                                PrepareCommand(cmd, query[i], null);
                            }
                            else
                            {
                                PrepareCommand(cmd, query[i], param[i]);
                            }
                            cmd.ExecuteNonQuery();
                        }

                        trans.Commit(); //提交更改
                        return true;
                    }
                    catch
                    {
                        // Every exception is swallowed here: the transaction is rolled back and
                        // false returned, with nothing shown.
                        trans.Rollback();//回滚事务
                        return false;
                    }
                    finally
                    {
                        trans.Dispose();//销毁该transaction
                    }
                }
            }

        }

        /// <summary>
        /// 在一个事务中执行多条非查询语句
        ///
        /// 多语句多参数；事务不在此提交，由调用者提交或回滚
        /// </summary>
        /// <param name="query">命令语句</param>
        /// <param name="param">多参数，某条语句的命令参数，如果某条语句没有参数需填 "new SQLiteParameter[]{}" 或"null"</param>
        /// <returns>未提交的事务</returns>
        public SQLiteTransaction UpdateT(string[] query, SQLiteParameter[][] param)
        {
            // A null array returns null instead of a transaction.
            if (query == null)
            {
                return null;
            }

            lock (this)
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {

                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    // On success the transaction is returned still open; the caller must Commit or
                    // Rollback it and then Dispose it.
                    SQLiteTransaction trans = conn.BeginTransaction();
                    cmd.Transaction = trans;

                    try
                    {
                    for (int i = 0; i < query.Length; i++)
                    {
                        if (param == null)
                        {
                            PrepareCommand(cmd, query[i], null);
                        }
                        else
                        {
                            PrepareCommand(cmd, query[i], param[i]);
                        }
                        cmd.ExecuteNonQuery();
                    }
                    }
                    catch
                    {
                        // On failure the transaction is rolled back and disposed here before the
                        // exception is rethrown, so the caller gets no transaction to clean up.
                        try
                        {
                            trans.Rollback();//回滚事务
                        }
                        finally
                        {
                            trans.Dispose();//销毁该transaction
                        }
                        throw;
                    }
                    // The command is disposed by using, but the transaction it ran under passes to
                    // the caller.
                    return trans;
                }
            }
        }

        #endregion

        /// <summary>
        /// 数据库文件是否存在
        /// </summary>
        public bool dataBaseExist
        {
            // Set only by the constructors: from IsPDADatabase in the password constructor, true
            // in the date-format constructors, false when a connection is passed in.
            get { return bIsDatabaseExist; }
        }

        /// <summary>
        /// 获取当前数据库连接对象
        /// </summary>
        public SQLiteConnection dataBaseCon
        {
            // The live connection shared by every method of this instance, or null after Dispose.
            get { return conn; }
        }

        /// <summary>
        /// 缓存的查询数据：数据表、适配器与名称映射
        /// </summary>
        private class FILL
        {
            /// <summary>
            /// Filled by the adapter's query when the entry is created, and cleared by FindFill on
            /// every later cache hit.
            /// </summary>
            public DataTable dataTable;

            public SQLiteDataAdapter m_Adapter;

            /// <summary>
            /// NameMap built against dataTable for the type given when the entry was created.
            /// </summary>
            public NameMap dataIndex;

            /// <summary>
            /// Disposes the table and adapter; dataIndex is left untouched.
            /// </summary>
            public void Dispose()
            {
                dataTable.Dispose();
                dataTable = null;
                m_Adapter.Dispose();
                m_Adapter = null;
            }
        }
    }
}
