namespace ZALRELIN.Device {
	/// <summary>
	/// 抽象化されていないアクションクラス
	/// </summary>
	public class DummyAsyncTask : AsyncTask {
		/// <summary>
		/// フィールド：成功かどうか
		/// </summary>
		private object isSuccess;
		/// <summary>
		/// フィールド：アイテム同期時ハンドラ
		/// </summary>
		private SyncItemCompletedHandler itemCompletedHandler;

		public DummyAsyncTask(bool isSuccess) : this(isSuccess, (object)null) {
		}
		
		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="isSuccess">成功かどうか</param>
		/// <param name="userState">ユーザーデータ</param>
		public DummyAsyncTask(bool isSuccess, object userState) {
			// Result returns this field, so it reports the given flag. IsSuccess is set
			// separately.
			this.isSuccess = isSuccess;
			this.IsSuccess = isSuccess;

			this.userState = userState;
		}

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="isSuccess">成功かどうか</param>
		/// <param name="completed">実行終了時ハンドラ</param>
		/// <param name="userState">ユーザーデータ</param>
		public DummyAsyncTask(bool isSuccess, SyncCompletedHandler completed, object userState)
			: base(completed, userState) {
			this.isSuccess = isSuccess;
			this.IsSuccess = isSuccess;
			this.userState = userState;
		}

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="isSuccess">成功かどうか</param>
		/// <param name="completed">実行終了時ハンドラ</param>
		/// <param name="userState">ユーザーデータ</param>
		public DummyAsyncTask( bool isSuccess, SyncItemCompletedHandler completed, object userState ) {
			// The handler is not passed to the base class. It is kept here and called from
			// OnCompleted with SyncItemAction.None.
			this.itemCompletedHandler = completed;
			this.isSuccess = isSuccess;
			this.IsSuccess = isSuccess;
			this.userState = userState;
		}

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="isSuccess">成功かどうか</param>
		/// <param name="errorText">エラー文字列</param>
		/// <param name="completed">実行終了時ハンドラ</param>
		/// <param name="userState">ユーザーデータ</param>
		public DummyAsyncTask(bool isSuccess, string errorText, SyncCompletedHandler completed, object userState)
			: base( completed, userState) {
			this.isSuccess = isSuccess;
			this.IsSuccess = isSuccess;
			this.errorText = errorText;
		}

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="status">完了状態</param>
		/// <param name="result">成功かどうか、または、なんらかの実行単位ごとの依存した結果を格納します。</param>
		/// <param name="errorText">エラー文字列</param>
		/// <param name="completed">実行終了時ハンドラ</param>
		/// <param name="userState">ユーザーデータ</param>
		public DummyAsyncTask(TaskCompletedStatus status, object result, string errorText, SyncCompletedHandler completed, object userState)
			: base(completed, userState) {
			this.completedStatus = status;
			// The result is stored as given, so Result may return any object, not only a bool.
			// IsSuccess is left unset here.
			this.isSuccess = result;
			this.errorText = errorText;
		}

		/// <summary>
		/// 終了時に呼び出されます。
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnCompleted(SyncCompletedEventArgs e) {
			// The item handler runs before the base completion handling.
			var actionHandler = this.itemCompletedHandler;

			if (actionHandler != null)
				actionHandler(this, new SyncItemCompletedEventArgs(e, SyncItemAction.None));

			base.OnCompleted(e);
		}

		/// <summary>
		/// 実行結果
		/// </summary>
		public override object Result {
			get { return this.isSuccess; }
		}
	}
}
