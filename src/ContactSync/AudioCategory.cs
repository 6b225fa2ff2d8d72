/*
 * Immutable audio category holding a numeric id and a title; the long Id required by
 * ILongIdKeyDataItem throws NotSupportedException.
 */
using ZALRELIN.Device;

namespace ContactSync
{
internal class AudioCategory : IAudioCategory, ILongIdKeyDataItem
{
private int id;
private string title;

public  AudioCategory(int id, string title) {
this.id = id;
this.title = title;
}
public string Title {
get {
return this.title;
}
}
public int CategoryId {
get {
return this.id;
}
}

long ILongIdKeyDataItem.Id {
get {
throw new System.NotSupportedException();
}
}

}
}
