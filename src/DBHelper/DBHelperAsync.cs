/*
 * Carries one database operation through the AsyncOperation base, holding an SQLiteTask that is
 * also stored in base.Tag and exposed as DBTask. The execution type is either passed in or derived
 * from the task's UpdateMethod. When the operation completes, a failed result first rolls back the
 * task, then base handling runs, then Completed is raised with DBHelperCompletedEventArgs that add
 * the task and the execution type to the base result.
 */
namespace DBHelper
{
    /// <summary>
    /// 表示对数据库执行的异步操作的类
    /// </summary>
    public class DBHelperAsync : AsyncOperation
    {
        /// <summary>
        /// 类存储传递的参数
        /// 
        /// 内部具有连接对象，适用于两步数据库查询
        /// </summary>
        private SQLiteTask param;


        /// <summary>
        /// 构供DBHelperAsync,异步时对数据库的操作索引
        /// </summary>
        /// <param name="completedType">时间类型</param>
        /// <param name="userSuppliedState">异步对象</param>
        /// <param name="sqlCommand">SQL语句类</param>
        /// <param name="otherObj"></param>
        /// <param name="handler">完成事件处理程序</param>
        /// <param name="sQLExecuteType">何种类型的执行类型</param>
        /// <param name="otherV"></param>
        public DBHelperAsync(CompletedType completedType, object userSuppliedState, SqlCommandInfo sqlCommand, object otherObj, DBHelperCompletedEventHandler handler, SQLExecuteType sQLExecuteType, SQLiteTask otherV)
            : base(completedType, userSuppliedState, sqlCommand, otherObj)
        {
            Completed = handler;
            param = otherV;

            Type = sQLExecuteType;
            // The same task object is reachable both through base.Tag and through DBTask.
            base.Tag = otherV;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="completedType"></param>
        /// <param name="userSuppliedState"></param>
        /// <param name="sqlCommand"></param>
        /// <param name="otherObj"></param>
        /// <param name="handler"></param>
        /// <param name="DB"></param>
        public DBHelperAsync(CompletedType completedType, object userSuppliedState, SqlCommandInfo sqlCommand, object otherObj, DBHelperCompletedEventHandler handler, SQLiteTask DB)
            : base(completedType, userSuppliedState, sqlCommand, otherObj)
        {
            param = DB;
            Completed = handler;

            base.Tag = DB;

            // When DB is null, or its UpdateMethod is none of Insert, Update or Delete, Type keeps
            // default(SQLExecuteType); for example UpdateMethod Delete gives
            // SQLExecuteType.Delete.
            if (DB != null)
            {
                switch (DB.UpdateMethod)
                {
                    case EUpdateMethod.Insert:
                        Type = SQLExecuteType.Insert;
                        break;
                    case EUpdateMethod.Update:
                        Type = SQLExecuteType.Update;
                        break;
                    case EUpdateMethod.Delete:
                        Type = SQLExecuteType.Delete;
                        break;
                }

            }
        }

        /// <summary>
        /// 操作完成时，失败则回滚，然后发送完成事件
        /// </summary>
        /// <param name="param">发送到事件处理程序跟踪的异步操作完成的参数对象。</param>
        protected override void OnCompleted(TaskCompletedEventArgs param)
        {
            // The rollback happens only when a task exists and the result is Failed, and it runs
            // before base.OnCompleted and before any Completed handler.
            if (this.param != null)
            {
                if (param.ResultState == AsyncResultState.Failed)
                {
                    this.param.Rollback();
                }
            }

            base.OnCompleted(param);

            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from leaving a null handler.
            var handler = Completed;
            if (handler != null)
            {
                // Inside this method, param is the event argument and this.param is the SQLiteTask
                // field, so the handler receives the task rather than the base arguments.
                handler(this, new DBHelperCompletedEventArgs(param.UserState, this.param, param.ResultState, param.Result, param.Message, Type));
            }

        }

        /// <summary>
        /// 查看执行对数据库执行操作的类型
        /// 
        /// 可获取的类型
        /// </summary>
        public SQLExecuteType Type { get; }

        /// <summary>
        /// 
        /// </summary>
        public SQLiteTask DBTask { get => param; }

        /// <summary>
        /// 操作完成时触发的事件
        /// </summary>
        public event DBHelperCompletedEventHandler Completed;
    }

}
