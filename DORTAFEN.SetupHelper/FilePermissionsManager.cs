/*
 * Static helpers that widen NTFS permissions for the built-in Users group and delete files for the
 * setup helper. The grant methods add Allow Modify rules to a folder, which they create if
 * missing, or to a file that already exists. RemoveAccessDB deletes a list of files one at a time
 * and retries each failed delete once after granting access. Failures inside these helpers are
 * wrapped in a new Exception that names the path and is passed to DORTAFEN.LogError instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;


namespace DORTAFEN.SetupHelper
{
    public class FilePermissionsManager
    {
        public static void GrantAccessToFolder(string folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                DirectoryInfo directoryInfo = new DirectoryInfo(folder);

                DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();

                // Modify covers reading, writing and deleting but not changing permissions. The
                // inheritance flags extend the rule to files and subfolders, and
                // NoPropagateInherit limits it to direct children.
                directorySecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));

                directoryInfo.SetAccessControl(directorySecurity);

            }
            catch (Exception ex)
            {
                DORTAFEN.LogError(new Exception("Failed to Grant Access to Database Folder : " + folder, ex));
            }
        }

        public static void GrantAccessToFileIfExists(string file)
        {
            try
            {
                if (!File.Exists(file))
                {
                    // A missing file is not treated as an error; the method returns without
                    // logging.
                    return;
                }
                FileInfo fileInfo = new FileInfo(file);

                FileSecurity fileSecurity = fileInfo.GetAccessControl();

                // No inheritance flags are given because a file has no children.
                fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));

                fileInfo.SetAccessControl(fileSecurity);
            }
            catch (Exception ex)
            {
                DORTAFEN.LogError(new Exception("Failed to Grant Access to File : " + file, ex));
            }
        }


        public static void RemoveAccessDB(List<string> files)
        {
            // A null list would throw here; failures on single files are caught inside RemoveFile,
            // so the loop continues past them.
            foreach (string accessFile in files)
            {
                RemoveFile(accessFile);
            }
        }

        private static void RemoveFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                // The first failure is logged before the retry, so a delete that succeeds on retry
                // still leaves a log entry.
                DORTAFEN.LogError(new Exception("Failed to delete file :" + file, ex));

                try
                {
                    //Grant the users modify access and delete
                    GrantAccessToFileIfExists(file);

                    // The retry still runs after the grant step fails, because
                    // GrantAccessToFileIfExists logs its own errors and does not throw.
                    File.Delete(file);
                }
                catch (Exception retryEx)
                {
                    DORTAFEN.LogError(new Exception("Failed to Grant full access and delete file :" + file, retryEx));
                }
            }
        }
    }
}
