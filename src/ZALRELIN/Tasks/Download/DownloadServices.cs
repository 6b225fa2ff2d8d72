/*
 * Owns the download task collection and a parallel scheduler, and is shared process-wide through
 * Instance. The collection calls OnAdding and OnRemoving from its add and remove hooks. Each task
 * is therefore registered with the scheduler and announced through TaskAdded before it enters the
 * list. It is also taken off the scheduler and announced through TaskRemoved before it leaves,
 * including when it is removed on completion.
 */
using System.Threading;
using ComEvents;
using ZALRELIN.Device;

namespace ZALRELIN.Tasks.Download {
	/// <summary>
	/// ダウンロード関連サービス
	/// </summary>
	public class DownloadServices : IDownloadServices {
		/// <summary>
		/// 同一インスタンス
		/// </summary>
		public static readonly DownloadServices Instance = new DownloadServices();

		#region フィールド

		/// <summary>
		/// ダウンロードタスクコレクション
		/// </summary>
		private DownloadFileTaskCollection tasks;

		/// <summary>
		/// スレッドスケジューラ
		/// </summary>
		private IParallelAsyncTaskScheduler scheduler;

		/// <summary>
		/// フィールド：タスク追加時
		/// </summary>
		private DownloadFileTaskEventHandler taskAdded;

		/// <summary>
		/// フィールド：タスク削除時
		/// </summary>
		private DownloadFileTaskEventHandler taskRemoved;

		#endregion

		#region 構築解体

		/// <summary>
		/// 構築
		/// </summary>
		public DownloadServices() {
			scheduler = new AsyncTaskParallelScheduler(
				5
				);

			// The collection keeps this reference, and its hooks call OnAdding and OnRemoving,
			// which use the scheduler, so the scheduler is created first.
			tasks = new DownloadFileTaskCollection(this);
		} //DownloadServices

		#endregion

		#region メソッド

		/// <summary>
		/// アイテム追加時
		/// </summary>
		/// <param name="item">追加したアイテム</param>
		public void OnAdding(IDownloadFileTask item) {
			// Runs before the task is in the list; when reached through the collection's Add, the
			// SyncRoot lock is still held, so TaskAdded handlers run under that lock.
			scheduler.Add(item);

			//タスク追加時
			OnTaskAdded(this, new DownloadFileTaskEventArgs(item));
		} //OnAdding

		/// <summary>
		/// アイテム削除時
		/// </summary>
		/// <param name="item">削除したアイテム</param>
		public void OnRemoving(IDownloadFileTask item) {
			// Also reached when a task completes, because the collection removes finished tasks
			// through its completion handler.
			scheduler.Remove(item);

			//タスク削除時
			OnTaskRemoved(this,new DownloadFileTaskEventArgs(item));
		} //OnRemoving

		/// <summary>
		/// タスク追加時
		/// </summary>
		protected void OnTaskAdded(object sender,IDownloadFileTaskEventArgs e) {
			// The delegate is read once so a concurrent unsubscribe cannot make the field null
			// between the check and the call.
			var handler = this.taskAdded;

			if (handler != null)
				handler(sender,e);
		} //OnTaskAdded

		/// <summary>
		/// タスク削除時
		/// </summary>
		protected virtual void OnTaskRemoved(object sender, IDownloadFileTaskEventArgs e) {
			var handler = this.taskRemoved;

			if( handler != null )
				handler(sender,e);
		} //OnTaskRemoved

		#endregion

		#region プロパティ

		/// <summary>
		/// 最大並列化数
		/// </summary>
		public int MaxParallelTaskCount {
			get { return scheduler.MaxParallelTaskCount; }
			set { scheduler.MaxParallelTaskCount = value; }
		} //MaxParallelTaskCount

		/// <summary>
		/// ダウンロードタスクコレクション
		/// </summary>
		public IDownloadFileTaskCollection Tasks {
			get { return this.tasks; }
		} //Tasks

		/// <summary>
		/// スレッドスケジューラ
		/// </summary>
		public IParallelAsyncTaskScheduler Scheduler {
			get { return scheduler; }
		} //Scheduler

		#endregion

		#region イベント

		/// <summary>
		/// タスク追加時
		/// </summary>
		public event DownloadFileTaskEventHandler TaskAdded {
			add {
				// Lock-free subscribe: combine with the value read, and CompareExchange stores the
				// result only if the field still holds that value; otherwise the loop retries with
				// the newer value.
				DownloadFileTaskEventHandler h = this.taskAdded;
				DownloadFileTaskEventHandler h1;
				do {
					h1 = h;
					h = Interlocked.CompareExchange<DownloadFileTaskEventHandler>(
						ref this.taskAdded, h1 + value, h
						);
				} while (h != h1);
			} //add
			remove {
				// Same retry loop as add; removing a handler that is not subscribed leaves the
				// list unchanged.
				DownloadFileTaskEventHandler h = this.taskAdded;
				DownloadFileTaskEventHandler h1;
				do {
					h1 = h;
					h = Interlocked.CompareExchange<DownloadFileTaskEventHandler>(
						ref this.taskAdded, h1 - value, h
						);
				} while (h != h1);
			} //remove
		} //TaskAdded

		/// <summary>
		/// タスク削除時
		/// </summary>
		public event DownloadFileTaskEventHandler TaskRemoved {
			add {
				DownloadFileTaskEventHandler h = this.taskRemoved;
				DownloadFileTaskEventHandler h1;
				do {
					h1 = h;
					h = Interlocked.CompareExchange<DownloadFileTaskEventHandler>(
						ref this.taskRemoved, h1 + value, h
						);
				} while (h != h1);
			} //add
			remove {
				DownloadFileTaskEventHandler h = this.taskRemoved;
				DownloadFileTaskEventHandler h1;
				do {
					h1 = h;
					h = Interlocked.CompareExchange<DownloadFileTaskEventHandler>(
						ref this.taskRemoved, h1 - value, h
						);
				} while (h != h1);
			} //remove
		} //TaskRemoved

		#endregion
	} //DownloadServices
} //ZALRELIN.Tasks.Download
