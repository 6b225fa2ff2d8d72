/*
 * Keeps audio categories in insertion order and exposes them through the category-list and
 * non-generic collection interfaces, passing each operation to the inner List; lookup by title
 * throws NotSupportedException.
 */
using ZALRELIN.Device;

namespace ContactSync
{
internal class AudioCategoryList : IAudioCategoryList, System.Collections.ICollection, System.Collections.IEnumerable
{
private System.Collections.Generic.List<AudioCategory> categories;

public  AudioCategoryList() {
this.categories = new System.Collections.Generic.List<AudioCategory>();
}
/// <summary>
/// Returns the index the category will occupy, which is the count before adding: the first category
/// gets 0 and the third gets 2.
/// </summary>
public int AddCategory(AudioCategory category) {
int index = this.categories.Count;
this.categories.Add(category);
return index;
}
public void Clear() {
this.categories.Clear();
}
/// <summary>
/// The cast throws InvalidCastException for an IAudioCategory that is not an AudioCategory; a
/// category not in the list leaves the list unchanged.
/// </summary>
public void Remove(IAudioCategory value) {
bool removed = this.categories.Remove((AudioCategory)value);
}
public void RemoveAt(int index) {
this.categories.RemoveAt(index);
}
public IAudioCategory this[int index] {
get {
return this.categories[index];
}
}
public void CopyTo(System.Array array, int index) {
((System.Collections.ICollection)this.categories).CopyTo(array, index);
}
public System.Collections.IEnumerator GetEnumerator() {
return this.categories.GetEnumerator();
}
public bool Contains(IAudioCategory value) {
return this.categories.Contains((AudioCategory)value);
}
public int Count {
get {
return this.categories.Count;
}
}
public bool IsSynchronized {
get {
return ((System.Collections.ICollection)this.categories).IsSynchronized;
}
}
public object SyncRoot {
get {
return ((System.Collections.ICollection)this.categories).SyncRoot;
}
}
public IAudioCategory Find(string title) {
throw new System.NotSupportedException();
}
}
}
