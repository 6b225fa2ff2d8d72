/*
 * Builds a cache file name for an image URL and creates or reuses download tasks that save under
 * that name. The name is made from the URL's last path segment plus the URL's hash code. The
 * constructor, Get and GetImageCacheFilePath all use GetImageCacheFileName, so a task and a later
 * path lookup resolve to the same file.
 */
using System;
using System.IO;

namespace ZALRELIN.Tasks.Download {
	/// <summary>
	/// 画像ダウンロードタスククラス
	/// </summary>
	public class DownloadImageFileTask : DownloadFileTask {
		//imageUrlからfileNameを決定する
		/// <summary>
		/// imageUrlからfileNameを決定する
		/// </summary>
		public DownloadImageFileTask(string folder, string imageUrl, DownloadFileExistBehavior existBehavior, object userState) :
			base(folder, GetImageCacheFileName(imageUrl), imageUrl, String.Empty, existBehavior, userState) {
		} //fileName

		/// <summary>
		/// 画像ダウンロードタスクを取得する
		/// </summary>
		/// <param name="folder">保存先ディレクトリ</param>
		/// <param name="imageUrl">ダウンロードするURI</param>
		/// <param name="existBehavior">既存ファイルが存在する場合の動作</param>
		/// <param name="userState">ユーザーデータ</param>
		/// <returns>アクションオブジェクト</returns>
		public static IDownloadFileTask Get(string folder, string imageUrl, DownloadFileExistBehavior existBehavior, object userState) {
			// The shared collection's Add returns any existing task with the same folder, file
			// name and URL, restarting it if it has ended; otherwise it creates a plain
			// DownloadFileTask with an empty page URL.
			return DownloadServices.Instance.Tasks.Add(folder, GetImageCacheFileName(imageUrl), imageUrl, String.Empty, existBehavior, userState);
		} //Get

		/// <summary>
		/// 指定のURLから、ファイル名ベース（パスなし＋拡張子）を取得する。
		/// </summary>
		/// <param name="imageUrl">ファイル名を作成する元となるURL</param>
		/// <returns>ファイル名ベース（パスなし＋拡張子）</returns>
		public static string GetImageCacheFileName(string imageUrl) {
			// A null or empty URL, or one that Uri cannot parse such as a relative path, falls
			// through to the empty string.
			if (!String.IsNullOrEmpty(imageUrl))
				try {
					//ファイル名は無理矢理作ってもよいことにした
					//拡張子は重要ファイルではないので、拡張子が不定でもよいことにした
					string uriPath;
					var uri = new Uri(imageUrl);
					if (uri.Segments.Length > 0) {
						uriPath = Uri.UnescapeDataString(
							uri.Segments[uri.Segments.Length - 1]
							);
					} else {
						uriPath = uri.GetComponents(
							UriComponents.Path,
							UriFormat.Unescaped
							);
					} //if
					var ext = Path.GetExtension(uriPath).TrimStart(new char[] {'.'});
					var fileName = Path.GetFileNameWithoutExtension(uriPath);

					// A last segment of "a%20b.png" becomes "a b.<hash>.png", with the URL's hash
					// placed between the name and the extension.
					return String.Format(
						"{0}.{1}.{2}",
						fileName,
						((uint) imageUrl.GetHashCode()).ToString(),
						ext
						);
				} catch (Exception) {
				} //try
			return String.Empty;
		} //GetImageCacheFileName

		/// <summary>
		/// 画像ファイルのパスを取得する
		/// </summary>
		/// <param name="imageUrl">画像ファイルのURL</param>
		/// <param name="cachePath">キャッシュフォルダのパス</param>
		public static string GetImageCacheFilePath(string imageUrl, string cachePath) {
			return Path.Combine(cachePath, GetImageCacheFileName(imageUrl));
		} //GetImageCacheFilePath
	} //DownloadImageFileTask
} //ZALRELIN.Tasks.Download
