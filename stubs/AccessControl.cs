// Stand-in for Windows access control on files and folders: Mono throws PlatformNotSupportedException from
// GetAccessControl. It is compiled into the builds for systems other than Windows only, where it stands in
// for DirectoryInfo and FileInfo in this project's own code with the members that the project calls.
// GetAccessControl hands back an empty security object; SetAccessControl makes the file or folder readable
// and writable by all users (a folder searchable too) where its rules allow the Users group (the Builtin
// Users SID) to modify it.
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace System.IO
{
    internal class DirectoryInfo : UnixAccess<DirectorySecurity>
    {
        public DirectoryInfo(string path) : base(path, "777")
        {
        }
    }

    internal class FileInfo : UnixAccess<FileSecurity>
    {
        public FileInfo(string path) : base(path, "666")
        {
        }
    }

    internal static class NativeMethods
    {
        [DllImport("libc", SetLastError = true)]
        internal static extern int chmod(string path, uint mode);
    }

    internal abstract class UnixAccess<TSecurity> where TSecurity : FileSystemSecurity, new()
    {
        private readonly string path;
        private readonly uint mode;

        protected UnixAccess(string path, string octalMode)
        {
            this.path = path;
            this.mode = Convert.ToUInt32(octalMode, 8);
        }

        public TSecurity GetAccessControl()
        {
            return new TSecurity();
        }

        public void SetAccessControl(TSecurity security)
        {
            SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                if (rule.AccessControlType == AccessControlType.Allow && users.Equals(rule.IdentityReference)
                    && (rule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify)
                {
                    if (NativeMethods.chmod(this.path.Replace('\\', '/'), this.mode) != 0)
                    {
                        throw new UnauthorizedAccessException("Access to '" + this.path + "' could not be granted, error " + Marshal.GetLastWin32Error());
                    }

                    return;
                }
            }
        }
    }
}
