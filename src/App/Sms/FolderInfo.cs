/*
 * Holds a category's numeric id and title; when the given name equals an embedded decoded string,
 * the name field stays null, so Title returns null.
 */
namespace App.Sms{/// <summary>
/// 表示一个音乐类别。
/// </summary>
class FolderInfo : ZALRELIN.Device.IAudioCategory, ZALRELIN.Device.ILongIdKeyDataItem {
 private int id;

 private string name;

 public const string UnknownTitle = "<unknown>";

 public FolderInfo(int id, string name) {
  this.id = id;
  if (name!=EmbeddedStrings.DecodeString(5594))
   this.name=name;	}

 #region IKeyDataItem

 public long Id {
  get {
   return this.id;
  }
 }

 /// <summary>
 /// 获您一个值以指示该音乐类别的分类名称。
 /// </summary>
 public string Title {
  get {
   return this.name;
  }
 }

 #endregion
}
}
