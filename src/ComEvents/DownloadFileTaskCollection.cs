using ZALRELIN.Device;
using ZALRELIN.Tasks.Download;

namespace ComEvents {
	/// <summary>
	/// ダウンロードタスクコレクションクラス
	/// </summary>
	internal class DownloadFileTaskCollection :
		HookedCollection<DownloadFileTask, IDownloadFileTask>, IDownloadFileTaskCollection {
		/// <summary>
		/// フィールド：ダウンロードサービス
		/// </summary>
		private DownloadServices services;

		/// <summary>
		/// タスク名
		/// </summary>
		private const string TaskText = "Task";
		
		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="services">ダウンロードサービス</param>
		public DownloadFileTaskCollection(DownloadServices services) {
			this.services = services;
		} //DownloadFileTaskCollection

		/// <summary>
		/// インデクサ
		/// </summary>
		/// <param name="index">インデックス</param>
		public IDownloadFileTask this[int index] {
			get {
				return items[index];
			} //get
		} //インデクサ

		#region IDownloadFileTaskCollection メンバー

		/// <summary>
		/// アイテムを削除する
		/// </summary>
		/// <param name="item">削除するアイテム</param>
		void IDownloadFileTaskCollection.Remove(IDownloadFileTask item) {
			// Locks so that removal cannot interleave with Add, FindTask or completion cleanup.
			lock (this.SyncRoot) {
				Remove(item);
			}
		} //Remove
		
		/// <summary>
		/// IDownloadFileTaskCollection::Clear
		/// </summary>
		void IDownloadFileTaskCollection.Clear() {
			lock (this.SyncRoot) {
				this.Clear();
			}
		}

		#endregion

		/// <summary>
		/// アイテム完了時
		/// </summary>
		/// <param name="sender">送信オブジェクト</param>
		/// <param name="e">引数</param>
		private void item_ItemCompleted(object sender, SyncCompletedEventArgs e) {
			// A finished task leaves the queue, which also removes it from the scheduler and
			// raises TaskRemoved. The cast requires every task in the collection to be a
			// DownloadFileTask.
			lock (this.SyncRoot) {
				RemoveCore((DownloadFileTask)e.Task);
			}
		} //item_ItemCompleted

		/// <summary>
		/// アイテム追加時
		/// </summary>
		/// <param name="item">アイテム</param>
		public override void OnAdding(DownloadFileTask item) {
			base.OnAdding(item);

			// Subscribed before the task reaches the scheduler, so a task that finishes at once is
			// still removed.
			item.Completed += item_ItemCompleted;

			services.OnAdding(item);
		}

		/// <summary>
		/// アイテム削除時
		/// </summary>
		/// <param name="item">アイテム</param>
		public override void OnRemoving(DownloadFileTask item) {
			base.OnRemoving(item);

			services.OnRemoving(item);
		}

		/// <summary>
		/// アイテム追加後
		/// </summary>
		/// <param name="item">アイテム</param>
		public override void OnAdded(DownloadFileTask item) {
			base.OnAdded(item);
		}

		/// <summary>
		/// アイテム削除後
		/// </summary>
		/// <param name="item">アイテム</param>
		public override void OnRemoved(DownloadFileTask item) {
			base.OnRemoved(item);
		}

		/// <summary>
		/// DownloadFileTaskを追加する。
		/// </summary>
		/// <param name="folder">フォルダ</param>
		/// <param name="fileName">ファイル名</param>
		/// <param name="sourceUrl">取得先URL</param>
		/// <param name="pageUrl">ページのURL</param>
		/// <param name="existBehavior">既にファイルが存在する場合の動作</param>
		/// <param name="userState">ユーザーデータ</param>
		/// <returns>追加したオブジェクト</returns>
		public IDownloadFileTask Add(string folder,string fileName,string sourceUrl,string pageUrl,DownloadFileExistBehavior existBehavior, object userState) {
			lock ( this.SyncRoot ) {
				// Lookup and insert happen under one lock, so two callers asking for the same
				// folder, name and address get the same task. On a match, this call's pageUrl,
				// existBehavior and userState are not used.
				var task = FindTask(folder,fileName,sourceUrl);

				if (task == null) {
					task = new DownloadFileTask(folder, fileName, sourceUrl, pageUrl, existBehavior, userState);

					AddCore(task);
				} else if( task.State == AsyncTaskState.End ) {
					// A task that has ended is restarted rather than queued a second time.
					task.Restart();
				} //if
				return task;
			}
		} //Add

		/// <summary>
		/// 同じ条件のダウンロードタスクを取得する
		/// </summary>
		/// <param name="folder">保存先ディレクトリ</param>
		/// <param name="fileName">保存先ファイル名</param>
		/// <param name="sourceUrl">ダウンロードするURI</param>
		/// <returns>ダウンロードタスクオブジェクト</returns>
		public DownloadFileTask FindTask(string folder, string fileName, string sourceUrl) {
			// Monitor locks are reentrant, so calling this from Add while holding SyncRoot is
			// fine. Strings are compared ordinally and case-sensitively.
			lock ( this.SyncRoot ) {
				foreach( DownloadFileTask task in this ) {
					if( task != null )
						if ( task.Folder == folder )
							if ( task.InputFileName == fileName )
								if ( task.SourceUrl == sourceUrl )
									return task;
				}
			}
			return null;
		} //FindTask

		/// <summary>
		/// すべてのタスクをキャンセルする
		/// </summary>
		public void CancelAll() {
			lock ( this.SyncRoot ) {
				foreach( DownloadFileTask item in this )
					item.Cancel();
			}
		} //CancelAll
	} //DownloadFileTaskCollection
} //ComEvents
