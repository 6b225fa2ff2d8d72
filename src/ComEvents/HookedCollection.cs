using System;
using System.Collections;
using System.Collections.Generic;

namespace ComEvents {
	/// <summary>
	/// 追加・削除時に通知を受けられるコレクションクラス
	/// </summary>
	/// <typeparam name="TItem">格納するアイテムの型</typeparam>
	/// <typeparam name="TInterface">公開するアイテムの型</typeparam>
	internal class HookedCollection<TItem, TInterface> :
		IEnumerable<TInterface>, ICollection, IList<TInterface>, IEnumerable, ICollection<TInterface>
		where TItem : TInterface {
		/// <summary>
		/// フィールド：内部リスト
		/// </summary>
		protected List<TInterface> items;

		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="collection">初期アイテム</param>
		public HookedCollection(IEnumerable<TInterface> collection) {
			// Initial items are copied without calling OnAdding or OnAdded.
			items = new List<TInterface>(collection);
		} //HookedCollection

		/// <summary>
		/// 構築
		/// </summary>
		public HookedCollection() {
			items = new List<TInterface>();
		} //HookedCollection

		/// <summary>
		/// アイテムのインデックスを取得する
		/// </summary>
		/// <param name="item">アイテム</param>
		/// <returns>インデックス</returns>
		public int IndexOf(TInterface item) {
			return items.IndexOf(item);
		} //IndexOf

		/// <summary>
		/// アイテムを挿入する
		/// </summary>
		/// <param name="index">インデックス</param>
		/// <param name="item">アイテム</param>
		public void Insert(int index, TInterface item) {
			// Insert and the indexer setter write straight to the list and call no hooks. Only
			// Add, Remove, RemoveAt and Clear notify.
			items.Insert(index, item);
		} //Insert

		/// <summary>
		/// インデクサ
		/// </summary>
		/// <param name="index">インデックス</param>
		TInterface IList<TInterface>.this[int index] {
			get {
				return items[index];
			} //get
			set {
				items[index] = value;
			} //set
		} //インデクサ

		/// <summary>
		/// アイテムが含まれているかどうか
		/// </summary>
		/// <param name="item">アイテム</param>
		/// <returns>含まれていればtrue</returns>
		public bool Contains(TInterface item) {
			return items.Contains(item);
		} //Contains

		/// <summary>
		/// すべてのアイテムを削除する
		/// </summary>
		public void Clear() {
			// Walks backwards so each RemoveAt leaves the lower indices valid. Every item goes
			// through OnRemoving and OnRemoved. An empty collection does nothing.
			for (int i = items.Count - 1; i >= 0; i--) {
				RemoveAt(i);
			}
		} //Clear

		/// <summary>
		/// 並べ替える
		/// </summary>
		/// <param name="comparer">比較オブジェクト</param>
		public void Sort(IComparer<TInterface> comparer) {
			items.Sort(comparer);
		} //Sort

		/// <summary>
		/// 並べ替える
		/// </summary>
		/// <param name="comparison">比較メソッド</param>
		public void Sort(Comparison<TInterface> comparison) {
			items.Sort(comparison);
		} //Sort

		/// <summary>
		/// アイテムを追加する
		/// </summary>
		/// <param name="item">アイテム</param>
		public void AddCore(TItem item) {
			// OnAdding runs before the item is in the list and OnAdded runs after, so an exception
			// from OnAdding leaves the item out.
			OnAdding(item);
			items.Add(item);
			OnAdded(item);
		} //AddCore

		/// <summary>
		/// アイテムを追加する
		/// </summary>
		/// <param name="item">アイテム</param>
		public void Add(TInterface item) {
			// Throws InvalidCastException for an item that is not a TItem.
			AddCore((TItem)item);
		} //Add

		/// <summary>
		/// アイテムを削除する
		/// </summary>
		/// <param name="item">アイテム</param>
		/// <returns>削除できればtrue</returns>
		public bool RemoveCore(TItem item) {
			// The hooks run even when the item is not in the list. The return value tells whether
			// anything was removed.
			OnRemoving(item);
			bool removed = items.Remove(item);
			OnRemoved(item);
			return removed;
		} //RemoveCore

		/// <summary>
		/// アイテムを削除する
		/// </summary>
		/// <param name="item">アイテム</param>
		/// <returns>削除できればtrue</returns>
		public bool Remove(TInterface item) {
			return RemoveCore((TItem)item);
		} //Remove

		/// <summary>
		/// 指定位置のアイテムを削除する
		/// </summary>
		/// <param name="index">インデックス</param>
		public void RemoveAt(int index) {
			TItem item = (TItem)items[index];
			OnRemoving(item);
			items.RemoveAt(index);
			OnRemoved(item);
		} //RemoveAt

		/// <summary>
		/// アイテム追加時
		/// </summary>
		/// <param name="item">アイテム</param>
		public virtual void OnAdding(TItem item) {
		} //OnAdding

		/// <summary>
		/// アイテム削除時
		/// </summary>
		/// <param name="item">アイテム</param>
		public virtual void OnRemoving(TItem item) {
		} //OnRemoving

		/// <summary>
		/// アイテム追加後
		/// </summary>
		/// <param name="item">アイテム</param>
		public virtual void OnAdded(TItem item) {
		} //OnAdded

		/// <summary>
		/// アイテム削除後
		/// </summary>
		/// <param name="item">アイテム</param>
		public virtual void OnRemoved(TItem item) {
		} //OnRemoved

		/// <summary>
		/// 配列にコピーする
		/// </summary>
		/// <param name="array">コピー先配列</param>
		/// <param name="index">コピー開始位置</param>
		public void CopyTo(Array array, int index) {
			((ICollection)items).CopyTo(array, index);
		} //CopyTo

		/// <summary>
		/// 配列にコピーする
		/// </summary>
		/// <param name="array">コピー先配列</param>
		/// <param name="index">コピー開始位置</param>
		public void CopyTo(TInterface[] array, int index) {
			items.CopyTo(array, index);
			((ICollection)items).CopyTo(array, index);
		} //CopyTo

		/// <summary>
		/// アイテム数
		/// </summary>
		public int Count {
			get { return items.Count; }
		} //Count

		/// <summary>
		/// 同期されているかどうか
		/// </summary>
		public bool IsSynchronized {
			get { return ((ICollection)items).IsSynchronized; }
		} //IsSynchronized

		/// <summary>
		/// 読み取り専用かどうか
		/// </summary>
		public bool IsReadOnly {
			get { return ((IList)items).IsReadOnly; }
		} //IsReadOnly

		/// <summary>
		/// 同期オブジェクト
		/// </summary>
		public object SyncRoot {
			// The list's own SyncRoot is the one lock shared by all users of this collection. None
			// of these methods take it themselves, so callers must.
			get { return ((ICollection)items).SyncRoot; }
		} //SyncRoot

		/// <summary>
		/// 列挙子を取得する
		/// </summary>
		/// <returns>列挙子</returns>
		public IEnumerator GetEnumerator() {
			// Like any List enumerator, it throws InvalidOperationException if the list changes
			// during enumeration, so enumerate under SyncRoot.
			return items.GetEnumerator();
		} //GetEnumerator

		/// <summary>
		/// 列挙子を取得する
		/// </summary>
		/// <returns>列挙子</returns>
		IEnumerator<TInterface> IEnumerable<TInterface>.GetEnumerator() {
			return items.GetEnumerator();
		} //GetEnumerator
	} //HookedCollection
} //ComEvents
