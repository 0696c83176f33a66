/*
 * Runs custom setup steps for an installer. On commit, it gives the built-in Users group modify
 * rights on a database folder named by the "commonProgData" install parameter and on up to four
 * database files in it. It then sets the default value of the .dxf and .cca keys under
 * HKEY_CLASSES_ROOT. On uninstall, it hands four database paths under the common application data
 * folder to FilePermissionsManager for deletion. Each step has its own try/catch, so a failure is
 * logged and the later steps still run. LogError writes each exception to a new timestamped file
 * under the local application data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Configuration.Install;
using System.Collections;

namespace DORTAFEN.SetupHelper
{
    /// <summary>
    /// With RunInstallerAttribute(true), installer tools such as InstallUtil or setup custom
    /// actions find and run this class.
    /// </summary>
    [RunInstallerAttribute(true)]
    public class DORTAFEN : Installer
    {
        private IContainer components;

        public DORTAFEN()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Errors while building the list or deleting files are logged and swallowed, so
        /// base.Uninstall still runs afterwards.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                string databaseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AJANCAM V9.0\\DataBase\\");
                if (!string.IsNullOrEmpty(databaseFolder))
                {
                    string AJANCNC_Library_accdb = Path.Combine(databaseFolder, "AJANCNC.accdb");

                    string AJANCNCInch_Library_accdb = Path.Combine(databaseFolder, "AJANCNCInch.accdb");

                    string AJANCNC_Migrated_Library_accdb = Path.Combine(databaseFolder, "AJANCNC_Migrated.accdb");

                    string AJANCNCInch_Migrated_Library_accdb = Path.Combine(databaseFolder, "AJANCNCInch_Migrated.accdb");

                    List<string> files = new List<string>();
                    files.Add(AJANCNC_Library_accdb);
                    files.Add(AJANCNCInch_Library_accdb);
                    files.Add(AJANCNC_Migrated_Library_accdb);
                    files.Add(AJANCNCInch_Migrated_Library_accdb);
                    // Each path is handled separately: a missing file is skipped, and a file that
                    // fails to delete gets one retry after its permissions are widened.
                    FilePermissionsManager.RemoveAccessDB(files);
                }
            }

            catch (Exception ex)
            {
                LogError(ex);
            }
            base.Uninstall(savedState);
        }



        public override void Commit(IDictionary savedState)
        {
            var classesRoot = Registry.ClassesRoot;

            try
            {
                // The value comes from the installer context parameters. When it is absent or
                // empty, the permission steps are skipped but the registry steps below still run.
                string commonProgData = Context.Parameters["commonProgData"];
                if (!string.IsNullOrEmpty(commonProgData))
                {

                    string databaseFolder = Path.Combine(commonProgData, "Database");

                    string accessFileMM = Path.Combine(databaseFolder, "AJANCNC.accdb");

                    string accessFileInch = Path.Combine(databaseFolder, "AJANCNCInch.accdb");

                    string sqliteFileMM = Path.Combine(databaseFolder, "AJANCNC.db");

                    string sqliteFileInch = Path.Combine(databaseFolder, "AJANCNCInch.db");

                    // The folder is created if needed and given its rule before the individual
                    // files. A file that does not exist is quietly skipped by
                    // GrantAccessToFileIfExists.
                    FilePermissionsManager.GrantAccessToFolder(databaseFolder);

                    FilePermissionsManager.GrantAccessToFileIfExists(accessFileMM);

                    FilePermissionsManager.GrantAccessToFileIfExists(accessFileInch);

                    FilePermissionsManager.GrantAccessToFileIfExists(sqliteFileMM);

                    FilePermissionsManager.GrantAccessToFileIfExists(sqliteFileInch);
                }
            }
            catch (Exception ex) { LogError(ex); }

            try
            {
                // If the extension key is missing, OpenSubKey returns null and SetValue throws;
                // the catch logs it. The separate try blocks keep a .dxf failure from skipping the
                // .cca step.
                RegistryKey key = classesRoot.OpenSubKey(".dxf", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                // An empty value name writes the key's default value, which Windows reads as the
                // class name associated with the extension.
                key.SetValue("", "DXF.doc");
                key.Close();
            }
            catch (Exception ex) { LogError(ex); }

            try
            {
                RegistryKey key = classesRoot.OpenSubKey(".cca", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                key.SetValue("", "CCA.doc");
                key.Close();
            }
            catch (Exception ex) { LogError(ex); }

            base.Commit(savedState);
        }

        /// <summary>
        /// Creates the folder if it is missing and adds an Allow FullControl rule for the World
        /// SID. With ContainerInherit|ObjectInherit and NoPropagateInherit, the rule passes to
        /// direct child files and folders but no deeper; any error is only logged.
        /// </summary>
        private static void GrantAccess(string folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                DirectoryInfo directoryInfo = new DirectoryInfo(folder);

                DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();

                directorySecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));

                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private void AssignFullControlToEveryOne(string folderPath)
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
                DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
                // InheritOnly makes the rule apply to the folder's children but not to the folder
                // itself, and the account is looked up by the name "everyone".
                directorySecurity.AddAccessRule(new FileSystemAccessRule("everyone", FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// Any failure while creating the directory or writing the file is swallowed, so logging
        /// never throws back into the caller. The finally block then breaks into an attached
        /// debugger whether or not the write succeeded.
        /// </summary>
        public static void LogError(Exception ex)
        {
            try
            {
                try
                {
                    string logsDirectory = GetTempLogsDirectory();

                    if (!Directory.Exists(logsDirectory))
                    {
                        Directory.CreateDirectory(logsDirectory);
                    }
                    // The file name is the local time down to fractional seconds with an AM/PM
                    // marker. If that name already exists, the current fraction is appended once
                    // more to make a new name.
                    string name = DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss-tt-fffff");
                    string path = Path.Combine(logsDirectory, name);
                    if (File.Exists(path))
                    {

                        path += DateTime.Now.ToString("fffff");
                    }

                    // FileMode.Create overwrites a file with the same name, and FileShare.Read
                    // lets other processes read the log while it is being written.
                    using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        using (var sw = new StreamWriter(fs))
                        {
                            string exceptionInformation = GetExceptionInformation(ex);

                            sw.Write(exceptionInformation);

                            sw.Flush();

                            sw.Close();
                        }
                    }
                }
                catch
                {
                }
            }
            finally
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }

        /// <summary>
        /// Builds the log text in this order: a version line, the exception's ToString, a blank
        /// line, its stack trace, and then each inner exception's ToString after two blank lines.
        /// </summary>
        private static string GetExceptionInformation(Exception ex)
        {
            // The version written is that of the first non-null assembly in this fallback chain.
            Assembly assembly = Assembly.GetExecutingAssembly() ?? Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();

            string versionInformation = string.Format("Version : {0} {1}", assembly.GetName().Version, Environment.NewLine);

            StringBuilder stringBuilder = new StringBuilder(versionInformation);

            stringBuilder.AppendLine(ex.ToString());

            stringBuilder.AppendLine();

            stringBuilder.AppendLine(ex.StackTrace);

            // Walks the chain down to the innermost exception. A wrapper from
            // FilePermissionsManager thus logs both its message with the path and the original
            // cause.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;

                stringBuilder.AppendLine();

                stringBuilder.AppendLine();

                stringBuilder.AppendLine(ex.ToString());
            }

            return stringBuilder.ToString();
        }

        private static string GetTempLogsDirectory()
        {
            return CreatePath("Temp\\Logs");
        }

        /// <summary>
        /// Returns a subfolder of the local application data root and creates it first if needed,
        /// so callers can write into it at once.
        /// </summary>
        private static string CreatePath(string pathName)
        {
            string localAppDataPath = GetLocalAppDataPath();

            string logsDirectory = Path.Combine(localAppDataPath, pathName);

            if (!Directory.Exists(logsDirectory))
            {
                Directory.CreateDirectory(logsDirectory);
            }

            return logsDirectory;
        }

        private static string GetLocalAppDataPath()
        {
            // The logs root is under the LocalApplicationData folder of the account running the
            // installer, not a machine-wide location.
            string localAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AJANCAM V8.0");

            if (!Directory.Exists(localAppDataPath))
            {
                Directory.CreateDirectory(localAppDataPath);
            }
            return localAppDataPath;
        }

        #region Code generated by the Visual Studio Designer (Don't Modify)
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is only disposed on an explicit Dispose call, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

    }
}
