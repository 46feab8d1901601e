using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using SensorCore;

namespace SensorShared
{
    public class RunAtStartup
    {
        // Checks whether the specified application is registered to run on startup
        public static bool IsAutostartInRegistry(string appname)
        {
            try
            {
                var registryKey =
                    Registry.CurrentUser.OpenSubKey
                        ("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", false);
                if (registryKey != null)
                {
                    var value = registryKey.GetValue(appname) as string;
                    registryKey.Close();

                    if (value != null && File.Exists(value))
                        return true;
                }
            }
            catch(Exception e)
            {
                Logging.Error("could not access Registry for Autostart", e);
            }
            return false;
        }
        /// <summary>
        /// Adds or removes the HKCU Run entry and returns true if that worked. Removing a value
        /// that is not there fails and returns false.
        /// </summary>
        public static bool RegisterInStartup(string appname, bool isChecked)
        {
            var res = false;
            try
            {
                var registryKey = Registry.CurrentUser.OpenSubKey
                    ("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (registryKey != null)
                {
                    if (isChecked)
                    {
                        var assemblyLocation = Assembly.GetEntryAssembly().Location;
                        // Registers the executable with the same name one folder above the running
                        // one.
                        assemblyLocation = Directory.GetParent(Path.GetDirectoryName(assemblyLocation)).FullName +
                                           "\\" + Path.GetFileName(assemblyLocation);
                        Logging.Info("autostart added " + appname + " " + assemblyLocation);
                        registryKey.SetValue(appname, assemblyLocation);
                        res = true;
                    }
                    else
                    {
                        try
                        {
                            Logging.Info("deleting autostart value " + appname);
                            registryKey.DeleteValue(appname);
                            res = true;
                        }
                        catch (Exception e)
                        {
                            Logging.Error("failed to delete value " + appname, e);
                        }
                    }
                    registryKey.Close();
                }
            } catch(Exception e)
            { Logging.Error("could not access Registry for Autostart", e); }
            return res;
        }
    }
}
