/*
 * Adds an allow rule granting Modify to the built-in Users group on a folder or a file, and
 * records any failure in the given status instead of throwing.
 */
using DORTAFEN.DBLayer;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DORTAFEN.Migration
{
    public class FilePermissionsManager
    {
        /// <summary>
        /// Permission to Modify Access for the Users group
        /// http://stackoverflow.com/questions/1410127/c-sharp-test-if-user-has-write-access-to-a-folder
        /// http://www.codeproject.com/Articles/19425/ACL-Access-Control-List-Management-Using-C
        /// </summary>
        public static void GrantAccessToFolder(string folder, MigrationStatusDetails status)
        {
            try
            {
                // A missing folder is created first, so the grant has a target.
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                DirectoryInfo dInfo = new DirectoryInfo(folder);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // ObjectInherit and ContainerInherit carry the rule to files and subfolders, while
                // NoPropagateInherit limits the inherited rule to direct children rather than
                // deeper levels.
                dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception ex)
            {
                // The caller carries on and learns of the failure only through status.
                status.SetStatus(Status.Fail, ex, "Failed to Grant Access to Database Folder : " + folder);
            }
        }

        internal static void GrantAccessToFileIfExists(string file, MigrationStatusDetails status)
        {
            try
            {
                // A missing file is not an error: the method returns without touching status.
                if (!File.Exists(file))
                {
                    return;
                }

                FileInfo fileInfo = new FileInfo(file);
                FileSecurity fileSecurity = fileInfo.GetAccessControl();
                // Files take no inheritance flags, so the rule applies only to this file.
                fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));
                fileInfo.SetAccessControl(fileSecurity);
            }
            catch (Exception ex)
            {
                status.SetStatus(Status.Fail, ex, "Failed to Grant Access to File : " + file);
            }
        }

    }
}
