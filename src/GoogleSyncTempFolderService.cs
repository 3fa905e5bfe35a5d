/*
 * Hands out per-user temporary folders and random file paths under DataWork/Database/Temp, beneath
 * the process's current directory. Folders are created on demand.
 */
using System;
using System.IO;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleSyncTempFolderService : IGoogleSyncTempFolderService
    {
        private readonly string _tempFolderRoot;
        public GoogleSyncTempFolderService()
        {
            // The root is fixed when the object is built, so later changes to the current
            // directory do not move it.
            _tempFolderRoot = Path.Combine(Environment.CurrentDirectory, "DataWork", "Database", "Temp");
            // Create folder if not exist
            Disk.SafeCreateDirectory(_tempFolderRoot);
        }
        
        public string GetTempFolderPath(string username)
        {
            // The username is used directly as the folder name.
            var tempFolderPath = Path.Combine(_tempFolderRoot, username);
            Disk.SafeCreateDirectory(tempFolderPath);
            return tempFolderPath;
        }

        public string GetRandomFileNameInFolder(string username, string fileExtension, string folderPath = null)
        {
            // This call ensures the user's folder exists before a file name is generated inside
            // it.
            var tempFolderPath = GetTempFolderPath(username);

            return Disk.GetTempFileNameWithFullPath(tempFolderPath, fileExtension);
        }
    }
}
