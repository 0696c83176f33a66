/*
 * Runs the setup Program's Main as the setup program would and checks its effects through
 * Mono.Unix permission bits, the registry and the file system, as well as the log file that
 * LogError writes. Each test removes the folders and registry keys it made, either in a finally
 * block or after reading the result.
 */
using DORTAFEN.SetupHelper.Example;
using Microsoft.Win32;
using Mono.Unix;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DORTAFEN.Tests
{
    public class SetupHelperTests
    {
        /// <summary>
        /// Reads the Unix permission bits of a file or folder.
        /// </summary>
        private static FileAccessPermissions Permissions(string path)
        {
            return UnixFileSystemInfo.GetFileSystemEntry(path).FileAccessPermissions;
        }

        [Fact]
        public void Commit_GrantsTheDatabaseFolderAndSetsTheFileTypes()
        {
            // A new GUID in the folder name keeps separate runs from sharing a folder.
            string commonProgData = Path.Combine(Path.GetTempPath(), "Setup " + Guid.NewGuid());
            string database = Path.Combine(commonProgData, "Database");
            Directory.CreateDirectory(database);
            File.WriteAllText(Path.Combine(database, "AJANCNC.db"), string.Empty);
            // The database file starts as 0600, so the 0666 checked below must come from Commit.
            new UnixFileInfo(Path.Combine(database, "AJANCNC.db")).FileAccessPermissions = FileAccessPermissions.UserRead | FileAccessPermissions.UserWrite;
            // The .dxf and .cca keys exist before Main runs, and the asserts expect Commit to set
            // their default values.
            Registry.ClassesRoot.CreateSubKey(".dxf").Close();
            Registry.ClassesRoot.CreateSubKey(".cca").Close();

            try
            {
                Program.Main(new[] { "commonProgData=" + commonProgData });

                // AllPermissions is 0777 for the folder, and DefaultPermissions is 0666 for the
                // file.
                Assert.Equal(FileAccessPermissions.AllPermissions, Permissions(database));
                Assert.Equal(FileAccessPermissions.DefaultPermissions, Permissions(Path.Combine(database, "AJANCNC.db")));
                Assert.Equal("DXF.doc", Registry.ClassesRoot.OpenSubKey(".dxf").GetValue(""));
                Assert.Equal("CCA.doc", Registry.ClassesRoot.OpenSubKey(".cca").GetValue(""));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(".dxf");
                Registry.ClassesRoot.DeleteSubKeyTree(".cca");
                Directory.Delete(commonProgData, true);
            }
        }

        [Fact]
        public void Uninstall_DeletesTheAccessFilesOnly()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AJANCAM V9.0", "DataBase");
            // Four Access files and one SQLite file are made; after /u only AJANCNC.db is expected
            // to remain.
            string[] access = { "AJANCNC.accdb", "AJANCNCInch.accdb", "AJANCNC_Migrated.accdb", "AJANCNCInch_Migrated.accdb", "AJANCNC.db" };
            Directory.CreateDirectory(folder);
            foreach (string file in access)
            {
                File.WriteAllText(Path.Combine(folder, file), string.Empty);
            }

            try
            {
                Program.Main(new[] { "/u" });

                Assert.Equal(new[] { "AJANCNC.db" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        [Fact]
        public void LogError_WritesVersionExceptionAndInnerExceptions()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AJANCAM V8.0");
            string logs = Path.Combine(folder, "Temp", "Logs");
            bool existed = Directory.Exists(folder);
            // Log files present before the call are noted so the one new file can be found; Single
            // fails unless there is exactly one.
            string[] before = Directory.Exists(logs) ? Directory.GetFiles(logs) : new string[0];

            global::DORTAFEN.SetupHelper.DORTAFEN.LogError(new Exception("outer", new InvalidOperationException("middle", new FormatException("inner"))));

            string log = Directory.GetFiles(logs).Except(before).Single();
            string text = File.ReadAllText(log);
            // A folder that already existed keeps everything except the new log, while a folder
            // made by the call is removed whole.
            if (existed)
            {
                File.Delete(log);
            }
            else
            {
                Directory.Delete(folder, true);
            }

            Assert.StartsWith("Version : 1.0.0.0", text);
            Assert.Contains("outer", text);
            // The inner exceptions appear with their type names because they are part of the text
            // of Exception.ToString.
            Assert.Contains("System.InvalidOperationException: middle", text);
            Assert.Contains("System.FormatException: inner", text);
        }
    }
}
