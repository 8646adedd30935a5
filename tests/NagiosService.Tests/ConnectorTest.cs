/*
 * Test base class and nsca fixture. xunit creates one ConnectorTest instance per test, and each
 * gets a fresh temp folder that SCOM_STANDIN_DIR points the management group at. Each test also
 * gets Settings.Default reset to send only to localhost, and Dispose deletes the folder
 * afterwards. Helpers run Program.Main with its console output captured, append alert rows, read
 * the alerts back and poll for expected text. Parallel runs are disabled because the environment
 * variable, Settings.Default and Console.Out are shared by the whole process. Nsca runs a real
 * nsca daemon, and the "nsca" collection shares one of them across its tests.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.ConnectorFramework;
using NagiosService.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NagiosService
{
    // each test gets a management group of its own in the SCOM stand-in, and the settings that send to a local nsca
    public class ConnectorTest : IDisposable
    {
        /// <summary>
        /// CodeBase is a URI, so it is turned into a local path. NagiosService.exe and
        /// send_nsca.cfg are looked up in this folder.
        /// </summary>
        protected static String exeDir = Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath);
        protected String standIn = Path.Combine(Path.GetTempPath(), "scom-standin-" + Guid.NewGuid());

        public ConnectorTest()
        {
            Directory.CreateDirectory(standIn);
            // The management group reads this variable at every file access, so every later call
            // in this process, including Program.Main, uses this test's folder.
            Environment.SetEnvironmentVariable("SCOM_STANDIN_DIR", standIn);
            // Settings.Default is shared and tests change it, so every value a test may change is
            // reset here. With both extra hosts empty, only the primary host is sent to.
            Settings.Default["NagiosHost"] = "localhost";
            Settings.Default["NagiosHost1"] = "";
            Settings.Default["NagiosHost2"] = "";
            Settings.Default["ncsaPath"] = "/usr/sbin/send_nsca";
            Settings.Default["ncsaConfigFile"] = Path.Combine(exeDir, "send_nsca.cfg");
            Settings.Default["processDefinition"] = "";
        }

        public void Dispose()
        {
            Directory.Delete(standIn, true);
        }

        protected String run(String arg)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Main(new String[] { arg });
            }
            finally
            {
                // Restored in finally so a Main that throws still leaves later output going to the
                // real console.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        protected String standInFile(String name)
        {
            return File.ReadAllText(Path.Combine(standIn, name));
        }

        // an alert line of the stand-in: Id, Severity, ResolutionState, path, full name, object name, netbios, name, description
        protected void raise(String id, String severity, String state, String path, String fullName, String name)
        {
            // Object name, netbios name and description are fixed, and the "\n" keeps each
            // appended alert on its own line.
            File.AppendAllText(Path.Combine(standIn, "alerts"),
                String.Join("\t", id, severity, state, path, fullName, "object", "NETBIOS", name, "description") + "\n");
        }

        protected ReadOnlyCollection<ConnectorMonitoringAlert> alerts()
        {
            // Each call sets up one more connector with a random ID, adding a connector row, and
            // returns every alert row in the file.
            return new ManagementGroup("localhost").GetConnectorFrameworkAdministration()
                .Setup(new ConnectorInfo(), Guid.NewGuid()).GetMonitoringAlerts();
        }

        /// <summary>
        /// Polls every 200 ms until the text contains expected or the time is up. On timeout it
        /// returns the last text read, so the caller's assertion shows what did arrive.
        /// </summary>
        internal static String waitFor(Func<String> read, String expected, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            String text = read();
            while (!text.Contains(expected) && watch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(200);
                text = read();
            }
            return text;
        }
    }

    // an nsca daemon on 127.0.0.1 that writes the results it receives into its command file
    public class Nsca : IDisposable
    {
        String dir = Path.Combine(Path.GetTempPath(), "nsca-" + Guid.NewGuid());
        Process daemon;

        /// <summary>
        /// Port 5667 is the NagiosPort that the service log test expects.
        /// </summary>
        public Nsca() : this(5667)
        {
        }

        internal Nsca(int port)
        {
            Directory.CreateDirectory(dir);
            // The command file exists before the daemon starts, so results() can read it before
            // the first result arrives.
            File.WriteAllText(Path.Combine(dir, "nagios.cmd"), "");
            File.WriteAllText(Path.Combine(dir, "nsca.cfg"), String.Format(
                "server_address=127.0.0.1\nserver_port={0}\ncommand_file={1}\nappend_to_file=1\ndecryption_method=1\n",
                port, Path.Combine(dir, "nagios.cmd")));
            // The relative nsca.cfg resolves against WorkingDirectory. The -f and --single options
            // keep the daemon as this one process, so Kill in Dispose stops it.
            daemon = Process.Start(new ProcessStartInfo("nsca", "-f -c nsca.cfg --single") { WorkingDirectory = dir, UseShellExecute = false });

            // The loop waits until the daemon accepts connections, sleeping 100 ms between tries.
            // From the 51st failure (tries 50) the filter no longer matches, so the
            // SocketException escapes the constructor after about 5 s.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void clear()
        {
            File.WriteAllText(Path.Combine(dir, "nagios.cmd"), "");
        }

        // the check results received, without their time stamps
        public String results()
        {
            // For each line this keeps what follows "] ", so "[123]
            // PROCESS_SERVICE_CHECK_RESULT;web01;…" becomes
            // "PROCESS_SERVICE_CHECK_RESULT;web01;…".
            return String.Join("\n", File.ReadAllLines(Path.Combine(dir, "nagios.cmd")).Select(line => line.Substring(line.IndexOf(']') + 2)));
        }

        public String waitFor(String expected)
        {
            return ConnectorTest.waitFor(results, expected, 10);
        }

        public void Dispose()
        {
            // The daemon is stopped and waited for before its folder is deleted.
            daemon.Kill();
            daemon.WaitForExit();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// xunit creates one Nsca for all classes in the "nsca" collection, passes it to their
    /// constructors and disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("nsca")]
    public class NscaCollection : ICollectionFixture<Nsca>
    {
    }
}
