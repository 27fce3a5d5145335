/*
 * Registers the program as a Windows service that starts automatically and runs as LocalSystem,
 * taking its name and description from the string table. Except on NT 5.0, it also sets the
 * services this one depends on: two fixed entries plus any comma-separated names read from an INI
 * file next to the executable. After the base install it tries to start the service and reports a
 * failure in a message box. Before the base uninstall it tries to stop the service.
 */
#region Using directives

using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using TorlevikIni;
using TorlevikApi;
using RemoteFidelService;

#endregion

namespace FenvoTo
{
    [RunInstaller(true)]
    public class InstallerClass : Installer
    {
        public InstallerClass()
        {
            // Instantiate installers for process and services.
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();

            // The services run under the system account.
            processInstaller.Account = ServiceAccount.LocalSystem;
            // LocalSystem needs no credentials, so the user name and password stay null.
            processInstaller.Username = null;
            processInstaller.Password = null;

            // The services are started automatically.

            // ServiceName must equal those on ServiceBase derived classes.

            serviceInstaller.ServiceName = StringTable.Get(1);
            serviceInstaller.DisplayName = serviceInstaller.ServiceName;
            serviceInstaller.Description = StringTable.Get(176);
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            
            OperatingSystem osInfo = Environment.OSVersion;

            // On NT 5.0 the whole dependency block is skipped and ServicesDependedOn is left
            // unset.
            if(!(osInfo.Platform == PlatformID.Win32NT && osInfo.Version.Major == 5 && osInfo.Version.Minor == 0))
            {
                // imposta le dipendenze
                string[] dependencies = new string[2] {StringTable.Get(237), StringTable.Get(256)};

                string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The INI path is the executable path cut at the last occurrence of a string-table
                // separator, followed by a fixed suffix. If the separator is absent, cut is -1 and
                // Substring throws.
                int cut = exePath.LastIndexOf(StringTable.Get(267));

                string iniPath = exePath.Substring(0, cut) + StringTable.Get(270);
                IniFile configuration = new IniFile(iniPath);

                string extraDependencies = configuration.IniReadValue(StringTable.Get(1), StringTable.Get(279));

                if(extraDependencies != "")
                {
                    foreach(string dependency in extraDependencies.Split(','))
                    {
                        // Empty entries, such as those from ',,' or a trailing comma, are skipped.
                        // Other entries go to Api.StringArrayAdd as they are, untrimmed.
                        if(dependency.Trim() == "") continue;
                        dependencies = Api.StringArrayAdd(dependencies, dependency);
                    }
                }

                serviceInstaller.ServicesDependedOn = dependencies;
            }

            // Add installers to collection. Order is not important.
            Installers.Add(serviceInstaller);
            Installers.Add(processInstaller);
        }

        /// <summary>
        ///   Installs the service and then starts it.
        ///
        /// </summary>
        /// <param name="stateSaver"></param>
        /// <returns>
        /// void
        /// </returns>
        public override void Install(IDictionary stateSaver)
        {
            // The base install must run first so that the service exists before it is started.
            base.Install(stateSaver);

            try
            {
                // Start the service just installed.
                ServiceController sc = new ServiceController(StringTable.Get(1));
                sc.Start();
            }
            catch(Exception e)
            {
                // A failure to start does not fail the install; it is only shown to the user.
                MessageBox.Show(StringTable.Get(40) + e.Message + StringTable.Get(119));
            }
        }
        
        public override void Uninstall(IDictionary savedState)
        {
           try
           {
               // Stop the service just installed.
               ServiceController sc = new ServiceController(StringTable.Get(1));
               // Stopping is attempted before the base uninstall removes the service. Any error,
               // such as the service not running, is ignored so that removal still goes ahead.
               sc.Stop();
           }
           catch
           {}

           base.Uninstall(savedState);
        }
    }
}
