/*
 * Resolves app-specific and public storage folders, creating the app-specific ones on demand, and
 * performs file chores with them: saving a screenshot of the current activity, writing text lines,
 * copying files, listing a folder and opening a URL. SaveScreenshot and SaveTextAsync both write
 * into the folder from GetDownloadsDir. Most methods catch their own failures and report them as
 * an empty string, an empty list or false. GetLocalFilePath, GetPublicDownloadsDir and OpenURL do
 * not catch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using DeliveryPlus.Core.Services;
using Java.IO;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using Path = System.IO.Path;
using Stream = System.IO.Stream;

namespace DeliveryPlus.Droid.Services
{
    internal class FileService : IFileService
    {
        /// <summary>
        /// Builds a path under the app's external Documents folder, creating the folder when
        /// absent. Mkdir makes one level only. If the folder still does not exist afterwards, the
        /// file is placed in the Personal special folder instead.
        /// </summary>
        public string GetLocalFilePath(string filename)
        {
            var localPath = Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).AbsolutePath;

            File dir = new File(localPath);
            if (!dir.Exists())
            {
                dir.Mkdir();
            }

            return Path.Combine(dir.Exists() ? localPath : System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
        }

        public string GetPhotoDir()
        {
            // An empty string is the failure result, returned when the Pictures folder cannot be
            // created or any step throws.
            string sPhotoDir = string.Empty;
            try
            {
                var localPath = Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath;
                File dir = new File(localPath);
                if (!dir.Exists())
                {
                    dir.Mkdir();
                }

                if (dir.Exists())
                {
                    sPhotoDir = localPath;
                }
            }
            catch
            {
                // Do nothing
            }
            return sPhotoDir;
        }

        /// <summary>
        /// Returns the shared public Downloads folder, not the app-specific one used by
        /// GetDownloadsDir. No folder is created here.
        /// </summary>
        public string GetPublicDownloadsDir()
        {
            return Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).AbsolutePath;
        }

        public string GetDownloadsDir()
        {
            // Uses the same create-then-check pattern as GetPhotoDir, and an empty result means
            // failure. Path.Combine with an empty folder yields just the file name.
            string sDownloadsDir = string.Empty;
            try
            {
                var localPath = Application.Context.GetExternalFilesDir(Environment.DirectoryDownloads).AbsolutePath;
                File dir = new File(localPath);
                if (!dir.Exists())
                {
                    dir.Mkdir();
                }

                if (dir.Exists())
                {
                    sDownloadsDir = localPath;
                }
            }
            catch
            {
                // Do nothing
            }

            return sDownloadsDir;
        }

        private async Task<bool> RequestStoragePermission()
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M)
            {
                // Storage permission access automatically granted for devices < 23
                return true;
            }


            // Checks first and prompts only when the permission is not already granted. A single
            // denied prompt yields false.
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

            if (status != PermissionStatus.Granted)
            {
                System.Console.WriteLine("Does not have storage permission granted, requesting.");
                status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();

                if (status != PermissionStatus.Granted)
                {
                    System.Console.WriteLine("Storage permission Denied.");
                    return false;
                }
            }

            return true;
        }

        public string SaveScreenshot(string outputFilename)
        {
            // Without a name, the file is called SCRN, then a 14-digit local timestamp in
            // yyyyMMddHHmmss form, then .jpg, so saves made in different seconds get different
            // names.
            string sFilename = string.IsNullOrEmpty(outputFilename) ? "SCRN" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg" : outputFilename;
            string sOutFileName = Path.Combine(GetDownloadsDir(), sFilename);

            try
            {
                var viewGroup = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window.DecorView.RootView;
                viewGroup.DrawingCacheEnabled = true;
                // The root view's drawing cache is enabled only around this capture and switched
                // off again right after.
                var screenShot = Bitmap.CreateBitmap(viewGroup.GetDrawingCache(true));
                viewGroup.DrawingCacheEnabled = false;

                using (var stream = new System.IO.FileStream(sOutFileName, FileMode.Create, FileAccess.Write))
                {
                    int quality = 100; // Percent
                    // Saves at maximum JPEG quality. The stream was opened with FileMode.Create,
                    // so it replaces any earlier file of the same name.
                    screenShot.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                    stream.Flush();
                    stream.Close();
                }

            }
            catch (System.Exception)
            {
                // An empty string tells the caller the screenshot was not written.
                sOutFileName = string.Empty;
            }
            return sOutFileName;
        }

        public List<FilenameInfo> GetAllFilesInDirectory(string dirName)
        {
            List<FilenameInfo> retVal = new List<FilenameInfo>();

            try
            {
                if (System.IO.Directory.Exists(dirName))
                {
                    // GetFiles without a search option lists only the top level, so files in
                    // subfolders are left out. A missing folder or any error yields an empty list.
                    string[] fileEntries = System.IO.Directory.GetFiles(dirName);
                    foreach (string fileName in fileEntries)
                    {
                        retVal.Add(new FilenameInfo() { Filename = System.IO.Path.GetFileName(fileName), FullPathname = System.IO.Path.GetFullPath(fileName) });
                    }
                }
            }
            catch
            {
                // Do nothing
            }
            return retVal;
        }


        public async Task<bool> CopyFile(string sourceFilename, string destFilename, bool attachPublicDirToDestination)
        {
            bool coppied = false;

            string sPublicDownloadsDir = GetPublicDownloadsDir();
            // With the flag set, destFilename is treated as a name inside the public Downloads
            // folder. Otherwise it is used as a full path.
            string localFile = attachPublicDirToDestination ? Path.Combine(sPublicDownloadsDir, destFilename) : destFilename;

            // This is a plain string comparison, so the copy is skipped and false returned only
            // when the two paths are spelled identically.
            if (localFile != sourceFilename)
            {
                // Destination is different from source. It's pointless to copy duplicate files
                try
                {
                    await Task.Run(() =>
                    {
                        // Runs on the thread pool so the caller is not blocked. The final true
                        // argument overwrites any existing destination.
                        System.IO.File.Copy(sourceFilename, localFile, true);
                    });
                    coppied = true;
                }
                catch (Exception exc)
                {
                    System.Console.WriteLine("Exception : " + exc.Message);
                }
            }

            return coppied;
        }

        public async Task<string> SaveTextAsync(string filename, string[] fileData)
        {
            string localPath = GetDownloadsDir();
            string localFile = Path.Combine(localPath, filename);

            try
            {
                // Permission is settled first, so a denial returns an empty string without
                // touching the file.
                if (await RequestStoragePermission())
                {
                    if (System.IO.File.Exists(localFile))
                    {
                        System.IO.File.Delete(localFile);
                    }

                    // Write the file, deleting the existing one if it's already there.
                    using (StreamWriter sw = new StreamWriter(localFile, true))
                    {
                        // Each entry becomes one line with a line terminator. An empty array
                        // leaves an empty file.
                        foreach (string line in fileData)
                        {
                            await sw.WriteLineAsync(line);
                        }
                    }
                }
                else
                {
                    localFile = string.Empty;
                }

            }
            catch (System.Exception)
            {
                localFile = string.Empty;
            }


            return localFile;
        }

        public void OpenURL(string urlstring)
        {
            // Hands the URL to whichever app handles ACTION_VIEW for it, launched from the current
            // top activity.
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            var uri = Android.Net.Uri.Parse(urlstring);
            var intent = new Intent(Intent.ActionView, uri);
            activity.StartActivity(intent);
        }
    }
}
