/*
 * Unpacks and decrypts BlackBerry 10 .bbb backup archives and reads their manifest metadata.
 * DoDecryptCore checks the file, the key and the disk space, and gets the secret key from the
 * server when a password is given. It then unzips the outer archive into a working directory and
 * queues three thread-pool workers. Each worker decrypts one inner file with the key and extracts
 * the resulting tar into its own folder. The workers share the error counters, the task counter
 * and the cancel flag with the calling thread, which polls until the task counter reaches zero and
 * then maps the counters to a result code. The static IsBlackBerry10 and ParseBB10Packet methods
 * classify a file by its header bytes and by the client version in its Manifest.xml, without using
 * instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using DeviceSync;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;
using ZALRELIN.Common;
using ZALRELIN.Device.BlackBerry.Archive;

namespace ZALRELIN.Device.BlackBerry
{
    public class DecryptHelper
    {
        /// <summary>
        /// The frist file info of  .bbb file
        /// </summary>
        static List<int> firstFileInfo = new List<int> { 0x29, 0x48, 0x3f, 0x44, 0x45, 0x4c, 0x41 };

        /// <summary>
        /// the second file info of .bbb file
        /// </summary>
        static List<int> secondFileInfo = new List<int> { 0x2c, 0x3d, 0x4a, 0x3d, 0x3e, 0x3d, 0x49, 0x41, 0x49 };

        /// <summary>
        /// The start position of two file infos in a .bbb file
        /// </summary>
        private const int staticDataStartPosition = 30;

        #region File decryption task information 

        /// <summary>
        /// Number of workers whose inner file decrypted but whose tar extraction returned non-zero.
        /// It is reset at the start of each DoDecryptCore run and read once all workers have
        /// finished.
        /// </summary>
        private int extractErrorCount;
        /// <summary>
        /// Number of workers whose DencryptFile call returned false; it is reset together with
        /// extractErrorCount.
        /// </summary>
        private int decryptErrorCount;

        /// <summary>
        /// Count of queued workers that have not finished yet. It is changed only through
        /// Interlocked, and DoDecryptCore polls it until it reaches zero.
        /// </summary>
        private int decryptTaskNumber;
        #endregion

        /// <summary>
        /// BlackBerry 10.2 manifest.xml
        /// </summary>
        private const string manifestFile = "Manifest.xml";

        /// <summary>
        /// If the request of decrypt was canceled.
        /// </summary>
        private bool m_bNeedCancel = false;

        /// <summary>
        /// Used by DoDecryptCore for the server key lookup and by all three workers for file
        /// decryption, so the workers use this one instance at the same time.
        /// </summary>
        private BlackBerry10LinkHelper m_bb10LinkHelper;

        /// <summary>
        /// blackberry 10.2 backup files count
        /// </summary>
        private const int blackBerry102FileCount = 3;

        /// <summary>
        /// File decryption progress report event
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public DecryptHelper()
        {
            this.m_bb10LinkHelper = new BlackBerry10LinkHelper();
        }

        /// <summary>
        /// Server-password overload: the key fetched from the server is written back through
        /// secretKey, and getSecretKeyFinish is raised once it arrives, so a later call can pass
        /// that key to the saved-key overload.
        /// </summary>
        public int DoDecrypt(BB10BackupFileInfo bb10File, string password, ref string secretKey, EventHandler getSecretKeyFinish)
        {
            return DoDecryptCore(bb10File, password, string.Empty, ref secretKey, getSecretKeyFinish);
        }

        /// <summary>
        /// Saved-key overload: no server lookup is made, and the key that the core method writes
        /// back is discarded.
        /// </summary>
        public int DoDecrypt(BB10BackupFileInfo bb10File, string secretKey)
        {
            string tempSecretKey = string.Empty;
            return DoDecryptCore(bb10File, string.Empty, secretKey, ref tempSecretKey, null);
        }

        /// <summary>
        /// Do decrypt.
        /// </summary>
        /// <param name="bb10File">The backup file.</param>
        /// <param name="serverPassword">The server password used to get the secret key</param>
        /// <param name="savedKey">The secret key, used when no server password is given</param>
        /// <param name="secretKey">Receives the secret key used for decryption</param>
        /// <param name="getSecretKeyFinish">Called when the secret key was got from the server</param>
        /// <returns>The result code.</returns>
        private int DoDecryptCore(BB10BackupFileInfo bb10File, string serverPassword, string savedKey, ref string secretKey, EventHandler getSecretKeyFinish)
        {
            // Clearing the flag here means a CancelDecrypt call made before this run started has
            // no effect. The counters are reset so results from an earlier run do not carry into
            // this one.
            m_bNeedCancel = false;
            extractErrorCount = 0;
            decryptErrorCount = 0;
            // Failures are returned as result codes rather than thrown, and a missing backup file
            // fails before any key or disk work.
            if (!File.Exists(bb10File.FilePath))
            {
                Trace.WriteLine("F:DoDecryptCore   File not Exist " + bb10File.FilePath);
                return (int)BatchProcessResult.FAILED;
            }
            // At least one of the server password and the saved key is required; with both empty,
            // the caller gets the code asking for a password.
            if (string.IsNullOrEmpty(serverPassword) && string.IsNullOrEmpty(savedKey))
            {
                Trace.WriteLine("F:DoDecrypt  W:No password, please confirm"); 
                return (int)BatchProcessResult.PASSWDNEEDED;
            }
            // The flag is read again between the long steps, so a CancelDecrypt call from another
            // thread stops the run at the next step boundary.
            if (m_bNeedCancel)
            { // check cancel flag
                return (int)BatchProcessResult.CANCELED;
            }

            // GetUnzipDirPath with true gives the working directory for the full extraction;
            // ParseBB10Packet calls it with false for the manifest-only extraction.
            string destDir = BlackBerry10Utils.GetUnzipDirPath(bb10File.FilePath, true);
            Trace.WriteLine(string.Format("I:DoDecryptCore: backup file path={0}, dest dir={1}", bb10File.FilePath, destDir));
            //check if space is enough
            if (!BlackBerry10Utils.HasEnoughSpace(destDir, bb10File.PackageSize * 2))
            {
                // The space check asks for twice the package size, for example 2 GB free for a 1
                // GB backup.
                return (int)BatchProcessResult.INSUFFICIENT_DISK_SPACE;
            }

            // The saved key is the default; when a server password is given, GetCloudKey
            // overwrites pwd through its ref parameter.
            string pwd = savedKey;

            if (!string.IsNullOrEmpty(serverPassword))
            {
                Trace.WriteLine("I:DoDecryptCore: Get Secret Key");
                int cloudKeyResult = m_bb10LinkHelper.GetCloudKey(bb10File.BlackBerryId, serverPassword, bb10File.DevicePin, ref pwd);
                // Any non-zero code from the server lookup is returned unchanged, so its values
                // are mixed in with the BatchProcessResult codes the caller receives.
                if (cloudKeyResult != 0)
                {
                    Trace.WriteLine("E:DoDecryptCore: Get Secret Key Failed, ret=" + cloudKeyResult);
                    return cloudKeyResult;
                }

                if (getSecretKeyFinish != null)
                {
                    // Raised with a null sender before any unzipping, so a listener learns the key
                    // is available even if a later step fails.
                    getSecretKeyFinish(null, EventArgs.Empty);
                }
            }
            // The key is written back before decryption starts, so it reaches the caller even when
            // unzipping or decryption later fails or is canceled.
            secretKey = pwd;

            if (m_bNeedCancel)
            { // check cancel flag
                return (int)BatchProcessResult.CANCELED;
            }

            Trace.WriteLine("I:DoDecryptCore: Decryption connection program files");
            // An empty zip password is passed, meaning the outer archive is opened without one.
            if (Decompress(bb10File.FilePath, destDir, string.Empty, ProgressChanged))
            {
                if (m_bNeedCancel)
                { // check cancel flag
                    return (int)BatchProcessResult.CANCELED;
                }

                // The inner files all live under one resource-named subfolder of the working
                // directory, and that folder is also stored on the file info as its unzip
                // location.
                string fsFileLocation = Path.Combine(destDir, ResourceStrings.GetResourceString(13425));
                bb10File.UnzipDirPath = fsFileLocation;
                //decryption FS 通讯录+短信+通话记录
                DecryptFSFromThread(fsFileLocation, pwd);
                //decryption Mf
                DecryptMfFromThread(fsFileLocation, pwd);
                //decryption Tz
                DecryptTzFromThread(fsFileLocation, pwd);

                // The three workers run in parallel on the thread pool. This thread polls every
                // 200 ms until all of them have decremented the task counter, and on cancel it
                // stops waiting at once, leaving any running worker to finish on its own.
                while ((decryptTaskNumber != 0) && !m_bNeedCancel)
                {
                    Thread.Sleep(200);
                }

                //check if user send cancel request
                Trace.WriteLine("I:DoDecryptCore: Decryption connection program files ok.");
                if (m_bNeedCancel)
                { // check cancel flag
                    return (int)BatchProcessResult.CANCELED;
                }

                // Each of the three workers adds at most one to extractErrorCount or
                // decryptErrorCount, so the sum is at most three. Three extraction failures mean
                // SECRET_ERROR, three decryption failures mean MEDIASECRET_ERROR, and any
                // three-way mix returns -1.
                if (extractErrorCount == blackBerry102FileCount)
                {
                    Trace.WriteLine("I:DoDecryptCore: Decrypted File fail.file [04]");
                    return (int)BatchProcessResult.SECRET_ERROR;
                }
                else if (decryptErrorCount == blackBerry102FileCount)
                {
                    Trace.WriteLine("I:DoDecryptCore: Decrypted File fail.file [05]");
                    return (int)BatchProcessResult.MEDIASECRET_ERROR;
                }
                else if ((extractErrorCount + decryptErrorCount) == blackBerry102FileCount)
                {
                    Trace.WriteLine("E:DoDecryptCore: Decrypted File fail");
                    return -1;
                }
                else
                {
                    // Fewer than three failed workers counts as success, so a backup with one or
                    // two failed inner files is still marked as decompressed.
                    bb10File.Decompressed = true;

                    return (int)BatchProcessResult.SUCCESS;
                }
            }
            else
            {
                // Decompress returns false both on cancel and on failure, so the cancel flag
                // decides which code is reported.
                return m_bNeedCancel ? (int)BatchProcessResult.CANCELED : (int)BatchProcessResult.UNZIP_FAILED;
            }
        }

        /// <summary>
        /// Requests the running decryption to be canceled.
        /// </summary>
        public void CancelDecrypt()
        {
            Trace.WriteLine(ResourceStrings.GetResourceString(13903));
            // Only sets the flag; the unzip loop, the FS worker and the tar extraction each read
            // it and stop at their next check.
            this.m_bNeedCancel = true;
        }

        /// <summary>
        /// Decrypts the Mf inner file on a pool thread, using the primary resource path and falling
        /// back to a second one when the first is absent.
        /// </summary>
        private void DecryptMfFromThread(string destDir, string pwd)
        {
            // Decrypt MF
            //deal with multi-thread, using WaitCallback delegate to decrypt MF file.
            Interlocked.Increment(ref this.decryptTaskNumber);
            // The task counter is raised on the calling thread before queueing, so DoDecryptCore
            // cannot see zero before this worker has even started.
            ThreadPool.QueueUserWorkItem(
                (x) =>
                {
                    // Records which source path was used, because the name of the extracted tar
                    // differs between the primary and the fallback input.
                    bool isPrimaryFile = true;
                    string srcFilePath = Path.Combine(destDir, ResourceStrings.GetResourceString(25293));
                    if (!File.Exists(srcFilePath))
                    {
                        isPrimaryFile = false;
                        srcFilePath = Path.Combine(destDir, ResourceStrings.GetResourceString(25308));
                    }
                    Trace.WriteLine(ResourceStrings.GetResourceString(25351));
                    // The same key string is passed to each of the three workers.
                    bool bSucceeded = this.m_bb10LinkHelper.DencryptFile(srcFilePath, pwd);
                    // The encrypted source is deleted whether decryption succeeded or not.
                    DeleteEncryptMfTz(srcFilePath);
                    if (bSucceeded)
                    {
                        Trace.WriteLine(ResourceStrings.GetResourceString(25408));
                        string rootDir = Path.Combine(destDir, isPrimaryFile ? ResourceStrings.GetResourceString(25485) : ResourceStrings.GetResourceString(25518));
                        string outDir = Path.Combine(destDir, ResourceStrings.GetResourceString(25579));
                        // A non-zero result from extraction counts as an extraction error; a
                        // canceled extraction returns zero and is not counted.
                        if (ExtractTarInARThread(rootDir, outDir) != 0)
                        {
                            this.extractErrorCount++;
                        }
                    }
                    else
                    {
                        Trace.WriteLine(ResourceStrings.GetResourceString(25582));
                        this.decryptErrorCount++;
                    }
                    
                    // The decrement is the worker's last step, and it is what ends the wait in
                    // DoDecryptCore.
                    Interlocked.Decrement(ref this.decryptTaskNumber);
                });
        }

        /// <summary>
        /// Start a new threads to decrypted FS
        /// </summary>
        /// <param name="destDir"></param>
        /// <param name="pwd"></param>
        private void DecryptFSFromThread(string destDir, string pwd)
        {
            //Decrypted safety FS.
            Interlocked.Increment(ref this.decryptTaskNumber);
            // Unlike the other two workers, this one skips all work when cancel is already set,
            // but it still decrements the task counter.
            ThreadPool.QueueUserWorkItem(
                (x) =>
                {
                    // The FS source path is fixed, with no fallback like the one in the Mf worker.
                    string srcFilePath = Path.Combine(destDir, ResourceStrings.GetResourceString(25643));
                    if (!m_bNeedCancel)
                    {
                        Trace.WriteLine("I:DoDecryptCore: DecryptFSFromThread.");
                        bool bSucceeded = m_bb10LinkHelper.DencryptFile(srcFilePath, pwd);
                        DeleteEncryptMfTz(srcFilePath);
                        if (bSucceeded)
                        {
                            Trace.WriteLine("I:DoDecryptCore: ProcessEncodedData.");
                            // Decryption leaves a tar file at a resource-named path, which is
                            // extracted into its own output folder.
                            string rootDir = Path.Combine(destDir, ResourceStrings.GetResourceString(25804));
                            string outDir = Path.Combine(destDir, ResourceStrings.GetResourceString(25841));
                            if (ExtractTarInARThread(rootDir, outDir) != 0)
                            {
                                this.extractErrorCount++;
                            }
                        }
                        else
                        {
                            Trace.WriteLine("E:DoDecryptCore: DecryptFSFromThread is fail.");
                            this.decryptErrorCount++;
                        }
                    }

                    Interlocked.Decrement(ref this.decryptTaskNumber);
                });
        }

        /// <summary>
        /// Start a new threads to decrypted Tz
        /// </summary>
        /// <param name="destDir"></param>
        /// <param name="pwd"></param>
        private void DecryptTzFromThread(string destDir, string pwd)
        {
            // Decrypted Tz
            Interlocked.Increment(ref this.decryptTaskNumber);
            // Follows the same decrypt, delete and extract sequence as the other workers, for the
            // Tz inner file, with no cancel check of its own before decrypting.
            ThreadPool.QueueUserWorkItem(
                (x) =>
                {
                    string tzFilePath = Path.Combine(destDir, ResourceStrings.GetResourceString(25907));
                    Trace.WriteLine(ResourceStrings.GetResourceString(25932));
                    bool bSucceeded = m_bb10LinkHelper.DencryptFile(tzFilePath, pwd);
                    DeleteEncryptMfTz(tzFilePath);
                    if (bSucceeded)
                    {
                        Trace.WriteLine(ResourceStrings.GetResourceString(25999));
                        string rootDir = Path.Combine(destDir, ResourceStrings.GetResourceString(26086));
                        string outDir = Path.Combine(destDir, ResourceStrings.GetResourceString(26129));
                        if (ExtractTarInARThread(rootDir, outDir) != 0)
                        {
                            this.extractErrorCount++;
                        }
                    }
                    else
                    {
                        Trace.WriteLine(ResourceStrings.GetResourceString(26132));
                        this.decryptErrorCount++;
                    }

                    Interlocked.Decrement(ref this.decryptTaskNumber);
                });
        }

        /// <summary>
        /// Extract all tar file.
        /// </summary>
        /// <param name="tarFileName">Tar archive name</param>
        /// <param name="targetDir">Target directory</param>
        /// <returns>return zero indicates success, others indicate corresponded error number</returns>
        private int ExtractTarInARThread(string tarFileName, string targetDir)
        {
            try
            {
                // A canceled run reports zero, the success value, so callers do not count
                // cancellation as an extraction error; in that case the tar file is left in place.
                if (this.m_bNeedCancel)
                {
                    return 0;
                }
                
                string outputDir = targetDir;
                if (!Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }

                // size holds the byte count of the latest read, and data is the reusable copy
                // buffer.
                int size = 8192;
                byte[] data = new byte[8192];
                TarEntry entry = null;

                // Entries are read one after another; after each header, Read returns that entry's
                // content until it is exhausted.
                using (TarInputStream tarIn = new TarInputStream(File.OpenRead(tarFileName)))
                {
                    while ((entry = tarIn.GetNextEntry()) != null)
                    {
                        if (this.m_bNeedCancel)
                        {
                            return 0;
                        }
                        //20130917 Chinese language pack decryption failed,"当地化应用程序\700.txt"  % is not a command line or wireless router command
                        entry.Name = TransChineseCode(entry.Name);
                        string destFile = String.Empty;
                        // Names with a leading separator are appended directly, and others get a
                        // backslash first. For example, outputDir C:\out and entry a/b.txt give
                        // C:\out\a/b.txt, which the next step turns into C:\out\a\b.txt on
                        // Windows.
                        if (entry.Name.StartsWith("/") || entry.Name.StartsWith(@"\"))
                        {
                            destFile = outputDir + entry.Name;
                        }
                        else
                        {
                            destFile = outputDir + @"\" + entry.Name;
                        }

                        // All separators are converted to the host's style, so names written with
                        // either slash resolve to the same path.
                        if(OSUtils.IsWindows)
                        {
                            destFile = destFile.Replace("/", @"\");
                        }
                        else
                        {
                            destFile = destFile.Replace(@"\", "/");
                        }

                        // Entries whose resolved path leaves outputDir, for example through ..
                        // segments, are logged and skipped rather than written.
                        if (!IsInsideDirectory(outputDir, destFile))
                        {
                            Trace.WriteLine(String.Format("errDLName: entry outside target directory , destFile: {0}", destFile));
                            continue;
                        }

                        if (entry.IsDirectory) // directory
                        {
                            // A directory that cannot be created is only logged; files beneath it
                            // are still attempted later.
                            try
                            {
                                if (!Directory.Exists(destFile))
                                {
                                    Directory.CreateDirectory(destFile);
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(String.Format("errDLName: {0} , destFile: {1}", ex.Message, destFile));
                            }
                        }
                        else // file
                        {
                            try
                            {
                                // Parent folders are created here because a file entry can arrive
                                // without a preceding directory entry.
                                string parentDir = Path.GetDirectoryName(destFile);
                                if (!Directory.Exists(parentDir))
                                {
                                    Directory.CreateDirectory(parentDir);
                                }

                                if (entry.Name != string.Empty)
                                {
                                    Trace.WriteLine(destFile);
                                    using (FileStream dest = File.Create(destFile))
                                    {
                                        // Copies the entry in 8192-byte chunks; a zero-length read
                                        // marks the end of this entry's data.
                                        while (true)
                                        {
                                            // A cancel here leaves the partly written file on disk
                                            // and returns zero.
                                            if (this.m_bNeedCancel)
                                            {
                                                return 0;
                                            }
                                            size = tarIn.Read(data, 0, data.Length);
                                            if (size > 0)
                                            {
                                                dest.Write(data, 0, size);
                                            }
                                            else
                                                break;
                                        }
                                        dest.Close();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing file is logged and skipped; extraction goes on and can
                                // still report zero.
                                Trace.WriteLine(String.Format("errDLName: {0} , destFile: {1}", ex.Message, destFile));
                            }
                        }
                    }
                    tarIn.Close();

                    //Delete Tar File
                    DeleteEncryptMfTz(tarFileName);
                    // The tar is deleted only after a complete pass, and then zero signals
                    // success.
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Reached when the tar cannot be opened or read. The BACKUP_RUNNING code is then
                // returned, and the workers count any non-zero value as an extraction error.
                Trace.WriteLine("errDLName: " + ex.Message);
            }
            //failed
            return (int)BatchProcessResult.BACKUP_RUNNING;
        }

        /// <summary>
        /// Checks whether a path lies inside the given base directory.
        /// </summary>
        /// <param name="baseDir">The base directory.</param>
        /// <param name="path">The path to check.</param>
        /// <returns>True if the path is the base directory or below it.</returns>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // Both paths are resolved with GetFullPath, which removes . and .. segments, and
            // trailing separators are trimmed so that C:\out and C:\out\ compare as equal.
            try
            {
                char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                string fullBase = Path.GetFullPath(baseDir).TrimEnd(separators);
                string fullPath = Path.GetFullPath(path).TrimEnd(separators);
                // Paths are compared case-insensitively on Windows and exactly on other systems.
                StringComparison comparison = OSUtils.IsWindows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                // The separator added after fullBase stops a sibling prefix from matching. With
                // base C:\out, the path C:\out2\x starts with C:\out but not with C:\out\, so it
                // is rejected, while C:\out\x is accepted.
                return fullPath.Equals(fullBase, comparison)
                    || fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, comparison);
            }
            catch (Exception)
            {
                // A path that GetFullPath cannot resolve counts as outside.
                return false;
            }
        }

        #region Deal with Chinese encode
        /// <summary>
        /// Chinese encode
        /// </summary>
        /// <param name="value">Check String</param>
        /// <returns></returns>
        private string TransChineseCode(string value)
        {
            //according this,encode String[]
            byte[] bytes = new byte[value.Length];
            // Each character is narrowed to its low 8 bits and the bytes are decoded again with
            // Encoding.Default, so a name whose chars each carry one raw byte is read again as
            // multibyte text in that encoding.
            for (int i = 0; i < value.Length; i++)
            {
                bytes[i] = (byte)value[i];
            }
            string decoded = Encoding.Default.GetString(bytes);

            // An empty decode result falls back to the original name; for an empty name, both are
            // empty anyway.
            if (decoded.Equals(string.Empty))
            {
                decoded = value;
            }
            return decoded;
        }

        /// <summary>
        /// Delete .Tar which container .MF or .TZ.
        /// </summary>
        /// <param name="tarFileName">delete .Tar file name</param>
        private void DeleteEncryptMfTz(string tarFileName)
        {
            // Failures to delete, such as a locked file, are silently ignored, so callers never
            // see an exception from this cleanup.
            try
            {
                if (File.Exists(tarFileName))
                {
                    System.IO.File.Delete(tarFileName);
                }
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Parse the manifest file and get the backup properties
        /// </summary>
        /// <param name="filePath">File path.</param>
        private static bool ParseManifestFile(string filePath, ref string backupPath, ref string slVersion, ref string blackberryId)
        {
            try
            {
                // With XmlResolver set to null, external entities and DTD references are not
                // fetched while loading.
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(filePath);
                //ChildNodes[1]-"Manifest",FirstNodes[0]-"ManifestVersion"
                //                       SecondNodes[1]-"Desktopsoftware",SecondNodes[2]-"Client"
                //                       ThirdsNodes[0]-"DeviceVersion",ThirdsNodes[1]-"DevicePlatform"
                //                       ThirdsNodes[1]-"Device"
                XmlNode top = xmldoc.ChildNodes[1];
                // The top element is taken as the document's second child node, at index 1. Only
                // its direct children named BackupMetadata and DeviceMetadata are examined.
                foreach (XmlNode firstNode in top.ChildNodes)
                {
                    switch (firstNode.Name)
                    {
                        case "BackupMetadata":
                            // A missing key attribute throws, and the outer catch turns that into
                            // a false result, with the ref values possibly set only in part.
                            backupPath = firstNode.Attributes["key"].Value;
                            foreach (XmlNode secondNode in firstNode.ChildNodes)
                            {
                                if (secondNode.Name == "Client")
                                {
                                    slVersion = secondNode.Attributes["value"].Value;
                                    break;
                                }
                            }
                            continue;

                        case "DeviceMetadata":
                            foreach (XmlNode secondNode in firstNode.ChildNodes)
                            {
                                // Inside the device element, the first child carrying a value
                                // attribute supplies blackberryId. Children without one throw
                                // inside the inner try and are passed over.
                                if (secondNode.Name == "device")
                                {
                                    foreach (XmlNode thirdNode in secondNode.ChildNodes)
                                    {
                                        try
                                        {
                                            blackberryId = thirdNode.Attributes["value"].Value;
                                            break;
                                        }
                                        catch
                                        { continue;
                                        }
                                    }
                                }
                            }
                            continue;
                    }
                }
                // Returns true even when no metadata element was found, leaving the ref values as
                // the caller set them.
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("E:DoDecryptCore: ParseManifestFile: " + ex.Message);
                //failed
            }
            return false;
        }

        /// <summary>
        /// Check the file if blackberry 10.x
        /// </summary>
        /// <param name="bbbFilePath"></param>
        /// <returns>1: blackberry 10.x, 2: BlackBerry others versions, 3: the file could not be read</returns>
        public static int IsBlackBerry10(string bbbFilePath)
        {
            // The result starts as 1 and becomes 2 only when a byte differs or the file is too
            // short, or 3 on any read error.
            int kind = 1;
            try
            {

                using (Stream file = new FileStream(bbbFilePath, FileMode.Open, FileAccess.Read))
                {
                    // At most the first 50 bytes are read, and a shorter file gives a shorter
                    // buffer.
                    byte[] data = new byte[file.Length > 50 ? 50 : file.Length];
                    file.Read(data, 0, data.Length);
                    // firstFileInfo is compared with the bytes from offset 30 onward. For a
                    // 35-byte file, index 5 needs offset 35, which is past the end, so the result
                    // is 2.
                    for (int i = 0; i < firstFileInfo.Count; i++)
                    {
                        if (data.Length <= staticDataStartPosition + i)
                        {
                            kind = 2;
                            break;
                        }

                        // Each byte is formatted as hexadecimal text and compared with the list
                        // entry's ToString text, and the first mismatch gives 2.
                        if (Convert.ToString(data[staticDataStartPosition + i], 16) != firstFileInfo[i].ToString())
                        {
                            kind = 2;
                            break;
                        }
                    }
                    file.Close();
                    file.Dispose();
                }

                return kind;
            }
            catch (Exception ex)
            {
                // Any I/O error, such as a missing or locked file, is reported as 3.
                kind = 3;
                Trace.WriteLine("E:DoDecryptCore: IsBlackBerry10.Result: " + ex.Message);
            }

            return kind;
        }

        /// <summary>
        /// Parse XML file and get BlackBerry 10.x backup information
        /// </summary>
        /// <param name="bbbFilePath">The full path of .bbb file.</param>
        public static IBBBackupFileInfo ParseBB10Packet(string bbbFilePath)
        {
            // A missing file gives null before any extraction is attempted.
            if (!File.Exists(bbbFilePath))
            {
                return null;
            }

            IBBBackupFileInfo bb10File = null;

            try
            {
                // Only Manifest.xml is pulled out of the archive, into the directory given by
                // GetUnzipDirPath with false.
                string unzipDir = BlackBerry10Utils.GetUnzipDirPath(bbbFilePath, false);
                UnpackEntry(bbbFilePath, manifestFile, unzipDir);


                string manifestFilePath = Path.Combine(unzipDir, manifestFile);

                // If the archive has no root-level Manifest.xml, bb10File stays null.
                if (File.Exists(manifestFilePath))
                {
                    //backup path which  as a key 4.check[%20]
                    string backupPath = string.Empty;
                    //10.1 use it
                    string slVersion = string.Empty;
                    //bb10Id
                    string blackberryId = string.Empty;

                    //parse manifest.xml to get property
                    DecryptHelper.ParseManifestFile(manifestFilePath, ref backupPath, ref slVersion, ref blackberryId);

                    // for 10.1 
                    if (slVersion.StartsWith("10.1"))
                    {
                        // Only a client version beginning with 10.1 produces the BB10 form, which
                        // carries the id, backup path and version. Any other version falls back to
                        // the plain BackupFileInfo, and so does an empty one, including when
                        // parsing failed.
                        bb10File = new BB10BackupFileInfo(bbbFilePath, blackberryId, backupPath, slVersion);
                    }
                    else
                    {
                        bb10File = new BackupFileInfo(bbbFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown during extraction or construction is logged, and null is
                // returned.
                Trace.WriteLine("E:DoDecryptCore: ParseBB10Packet: " + ex.Message);
            }

            return bb10File;
        }

        /// <summary>
        /// Open a  file and decompress it
        /// </summary>
        /// <param name="srcFilePath">File path.</param>
        /// <param name="destDir">Destination dir.</param>
        /// <param name="password">the zip password.</param>
        /// <param name="progFunc">progress call back function.</param>
        /// <returns>True, if succeed; false otherwise.</returns>
        private bool Decompress(string srcFilePath, string destDir, string password, ProgressChangedEventHandler progFunc)
        {
            // The file stream is opened here and closed once the stream overload returns; if the
            // file cannot be opened, the exception goes to the caller.
            using (Stream stream = File.OpenRead(srcFilePath))
            {
                bool result = Decompress(stream, destDir, password, progFunc);
                stream.Close();
                return result;
            }
        }

        /// <summary>
        /// Open a  file and decompress it
        /// </summary>
        /// <param name="stream">File stream.</param>
        /// <param name="destDir">Destination dir.</param>
        /// <param name="password">the zip password.</param>
        /// <param name="progFunc">progress call back function.</param>
        /// <returns>True, if succeed; false otherwise.</returns>
        private bool Decompress(Stream stream, string destDir, string password, ProgressChangedEventHandler progFunc)
        {
            if (null == stream || string.IsNullOrEmpty(destDir))
            {
                return false;
            }
            bool result = false;
            // ZipFile reads the archive's central directory, and each entry is opened on its own
            // through GetInputStream.
            using (ZipFile zipFile = new ZipFile(stream))
            {
                zipFile.Password = password;
                foreach (ZipEntry entry in zipFile)
                {
                    // Entry names are joined to destDir and checked below, so a name climbing out
                    // with .. is skipped instead of written.
                    string fileName = Path.Combine(destDir, entry.Name);
                    try
                    {
                        // Cancel returns false straight away, which DoDecryptCore reports as
                        // CANCELED.
                        if (m_bNeedCancel)
                        {
                            return false;
                        }
                        if (!IsInsideDirectory(destDir, fileName))
                        {
                            Trace.WriteLine(string.Format("E:DoDecryptCore: Decompress entry outside destination : {0}", fileName));
                            continue;
                        }
                        if (entry.IsDirectory)
                        {
                            DirectoryInfo subDir = new DirectoryInfo(fileName);
                            if (!subDir.Exists)
                            {
                                subDir.Create();
                            }
                        }
                        else
                        {
                            FileInfo destFileInfo = new FileInfo(fileName);
                            if (!destFileInfo.Directory.Exists)
                            {
                                destFileInfo.Directory.Create();
                            }
                            using (Stream inputStream = zipFile.GetInputStream(entry))
                            {
                                using (Stream outputStream = destFileInfo.Create())
                                {
                                    // If reading Length throws, size stays 0, and no progress is
                                    // reported for this entry.
                                    long size = 0;
                                    try
                                    {
                                        size = inputStream.Length;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    
                                    byte[] buffer = new byte[8196];
                                    int count;
                                    int lastProgress = 0;
                                    long copyBytes = 0;
                                
                                    while ((count = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        if (m_bNeedCancel)
                                        {
                                            return false;
                                        }
                                        copyBytes += count;
                                        outputStream.Write(buffer, 0, count);
                                        
                                        //!!! if the file size is unknown, don't update the progress
                                        if (progFunc != null && size > 0)
                                        {                                       
                                            // Progress is the whole-number percentage of the
                                            // current entry copied, and it is raised only when
                                            // that number rises. With size 20000 and 8196-byte
                                            // reads, it reports 40, then 81, then 100.
                                            int progress = (int)((double)copyBytes / size * 100);
                                            if (progress > lastProgress)
                                            {
                                                lastProgress = progress;
                                                ProgressChangedEventArgs args = new ProgressChangedEventArgs(lastProgress, null);
                                                progFunc(null, args);
                                            }
                                        }
                                    }
                                    
                                    // when the input stream length is unknown(zero), we can not decide the result is suceess or failed.
                                    // congidering it succeded here
                                    if (size > 0)
                                    {
                                        // result is overwritten for every file entry, so the value
                                        // returned reflects the last file entry copied. An
                                        // exception in an entry is logged and leaves the result
                                        // from the entry before it.
                                        result = copyBytes == size;
                                    }
                                    else
                                    {
                                        // With an unknown size, any copied byte counts as success,
                                        // and an empty entry counts as failure.
                                        result = copyBytes > 0;
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("E:DoDecryptCore: Decompress {0} error : {1}", ex.Message, fileName));
                    }
                }
            }
            // An archive with no entries, or with only directory entries, returns false.
            return result;
        }

        /// <summary>
        /// Extract the file entry from the manifestFile to the output file manifestFile. 
        /// </summary>
        /// <param name="archive">The location of the zip file.</param>
        /// <param name="manifestFile">The name of the entry to get.</param>
        /// <param name="destDir">The destination directory.</param> 
        private static void UnpackEntry(string archive, string manifestFile, string destDir)
        {
            // Any empty argument makes this do nothing, so nothing is extracted.
            if (string.IsNullOrEmpty(archive) 
                || string.IsNullOrEmpty(manifestFile)
                || string.IsNullOrEmpty(destDir))
            {
                return;
            }

            using (Stream inputStream = File.OpenRead(archive))
            {
                // ZipInputStream reads the entries in sequence from the file stream.
                ZipInputStream zipStream = new ZipInputStream(inputStream);
                ZipEntry entry;
                byte[] buffer = new byte[2048]; // 2K is optimum 
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    // The whole entry name must match, ignoring case, so only a root-level
                    // Manifest.xml is taken and not one inside a folder.
                    if (manifestFile.Equals(entry.Name, StringComparison.InvariantCultureIgnoreCase) && entry.IsFile)
                    {
                        // Create the containing directory for this entry. 
                        string directoryName = Path.Combine(destDir, Path.GetDirectoryName(entry.Name));
                        string fileName = Path.GetFileName(entry.Name);

                        // For a root-level name, GetDirectoryName gives an empty string, so
                        // directoryName is destDir itself.
                        if (!Directory.Exists(directoryName))
                        {
                            Directory.CreateDirectory(directoryName);
                        }

                        // Write the file to ensure the folder is created

                        if (!string.IsNullOrEmpty(fileName))
                        {
                            FileStream streamWriter = File.Create(Path.Combine(destDir, entry.Name));
                        
                            while (true)
                            {
                                int size;
                                // Read returns the current entry's bytes until that entry ends.
                                size = zipStream.Read(buffer, 0, buffer.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(buffer, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            streamWriter.Close();
                        }

                        // Stops after the first match, so any later entry with the same name is
                        // ignored.
                        break;
                    }
                }

                zipStream.Close();
            }
        }
   }
}
