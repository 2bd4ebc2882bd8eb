/*
 * Contract for platform file access: photo and local paths, directory listings, saving text and
 * screenshots, copying files, and opening URLs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DeliveryPlus.Core.Services
{
	/// <summary>
	/// Pairs a bare file name with its full path, the form GetAllFilesInDirectory returns.
	/// </summary>
	public struct FilenameInfo
	{
		public string Filename;
		public string FullPathname;
	}

    public interface IFileService
    {
        string GetPhotoDir();
		string GetLocalFilePath(string fileName);
		List<FilenameInfo> GetAllFilesInDirectory(string dirName);
        string SaveScreenshot(string fileName);
		Task<string> SaveTextAsync(string filename, string[] text);
		Task<bool> CopyFile(string sourceFile, string destinationFile, bool placeInPublicDir = true);
		void OpenURL(string urlstring);
    }
}
