/*
 * Turns alerts into check-result lines for send_nsca and pipes each line into that program, once
 * per configured Nagios server. The host, port, program path and config file all come from
 * Settings.Default and are read at each call. The line is built in getNagiosLine and then handed
 * to sendToNagios. sendToNagios always sends to the primary server, then to the second and third
 * servers only when their host setting is non-empty. Each send starts its own send_nsca process
 * and waits for it to exit, so a call returns only after every configured server has been tried.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using NagiosService.Properties;

namespace NagiosService
{
    class NagiosAdapter
    {
        /// <summary>
        /// The switch level comes from the application configuration; only at Verbose is the
        /// per-send line below written.
        /// </summary>
        TraceSwitch _DebugLevel = new TraceSwitch("DebugLevel", "The Output level of tracing");

        /// <summary>
        /// The tests show the service logging this at start, after "Starting Nagios Connector with
        /// parameters: ".
        /// </summary>
        public static String getConfig()
        {
            return String.Format("NagiosHost: {0}:{1}, NagiosHost1: {2}:{3}, NagiosHost2: {4}:{5}, ncsaPath: {6}, ncsaConfigFile: {7}",
                Settings.Default.NagiosHost, Settings.Default.NagiosPort,
                Settings.Default.NagiosHost1, Settings.Default.NagiosPort1,
                Settings.Default.NagiosHost2, Settings.Default.NagiosPort2,
                Settings.Default.ncsaPath, Settings.Default.ncsaConfigFile);
        }

        // service check result as send_nsca reads it: host, service, state and text separated by tabs
        public String getNagiosLine(NagiosAlert alert)
        {
            // The trailing "\n" ends the one result. For Host "web01", Service "p_scom", State 1,
            // Text "Disk full" this gives "web01\tp_scom\t1\tDisk full\n", which nsca records as
            // "PROCESS_SERVICE_CHECK_RESULT;web01;p_scom;1;Disk full".
            return String.Format("{0}\t{1}\t{2}\t{3}\n", getNagiosField(alert.Host), getNagiosField(alert.Service), alert.State, getNagiosField(alert.Text));
        }

        // a tab, line break or ETB inside a field would split the line into other fields or results
        private static String getNagiosField(String value)
        {
            // A null field becomes empty, and "Disk full\ton C:\nsee the event log" becomes "Disk
            // full on C: see the event log".
            return Regex.Replace(value ?? "", "[\t\r\n\x17]", " ");
        }

        public void sendToNagios(String line)
        {
            sendToNagios(line, Settings.Default.NagiosHost, Settings.Default.NagiosPort);

            // The port settings of the second and third servers are ignored while their host
            // setting is empty.
            if (Settings.Default.NagiosHost1.Length > 0)
            {
                sendToNagios(line, Settings.Default.NagiosHost1, Settings.Default.NagiosPort1);
            }
            if (Settings.Default.NagiosHost2.Length > 0)
            {
                sendToNagios(line, Settings.Default.NagiosHost2, Settings.Default.NagiosPort2);
            }
        }

        private void sendToNagios(String line, String host, int port)
        {
            Process ncsa = new Process();
            ncsa.StartInfo.FileName = Settings.Default.ncsaPath;
            ncsa.StartInfo.Arguments = String.Format("-H {0} -p {1} -c {2}", host, port, Settings.Default.ncsaConfigFile);
            // Redirecting standard input requires UseShellExecute to be false.
            ncsa.StartInfo.UseShellExecute = false;
            ncsa.StartInfo.RedirectStandardInput = true;
            ncsa.Start();

            try
            {
                ncsa.StandardInput.Write(line);
                // Closing the stream gives send_nsca end of input; without it, send_nsca would
                // keep waiting for more lines and WaitForExit would not return.
                ncsa.StandardInput.Close();
            }
            catch (IOException)
            {
                // send_nsca ended before it read the line, e.g. as the server is down: its exit code is traced below
            }
            // ExitCode can only be read once the process has exited. A failed send is not retried
            // here; it shows only in the trace.
            ncsa.WaitForExit();

            // TrimEnd drops the line's trailing "\n" so the trace entry stays on one line.
            Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: {1} {2} exited with {3} for: {4}",
                DateTime.Now, ncsa.StartInfo.FileName, ncsa.StartInfo.Arguments, ncsa.ExitCode, line.TrimEnd()));
        }
    }
}
