/*
 * Finds an earlier installation and the ini file and data folder that come from it, and caches
 * each result in static fields after its first success. The install path comes from an uninstall
 * registry key, then from a fixed default folder, and last from a folder dialog. The data path is
 * read from the ini and accepted only if it holds System.mdw. If not, the install path plus Data\
 * is tried, and then the user is asked. Failures are not cached, so a later call repeats the
 * lookup and may show the dialogs again.
 */
using System;
using System.Text;
using RENVATRA;
using RENVATRA.IO;
using Win = Microsoft.Win32;
using System.Windows.Forms;

namespace LANROTOR.Legacy
{
    public static class LegacyPaths
    {
        private const string LANROTOR1_UNINSTALL_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{1954D685-244B-4AE0-9921-AAB12D972F98}";
        private const string DEFAULT_INSTALLPATH = "C:\\Program Files\\Ixnenor Publishing House\\Lutheran Service Builder\\";

        /// <summary>
        /// Null means not found yet. Each field is set only on success, so a failed lookup is
        /// retried on the next call.
        /// </summary>
        private static string cachedInstallPath = null;
        private static string cachedDataPath    = null;
        private static IniFile cachedIni        = null;

        /// <summary>
        /// On a cache miss this delegates to the registry, default and dialog lookup, and caches
        /// only a successful result. On failure the ref argument may still hold the last folder
        /// that was tried.
        /// </summary>
        public static bool TryGettingInstallPath( ref string installPath )
        {
            if( cachedInstallPath == null )
            {
                if( TryGetting1xInstallPath(ref installPath) )
                {
                    cachedInstallPath = installPath;
                    return true;
                }
                return false;
            }

            installPath = cachedInstallPath;
            return true;
        }

        public static bool TryGettingIniPath( ref string iniPath )
        {
            string installPath = null;
            if( TryGettingInstallPath(ref installPath) )
            {
                iniPath = installPath + "\\lanrotor.ini";
                return true;
            }

            return false;
        }

        /// <summary>
        /// The IniFile is built once from the derived path, and the same instance is handed out
        /// after that. No check is made here that the file exists.
        /// </summary>
        public static bool TryGettingIni( ref IniFile ini )
        {
            if( cachedIni == null )
            {
                string iniPath = null;
                if( TryGettingIniPath(ref iniPath) )
                {
                    cachedIni = new IniFile( iniPath );
                    ini       = cachedIni;
                    return true;
                }

                return false;
            }

            ini = cachedIni;
            return true;
        }

        public static bool TryGettingDataPath( ref string path )
        {
            if( cachedDataPath == null )
            {
                IniFile ini = null;
                if( !TryGettingIni(ref ini) )
                    return false;

                // A missing key yields "", so the first test looks for a relative "System.mdw".
                // Directory.Exists("") is false, which sends the loop on to the install-path
                // fallback.
                path = ini.GetString( "Program", "DataPath", "" );

                GetPathDialog dialog = null;

                try
                {
                    // True only until the install-path fallback has been tried once. After that,
                    // any path that passes the test came from that fallback or from the dialog,
                    // and it is written back to the ini.
                    bool giveDefaultPathAFirstShot = true;

                    while( true )
                    {
                        string testDatabase = path + "System.mdw";
                        // A folder counts as the data folder only when it contains System.mdw. The
                        // file name is appended directly, so path is expected to end with a
                        // separator, as the fallback and dialog paths do.
                        if( System.IO.Directory.Exists(path) && System.IO.File.Exists(testDatabase) )
                        {
                            if( !giveDefaultPathAFirstShot )
                                ini.SetString( "Program", "DataPath", path ); // the path came from the registry, so there was no $ini;Program;DataPath

                            cachedDataPath = path;
                            return true;
                        }
                        else if( giveDefaultPathAFirstShot )
                        {
                            giveDefaultPathAFirstShot = false;
                            // If the install path cannot be found, path keeps whatever the failed
                            // lookup left in it. It then falls through to the dialog, which starts
                            // from that folder.
                            if( TryGettingInstallPath(ref path) )
                            {
                                path += "Data\\";
                                continue;
                            }
                        }

                        if( dialog == null )
                        {
                            dialog = new GetPathDialog( "The path to Lutheran Service Builder's databases appears to be invalid. Click 'Browse' to locate them.", path );
                            dialog.Description = "Select the folder where Lutheran Service Builder's databases are installed.";
                        }

                        // Cancelling ends the loop: the finally block disposes the dialog and the
                        // method returns false without caching anything.
                        if( dialog.ShowDialog() != DialogResult.OK )
                            break;

                        path = dialog.Path;
                        if( !path.EndsWith("\\") )
                            path += "\\";
                    }
                }
                finally
                {
                    if( dialog != null )
                        dialog.Dispose();
                }

                return false;
            }

            path = cachedDataPath;
            return true;
        }

        /// <summary>
        /// Get the install path for Lutheran Service Builder 1
        /// </summary>
        private static bool TryGetting1xInstallPath( ref string installPath )
        {
            Win.RegistryKey key = null;
            try
            {
                key = Win.Registry.LocalMachine.OpenSubKey( LANROTOR1_UNINSTALL_KEY );

                if( key == null )
                    AppUtilities.AppLog.WriteLine( "LegacyPaths.TryGetting1xInstallPath: 'SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{1954D685-244B-4AE0-9921-AAB12D972F98}' not found" );
                else
                {
                    // A missing or non-string value, or a recorded folder that no longer exists,
                    // falls through to the default folder.
                    installPath = key.GetValue( "InstallLocation" ) as string;
                    if( installPath != null && System.IO.Directory.Exists(installPath) )
                        return true;
                }

                AppUtilities.AppLog.WriteLine( "LegacyPaths.TryGetting1xInstallPath: 'InstallLocation' not found; trying default path." );
                installPath = DEFAULT_INSTALLPATH;
                if( System.IO.Directory.Exists(installPath) )
                    return true;

                // The dialog is offered only when the uninstall key exists but neither its
                // recorded folder nor the default folder exists. With no key the method simply
                // fails.
                if( key != null )
                {
                    GetPathDialog dialog = null;

                    while( true )
                    {
                        if( dialog == null )
                        {
                            dialog = new GetPathDialog( "Lutheran Service Builder 2 Setup was unable to find the installed path of Lutheran Service Builder 1.", installPath );
                            dialog.Description = "Select the folder where Lutheran Service Builder is installed.";
                        }

                        try
                        {
                            if( dialog.ShowDialog() != DialogResult.OK )
                                break;

                            installPath = dialog.Path;
                            // A null dialog path shows the same dialog again instead of failing.
                            if( installPath == null )
                                continue;

                            if( !installPath.EndsWith("\\") )
                                installPath += "\\";

                            if( System.IO.Directory.Exists(installPath) )
                                return true;
                        }
                        catch( Exception e )
                        {
                            AppUtilities.AppLog.WriteLine( "LegacyPaths.TryGetting1xInstallPath: prevented from showing dialog: " + e.Message );
                            break; // the data path may not be visible, since we haven't opened the main window yet, so on return false, the caller will popup an error
                        }
                    }
                }

                AppUtilities.AppLog.WriteLine( "LegacyPaths.TryGetting1xInstallPath: '" + installPath + "' does not exist." );
                return false;
            }
            catch( Exception e )
            {
                AppUtilities.AppLog.WriteLine( "LegacyPaths.Get1xInstallPath: " + e.Message );
                return false;
            }
            finally
            {
                // The key is closed on every exit, including the early returns inside the try
                // block.
                if( key != null )
                    key.Close();
            }
        }
    }
}
