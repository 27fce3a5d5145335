/*
 * Chooses how the executable runs: one argument starting with '-' or '/' selects install,
 * uninstall or a console probe run, and anything else (no arguments, several arguments or an
 * unknown switch) hands an ApiService to the Windows service control manager. The probe path
 * starts and stops the same service class inside the console process instead.
 */
using System;
using System.ServiceProcess;
using SelfInstallerNS;

namespace RemoteFidelService
{
  internal static class Program
  {
    /********************************************************************************/
    private static void Main(String[] args)
    {
      // Only a recognised switch clears this, so an argument such as "/x" still falls through to
      // service mode.
      bool runAsService = true;
      if ((args != null) && (args.Length == 1))
      {
        if (((args[0].Length > 1) && ((args[0][0] == '-') || (args[0][0] == '/'))))
        {
          // Lower-casing makes "/Install" and "-I" match as well.
          String command = args[0].Substring(1).ToLower();
          if (command != null)
          {
            switch (command)
            {
              case "install":
              case "i":
                runAsService = false;
                if (SelfInstaller.InstallMe())
                {
                  Console.WriteLine(FenvoToApi.ServiceInstalledMessage);
                }
                break;
              case "uninstall":
              case "ui":
                runAsService = false;
                if (SelfInstaller.UninstallMe())
                {
                  Console.WriteLine(FenvoToApi.ServiceUninstalledMessage);
                }
                break;
              case "probe":
              case "p":
                // run the service in the console until Escape is pressed
                Console.WriteLine(FenvoToApi.ProbeTitleMessage);
                Console.WriteLine(FenvoToApi.ProbeRunningMessage);
                Console.WriteLine(FenvoToApi.ProbeExitMessage);
                Console.WriteLine("");
                runAsService = false;
                ApiService probeService = new ApiService();
                probeService.WriteToEventLog = false; // don't write to event log
                probeService.StartService();
                while (Console.ReadKey(true).KeyChar != (char)27) ;
                probeService.StopService();
                break;
            }
          }
        }
      }
      if (runAsService)
      {
        ApiService TheService = new ApiService();
        // The service registers under the name JustStem derives from the running executable's
        // path.
        TheService.ServiceName = TorlevikApi.Api.JustStem(System.Reflection.Assembly.GetExecutingAssembly().Location);
        ServiceBase[] ServicesToRun = new ServiceBase[] { TheService };
        ServiceBase.Run(ServicesToRun);
      }
    }
    /********************************************************************************/
  }
}
