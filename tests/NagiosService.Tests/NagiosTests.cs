/*
 * Sends through a real nsca daemon and checks the results it records. The daemon comes from the
 * "nsca" collection fixture, and the constructor empties its command file so each test sees only
 * its own results. One test drives SCOMAdapter's polling, acknowledgement and resend queue, and
 * another sends to a second daemon on port 5668. Two tests start the built service under
 * mono-service and read its Mono event log files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NagiosService.Properties;
using Xunit;

namespace NagiosService
{
    [Collection("nsca")]
    public class NagiosTests : ConnectorTest
    {
        Nsca nsca;

        public NagiosTests(Nsca nsca)
        {
            this.nsca = nsca;
            nsca.clear();
        }

        [Fact]
        public void CheckEventsForwardsNewAlertsAndResendsTheOpenOnes()
        {
            // The connector must be installed before openConnector, and both alerts are raised
            // before the first poll.
            run("InstallConnector");
            String web = Guid.NewGuid().ToString();
            raise(web, "Error", "0", @"WEB01.example.com\IIS", "WEB01.example.com", "Site down");
            raise(Guid.NewGuid().ToString(), "Warning", "0", "DB01;SQL", "DB01", "Slow queries");
            SCOMAdapter scom = new SCOMAdapter();
            scom.openConnection();
            scom.openConnector();

            // checkEvents returns how many alerts it forwarded.
            Assert.Equal(2, scom.checkEvents());
            // The wait is for the second result. Both lines arrive in the order raised, with hosts
            // lowered and cut at "\" or ";".
            String results = nsca.waitFor("db01;p_scom;1;Slow queries");
            Assert.Equal("PROCESS_SERVICE_CHECK_RESULT;web01.example.com;p_scom;2;Site down\nPROCESS_SERVICE_CHECK_RESULT;db01;p_scom;1;Slow queries", results);
            // Forwarded alerts are acknowledged, so a second poll finds none. Both alerts stay in
            // the resend queue while open.
            Assert.Equal(0, scom.checkEvents());
            Assert.Equal(2, scom.getResendQueueSize());

            // The same ID with resolution state 255 closes the web alert. It is sent as state 0
            // "Alles OK!" and leaves the queue, so only db01 remains.
            raise(web, "Error", "255", @"WEB01.example.com\IIS", "WEB01.example.com", "Site down");
            Assert.Equal(1, scom.checkEvents());
            Assert.Contains("web01.example.com;p_scom;0;Alles OK!", nsca.waitFor("Alles OK!"));
            Assert.Equal(1, scom.getResendQueueSize());

            nsca.clear();
            scom.resendQueue();
            // After clearing, the resend sends only the one still-open alert.
            Assert.Equal("PROCESS_SERVICE_CHECK_RESULT;db01;p_scom;1;Slow queries", nsca.waitFor("Slow queries"));

            // an alert that fails to transform keeps the others of its batch neither from nagios nor from the queue
            String definition = Path.Combine(standIn, "process.xml");
            // The output state "critical" is not a number, so transforming "Disk full" fails.
            File.WriteAllText(definition, @"<definition><instruction><input field=""name"" compare=""equals"">Disk full</input><output field=""state"">critical</output></instruction></definition>");
            Settings.Default["processDefinition"] = definition;
            raise(Guid.NewGuid().ToString(), "Error", "0", @"WEB01\IIS", "WEB01", "Disk full");
            raise(Guid.NewGuid().ToString(), "Warning", "0", "APP01;Java", "APP01", "Heap low");
            // Only "Heap low" counts. The queue holds db01 plus app01, without the alert that
            // failed.
            Assert.Equal(1, scom.checkEvents());
            Assert.Contains("PROCESS_SERVICE_CHECK_RESULT;app01;p_scom;1;Heap low", nsca.waitFor("Heap low"));
            Assert.Equal(2, scom.getResendQueueSize());
        }

        [Fact]
        public void SendToNagiosSendsToEachConfiguredServer()
        {
            // The second daemon is disposed at the end of the using. The extra host settings are
            // reset by the base constructor of the next test.
            using (Nsca second = new Nsca(5668))
            {
                Settings.Default["NagiosHost1"] = "127.0.0.1";
                Settings.Default["NagiosPort1"] = 5668;
                NagiosAdapter nagios = new NagiosAdapter();
                // The primary target is localhost:5667 from the fixture and NagiosHost1 is the
                // second daemon, so both must receive the same result.
                nagios.sendToNagios(nagios.getNagiosLine(new NagiosAlert { Host = "web01", Service = "p_scom", State = 1, Text = "Disk full" }));

                Assert.Equal("PROCESS_SERVICE_CHECK_RESULT;web01;p_scom;1;Disk full", nsca.waitFor("Disk full"));
                Assert.Equal("PROCESS_SERVICE_CHECK_RESULT;web01;p_scom;1;Disk full", second.waitFor("Disk full"));

                nagios.sendToNagios(nagios.getNagiosLine(new NagiosAlert { Host = "web01", Service = "p_scom", State = 2, Text = "Disk full\ton C:\nsee the event log" }));
                Assert.Contains("PROCESS_SERVICE_CHECK_RESULT;web01;p_scom;2;Disk full on C: see the event log", nsca.waitFor("event log"));
            }
        }

        /// <summary>
        /// The service inherits this process's environment, including SCOM_STANDIN_DIR, so it uses
        /// the test's folder. ALLUSERSPROFILE places its Application Data folder and trace log
        /// under standIn. MONO_EVENTLOG_TYPE local:path makes Mono's EventLog write entries as
        /// files in eventLog. The lock file under standIn keeps each run separate.
        /// </summary>
        Process startService(String eventLog)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(standIn, "lock") + " NagiosService.exe");
            start.WorkingDirectory = exeDir;
            start.UseShellExecute = false;
            start.EnvironmentVariables["ALLUSERSPROFILE"] = standIn;
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLog;
            return Process.Start(start);
        }

        static String entries(String eventLog)
        {
            // Returns all .log files from any subfolder, joined; if the service never wrote an
            // entry, the folder does not exist and this returns "".
            return Directory.Exists(eventLog) ? String.Join("\n", Directory.GetFiles(eventLog, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText)) : "";
        }

        [Fact]
        public void ServiceLogsItsStartAndHeartbeatAndForwardsAlerts()
        {
            run("InstallConnector");
            raise(Guid.NewGuid().ToString(), "Error", "0", @"WEB01\IIS", "WEB01", "Service stopped");
            String eventLog = Path.Combine(standIn, "eventlog");
            using (Process service = startService(eventLog))
            {
                try
                {
                    // The wait is up to 60 s for the service to start, poll and send. The service
                    // is killed in finally so it does not outlive a failed assertion.
                    Assert.Equal("PROCESS_SERVICE_CHECK_RESULT;web01;p_scom;2;Service stopped", waitFor(nsca.results, "Service stopped", 60));
                }
                finally
                {
                    service.Kill();
                }
            }
            // The log is read only after the service was killed.
            String log = entries(eventLog);
            Assert.Contains("Starting Nagios Connector with parameters: NagiosHost: localhost:5667", log);
            Assert.Contains("Nagios-SCOMConnector is still alive. Overall alerts received: 0, Resend queue: 0", log);
            Assert.Contains("Nagios-SCOMConnector resent alerts: 0", log);
            Assert.True(File.Exists(Path.Combine(standIn, @"Application Data\example\nagiosConnector", @"logs\tracelog.txt")));
        }

        [Fact]
        public void ServiceWithoutConnectorLogsTheFatalError()
        {
            // No connector is installed, so the service should stop on its own within 30 s. It
            // should log the error message that GetMonitoringConnector throws for the unknown ID.
            String eventLog = Path.Combine(standIn, "eventlog");
            using (Process service = startService(eventLog))
            {
                Assert.True(service.WaitForExit(30000));
            }
            Assert.Contains("Fatal Error: No connector with ID 038f2550-b6f3-11dd-bbcc-4ef555d89593 is set up", entries(eventLog));
        }
    }
}
