using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Security.Permissions;

namespace NagiosService
{
    [SecurityPermissionAttribute(SecurityAction.Demand,ControlAppDomain=true)]
    public class Program
    {
        private static EventLog appLog = null;
        
        /// <summary>
        /// With the single argument InstallConnector or UninstallConnector, sets up or removes the
        /// connector and exits; any other arguments start the Windows service.
        /// </summary>
        public static void Main(string[] args)
        {
            // check if a parameter is given
            SCOMAdapter scom = new SCOMAdapter();
            // Connects before the argument check because both install paths need the connector
            // administration; a failure here ends the process before the service starts.
            scom.openConnection();
            if (args.Length == 1)
            {
                if (args[0] == "InstallConnector")
                {
                    scom.installConnector();
                    Console.WriteLine ("Connector installed.");
                    return; // just install. no need to start.
                }

                if (args[0] == "UninstallConnector")
                {
                    scom.uninstallConnector();
                    return;
                }
            }

            // setup unhandled exception messaging to EventLog
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Registered before Run so failures inside the service are reported.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(logUnhandledException);

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new NagiosService() };

            // set appLog to logger if debug needed
            appLog = ServicesToRun[0].EventLog;

            ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Always prints to the console. Writes to the service EventLog only once appLog is set, so
        /// exceptions before that point are only printed.
        /// </summary>
        private static void logUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            Console.WriteLine(e.Message + ":" + e.StackTrace);

            // check if log is initialized. if not, dont log message. should be sent to event-log later in the code if needed.
            if (appLog != null)
            {
                appLog.WriteEntry("Fatal Error: " + e.Message + "\n" + e.StackTrace, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
