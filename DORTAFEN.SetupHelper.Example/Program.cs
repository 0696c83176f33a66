using System;
using System.Collections;
using System.Configuration.Install;

namespace DORTAFEN.SetupHelper.Example
{
    /// <summary>
    /// Does the setup program's part: creates the installer, sets each name=value of the command line
    /// (commonProgData=folder) into its Context as given, runs Install then Commit, and with /u runs Uninstall.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            DORTAFEN installer = new DORTAFEN();
            installer.Context = new InstallContext();
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                if (equals > 0)
                {
                    installer.Context.Parameters[arg.Substring(0, equals)] = arg.Substring(equals + 1);
                }
            }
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
