/*
 * Collects photo, music, video and voice-memo files from a folder tree under the given root and
 * returns their local paths grouped by media type. The constructor fixes a work folder under the
 * root and creates photos, musics and videos output folders inside it. Each public Get method
 * resets its own result list, then walks fixed subfolders (storage_card, .nomedia_aip, CameraRoll,
 * misc and app/native/res/wallpapers). Files from these folders pass through CopyFileMedia, which
 * sorts them by extension, and then CopyFileToFolder, which filters them by size and either copies
 * each one under a converted name or lists it in place. The array properties return whatever those
 * Get calls left in the lists.
 */
namespace ZALRELIN.Device.BlackBerry
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using DeviceSync;
    using ZALRELIN.Common;

    public class MVPWCollectHelper
    {
        /// <summary>
        /// Result lists are created only by their Get method (voiceMemoList by GetMusics). The
        /// private copy helpers write into whichever list the type code selects, so they must run
        /// after that reset.
        /// </summary>
        private List<string> musicList;
        private List<string> photoList;
        private List<string> videoList;
        private List<string> voiceMemoList;
        private string workPath;
        private string photoPath;
        private string musicPath;
        private string videoPath;
        private string rootPath;
        /// <summary>
        /// Listing of .nomedia_aip, cached by CopyNoMediaAIPFile and shared by GetMusics, GetPhotos
        /// and GetVideos. It is rebuilt only while null or empty, so files added there after the
        /// first non-empty scan are not seen.
        /// </summary>
        private List<FileInfo> fileInfoList;

        /// <summary>
        /// Extension lists read from resources. CopyFileMedia tests a lower-cased extension against
        /// the whole string with string.Contains, so this is a substring test rather than a match
        /// on separate entries.
        /// </summary>
        public string photoFormat = ResourceStrings.GetResourceString(16008);
        public string audioFormat = ResourceStrings.GetResourceString(16083);
        public string videoFormat = ResourceStrings.GetResourceString(16285);

        public MVPWCollectHelper(string rootPath)
        {
            this.rootPath = rootPath;
            this.workPath = Path.Combine(rootPath, ResourceStrings.GetResourceString(16427));
            // On other platforms, any backslashes in the root or the resource string become
            // forward slashes so the result works as a directory path there.
            if (!OSUtils.IsWindows)
            {
                this.workPath = this.workPath.Replace("\\", "/");
            }

            InitPath();
        }

        private void InitPath()
        {
            // Output folders for copies made by CopyFileToFolder. Each is created if missing, so
            // constructing the helper already writes to disk.
            photoPath = Path.Combine(this.workPath, "photos");
            musicPath = Path.Combine(this.workPath, "musics");
            videoPath = Path.Combine(this.workPath, "videos");
            if (!Directory.Exists(photoPath))
            {
                Directory.CreateDirectory(photoPath);
            }

            if (!Directory.Exists(musicPath))
            {
                Directory.CreateDirectory(musicPath);
            }

            if (!Directory.Exists(videoPath))
            {
                Directory.CreateDirectory(videoPath);
            }
        }

        public List<string> GetMusics(bool addVoiceMemo)
        {
            Trace.WriteLine("Read music from device");
            // Both lists are reset on every call, so voice memos from an earlier call are dropped
            // even when addVoiceMemo is false.
            this.musicList = new List<string>();
            this.voiceMemoList = new List<string>();
            var storageCard = Path.Combine(this.workPath, "storage_card");
            if (Directory.Exists(storageCard))
            {
                var dir = new DirectoryInfo(storageCard);
                var fileInfos = dir.GetFiles("*.*", SearchOption.AllDirectories);
                // storage_card is scanned recursively for audio only. The cached .nomedia_aip
                // listing is searched for music only when storage_card exists.
                CopyFileMedia(fileInfos, false, false, true);
                CopyNoMediaAIPFile(true, false, false);
            }
            else
            {
                Trace.WriteLine("Folder is not existed: " + storageCard);
            }

            if (addVoiceMemo)
            {
                var misc = Path.Combine(this.workPath, "misc");
                if (Directory.Exists(misc))
                {
                    var dir = new DirectoryInfo(misc);
                    // Voice memos come only from the top level of misc. Type 3 copies into the
                    // music folder but records the paths in voiceMemoList.
                    var fileInfos = dir.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                    foreach (var fileInfo in fileInfos)
                    {
                        var fileName = BlackBerry10Utils.ConvertFileName(fileInfo.Name);
                        // This tests audioFormat directly, without the photo-then-video precedence
                        // CopyFileMedia applies, so an extension found in several format strings
                        // still counts as a voice memo here.
                        if (fileInfo.Extension.Length > 0 && this.audioFormat.Contains(fileInfo.Extension.ToLower()))
                        {
                            CopyFileToFolder(3, fileInfo, fileName);
                        }
                    }

                    // Appended after the scan, so voice memos follow all other music. If misc is
                    // missing, musicList holds music only.
                    this.musicList.AddRange(this.voiceMemoList);
                }
                else
                {
                    Trace.WriteLine("Folder is not existed: " + misc);
                }
            }

            Trace.WriteLine("Music count: " + this.musicList.Count);
            return this.musicList;
        }

        public List<string> GetPhotos(bool addWallPaper)
        {
            Trace.WriteLine("Read photo from device");
            this.photoList = new List<string>();
            // Photos are gathered in a fixed order: .nomedia_aip, then the top level of
            // CameraRoll, then misc recursively, then optional wallpapers. A path is listed once
            // only when it is exactly identical.
            CopyNoMediaAIPFile(false, false, true);

            //copy camera roll
            CopyNoMediaPhotoFile(true, false);

            //copy misc folder
            CopyMiscFilePhotoFile();

            if (addWallPaper)
            {
                CopyWallpaperPhotoFile();
            }

            Trace.WriteLine("Photo count: " + this.photoList.Count);
            return this.photoList;
        }

        public List<string> GetVideos()
        {
            Trace.WriteLine("Read video from device");
            this.videoList = new List<string>();
            // Videos come from the top level of CameraRoll, then .nomedia_aip, then storage_card
            // recursively.
            CopyNoMediaPhotoFile(false, true);
            CopyNoMediaAIPFile(false, true, false);
            var storageCard = Path.Combine(this.workPath, "storage_card");
            if (Directory.Exists(storageCard))
            {
                var dir = new DirectoryInfo(storageCard);
                var fileInfos = dir.GetFiles("*.*", SearchOption.AllDirectories);
                CopyFileMedia(fileInfos, false, true, false);
            }
            else
            {
                Trace.WriteLine("Folder is not existed: " + storageCard);
            }

            Trace.WriteLine("Video count: " + this.videoList.Count);
            return this.videoList;
        }

        private void CopyNoMediaAIPFile(bool collectMusic, bool collectVideo, bool collectPhoto)
        {
            // A null or empty cache triggers a fresh scan. A missing folder leaves the cache
            // empty, so later calls look for it again.
            if (this.fileInfoList == null || this.fileInfoList.Count == 0)
            {
                this.fileInfoList = new List<FileInfo>();
                string noMediaAIPPath = Path.Combine(this.workPath, ".nomedia_aip");
                if (Directory.Exists(noMediaAIPPath))
                {
                    var dir = new DirectoryInfo(noMediaAIPPath);
                    this.fileInfoList.AddRange(dir.GetFiles("*.*", SearchOption.AllDirectories));
                }
                else
                {
                    Trace.WriteLine("Folder is not existed: " + noMediaAIPPath);
                }
            }

            CopyFileMedia(this.fileInfoList.ToArray(), collectPhoto, collectVideo, collectMusic);
        }

        private void CopyWallpaperPhotoFile()
        {
            // Wallpapers bypass CopyFileToFolder, so neither the 1024-byte minimum nor name
            // conversion applies to them.
            var wallpapersPath = Path.Combine(this.workPath, "app/native/res/wallpapers");
            if (!OSUtils.IsWindows)
            {
                wallpapersPath = wallpapersPath.Replace("\\", "/");
            }

            if (Directory.Exists(wallpapersPath))
            {
                var dir = new DirectoryInfo(wallpapersPath);
                var fileInfoList = dir.GetFiles("*.*", SearchOption.AllDirectories);
                foreach (var fileInfo in fileInfoList)
                {
                    if (fileInfo.Extension.ToLower() == ".jpg")
                    {
                        // Each .jpg is copied byte for byte beside itself with a .png extension
                        // (photo.jpg gives photo.png in the same folder), overwriting any existing
                        // file of that name. Only the copy's path is listed.
                        var newFile = Path.Combine(fileInfo.DirectoryName, Path.GetFileNameWithoutExtension(fileInfo.FullName) + ".png");
                        File.Copy(fileInfo.FullName, newFile, true);
                        this.photoList.Add(newFile);
                    }
                }
            }
            else
            {
                Trace.WriteLine("Folder is not existed: " + wallpapersPath);
            }
        }

        private void CopyMiscFilePhotoFile()
        {
            var misc = Path.Combine(this.workPath, "misc");
            if (Directory.Exists(misc))
            {
                var dir = new DirectoryInfo(misc);
                var fileInfos = dir.GetFiles("*.*", SearchOption.AllDirectories);
                CopyFileMedia(fileInfos, true, false, false);
            }
            else
            {
                Trace.WriteLine("Folder is not existed: " + misc);
            }
        }

        private void CopyNoMediaPhotoFile(bool collectPhoto, bool collectVideo)
        {
            string cameraRollPath = Path.Combine(this.workPath, "CameraRoll");
            if (Directory.Exists(cameraRollPath))
            {
                var dir = new DirectoryInfo(cameraRollPath);
                // GetFiles without arguments lists only the top level of CameraRoll.
                var fileInfoList = dir.GetFiles();
                CopyFileMedia(fileInfoList, collectPhoto, collectVideo, false);
            }
            else
            {
                Trace.WriteLine("Folder is not existed: " + cameraRollPath);
            }
        }

        /// <summary>
        /// Puts each file into at most one type: photo extensions are checked first, then video,
        /// then audio. An extension matching photoFormat is therefore never collected as video or
        /// music, even when only that flag is set. Files without an extension are skipped.
        /// </summary>
        private void CopyFileMedia(FileInfo[] fileInfoList, bool collectPhoto, bool collectVideo, bool collectMusic)
        {
            foreach (var fileInfo in fileInfoList)
            {
                var fileName = BlackBerry10Utils.ConvertFileName(fileInfo.Name);
                string extension = fileInfo.Extension.ToLower();
                if (extension.Length == 0)
                {
                    continue;
                }

                if (this.photoFormat.Contains(extension))
                {
                    if (collectPhoto)
                    {
                        CopyFileToFolder(1, fileInfo, fileName);
                    }
                }
                else if (this.videoFormat.Contains(fileInfo.Extension.ToLower()))
                {
                    if (collectVideo)
                    {
                        CopyFileToFolder(4, fileInfo, fileName);
                    }
                }
                else if (this.audioFormat.Contains(extension))
                {
                    if (collectMusic)
                    {
                        CopyFileToFolder(2, fileInfo, fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Type codes are 1 photo, 2 music, 3 voice memo (stored in the music folder) and 4 video.
        /// Files of 1024 bytes or less are ignored. When ConvertFileName changed the name, the file
        /// is copied to the type's folder under the new name, unless that name contains "0x". In
        /// that case, as when the name is unchanged, the original path is listed and nothing is
        /// copied.
        /// </summary>
        private void CopyFileToFolder(int type, FileInfo fileInfo, string fileName)
        {
            if (fileInfo.Length <= 1024)
            {
                return;
            }

            string destPath = string.Empty;
            List<string> list = null;
            switch (type)
            {
                case 1:
                    destPath = this.photoPath;
                    list = this.photoList;
                    break;
                case 2:
                    destPath = this.musicPath;
                    list = this.musicList;
                    break;
                case 3:
                    destPath = this.musicPath;
                    list = this.voiceMemoList;
                    break;
                case 4:
                    destPath = this.videoPath;
                    list = this.videoList;
                    break;
            }

            if (fileInfo.Name != fileName)
            {
                if (!fileName.Contains("0x"))
                {
                    // Copy errors are swallowed, so a file that fails to copy is left out of the
                    // list and the scan continues.
                    try
                    {
                        var path = Path.Combine(destPath, fileName);
                        File.Copy(fileInfo.FullName, path, true);
                        // Two source files converting to the same name overwrite one copy, and
                        // that copy's path is listed once.
                        if (!list.Contains(path))
                        {
                            list.Add(path);
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    if (!list.Contains(fileInfo.FullName))
                    {
                        list.Add(fileInfo.FullName);
                    }
                }
            }
            else
            {
                if (!list.Contains(fileInfo.FullName))
                {
                    list.Add(fileInfo.FullName);
                }
            }
        }

        /// <summary>
        /// Each property returns a snapshot copy of its list. photoList is null until GetPhotos
        /// runs.
        /// </summary>
        public string[] PhotoArray
        {
            get { return this.photoList.ToArray(); }
        }

        /// <summary>
        /// musicList is null until GetMusics runs. It includes voice memos only if that call had
        /// addVoiceMemo set and misc existed.
        /// </summary>
        public string[] MusicArray
        {
            get { return this.musicList.ToArray(); }
        }

        /// <summary>
        /// videoList is null until GetVideos runs.
        /// </summary>
        public string[] VideoArray
        {
            get { return this.videoList.ToArray(); }
        }

        /// <summary>
        /// voiceMemoList is null until GetMusics runs. It is emptied on each GetMusics call.
        /// </summary>
        public string[] VoiceMemoArray
        {
            get { return this.voiceMemoList.ToArray(); }
        }
    }
}
