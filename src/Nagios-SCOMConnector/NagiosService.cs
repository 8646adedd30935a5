/*
 * Runs as a Windows service whose OnStart starts three thread-pool timers that share one
 * SCOMAdapter. The poll timer fetches and forwards new alerts. The heartbeat timer logs a status
 * line and rebuilds the management-group connection. The resend timer forwards every still-open
 * alert again. OnStart sets up the trace file and the working directory before creating the
 * timers, because the callbacks write traces and rely on relative config paths. The running total
 * of forwarded alerts is kept here, while the queue of open alerts lives in the adapter.
 */
using System;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;
using System.IO;
using NagiosService.Properties;

namespace NagiosService
{
    class NagiosService : ServiceBase
    {
        /// <summary>
        /// Timer periods and due time in milliseconds; the resend period is also used as a timer
        /// period in OnStart.
        /// </summary>
        private int pollingIntervalAlerts = 10000;
        private int heartBeatMS = 300000;
        private int startupDelayMS = 30 * 1000;
        private int resendAlertsMS = 5 * 60 * 1000; // every five minutes we resend all the open issues.

        private System.Threading.Timer chkAlertsTimer;
        private System.Threading.Timer chkHeartbeatTimer;
        private System.Threading.Timer chkResendTimer;
        
        private TraceSwitch _DebugLevel = new TraceSwitch("DebugLevel", "The Output level of tracing");

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Total of alerts forwarded since start; it is only increased by checkEvents and is
        /// reported by the heartbeat.
        /// </summary>
        private int alertCounter=0;

        /// <summary>
        /// One adapter is shared by all timer callbacks, so its connection, connector and resend
        /// queue persist across ticks.
        /// </summary>
        SCOMAdapter scom = new SCOMAdapter();

        /// <summary>
        /// Public Constructor for WindowsService.
        /// </summary>
        public NagiosService()
        {
            this.InitializeComponent();
        }


        void resendQueue (Object data)
        {
            scom.resendQueue();
            // Event id 990 marks resend entries in the event log, and 997 marks heartbeat entries.
            this.EventLog.WriteEntry("Nagios-SCOMConnector resent alerts: " + scom.getResendQueueSize(), EventLogEntryType.Information, 990);
        }

        void heartBeat(Object data)
        {
            this.EventLog.WriteEntry("Nagios-SCOMConnector is still alive. Overall alerts received: " + alertCounter + ", Resend queue: " + scom.getResendQueueSize(),
                EventLogEntryType.Information, 997);
            // The first heartbeat fires 5 ms after start, long before the first poll, so this call
            // normally opens the connection and fetches the connector.
            scom.reopenConnector();
        }

        void checkEvents(Object data)
        {
            // openConnection returns true only when it had to create a new connection, so the
            // connector is fetched again only after a fresh connect; otherwise the existing one is
            // reused.
            if (scom.openConnection())
            {
                scom.openConnector();
                this.EventLog.WriteEntry("OpsMgr Connection opened.", EventLogEntryType.Information);
            }

            int alertsReceived = scom.checkEvents();
            // checkEvents returns the count of alerts forwarded without error, and 0 when the
            // connector is unavailable or fetching failed.
            if (alertsReceived > 0)
            {
                alertCounter += alertsReceived;
            }
        }

        void initalizeLogging()
        {
            // Builds the data folder under the all-users profile; CreateDirectory does nothing
            // when a folder already exists.
            string pdir = Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), @"Application Data\example\nagiosConnector");

            Directory.CreateDirectory(pdir);
            Directory.CreateDirectory(Path.Combine(pdir, "logs"));

            string logFile = Path.Combine(pdir, @"logs\tracelog.txt");

            // AutoFlush writes each trace line straight to the file, so the log stays complete if
            // the process stops abruptly.
            Trace.AutoFlush = true;
            Trace.Listeners.Add(new TextWriterTraceListener(logFile, "NagiosTraceListener"));

            Trace.WriteLineIf(_DebugLevel.TraceInfo,
                String.Format("{0}: Application (Version: {1}) startup.", DateTime.Now, Assembly.GetExecutingAssembly().GetName().Version));

        }

        protected override void OnStart(string[] args)
        {
            // Logging is set up first so that the traces written later in OnStart and in the timer
            // callbacks reach the file.
            initalizeLogging();

            EventLog.WriteEntry("Starting Nagios Connector with parameters: " + NagiosAdapter.getConfig(), EventLogEntryType.Information);

            // set the directory of the executable as default dir for relative paths configured
            // e.g. config-file for ncsa
            String exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            System.IO.Directory.SetCurrentDirectory(exePath);
            Trace.WriteLineIf(_DebugLevel.TraceInfo, String.Format("{0}: Setting the working directory {1} to the path to the exe {2}.", 
                DateTime.Now, System.IO.Directory.GetCurrentDirectory(), exePath));

            // get corresponding scom alerts and send them to nagios
            TimerCallback chkEventsTask = new TimerCallback(checkEvents);
            // The arguments are callback, state, due time and period. The poll first runs 30 s
            // after start and then every 10 s. The heartbeat runs after 5 ms and then every 5 min.
            // The resend runs after 10 s and then every 5 min.
            chkAlertsTimer = new System.Threading.Timer(chkEventsTask, null, startupDelayMS, pollingIntervalAlerts);

            TimerCallback heartBeatTask = new TimerCallback(heartBeat);
            chkHeartbeatTimer = new System.Threading.Timer(heartBeatTask, null, 5, heartBeatMS);

            TimerCallback resendTask = new TimerCallback(resendQueue);
            chkResendTimer = new System.Threading.Timer(resendTask, null, 10000, resendAlertsMS);
        }

        /// <summary>
        /// Dispose of objects that need it here.
        /// </summary>
        /// <param name="disposing">Whether or not disposing is going on.</param>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit Dispose, not during finalization.
            if (disposing)
            {
                //Free other state (managed objects).
                if (components != null)
                {
                    components.Dispose();
                }
            }
            //Call base class's Dispose method:
            base.Dispose(disposing);
        }


        protected override void OnStop()
        {
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new global::System.ComponentModel.Container();
            this.ServiceName = "SCOMAdapterService";
        }
        #endregion
    }
}
