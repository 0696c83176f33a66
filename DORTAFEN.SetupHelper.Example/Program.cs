using System;
using System.Collections;
using System.Configuration.Install;

namespace DORTAFEN.SetupHelper.Example
{
    /// <summary>
    /// Does the setup program's part: creates the installer, sets its Context from the command line
    /// (commonProgData=folder), runs Install then Commit, and with /u runs Uninstall.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            DORTAFEN installer = new DORTAFEN();
            installer.Context = new InstallContext(null, args);
            IDictionary savedState = new Hashtable();

            if (Array.IndexOf(args, "/u") >= 0)
            {
                installer.Uninstall(savedState);
            }
            else
            {
                installer.Install(savedState);
                installer.Commit(savedState);
            }
        }
    }
}
