/*
 * Converts one management-group alert into a NagiosAlert. The service name comes from settings,
 * the state from the alert severity, the text from the alert name and the host from the monitoring
 * object path. A closed alert becomes an OK result with the configured OK message. The Processor
 * rules run last, so they can override any of these fields.
 */
using System;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Monitoring;
using NagiosService.Properties;
using Microsoft.EnterpriseManagement.ConnectorFramework;

namespace NagiosService
{
    class Transformer
    {
        public NagiosAlert transform(ConnectorMonitoringAlert alert)
        {
            NagiosAlert nAlert = new NagiosAlert();
            nAlert.Service = Settings.Default.NagiosSCOMService;

            String host = alert.MonitoringObjectPath;
            nAlert.Text = alert.Name;

            nAlert.State = NagiosAlert.OK;

            // Error maps to 2, Warning to 1 and Information to 0; any other severity maps to 3
            // (UNKNOWN).
            switch (alert.Severity)
            {
                case ManagementPackAlertSeverity.Error:
                    nAlert.State = NagiosAlert.ERROR;
                    break;
                case ManagementPackAlertSeverity.Warning:
                    nAlert.State = NagiosAlert.WARNING;
                    break;
                case ManagementPackAlertSeverity.Information:
                    nAlert.State = NagiosAlert.OK;
                    break;
                default:
                    nAlert.State = NagiosAlert.UNKNOWN;
                    break;
            }

            Console.WriteLine("ObjectFullName: " + alert.MonitoringObjectFullName);
            Console.WriteLine("ObjectPath: " + alert.MonitoringObjectPath);
            Console.WriteLine("ObjectName: " + alert.MonitoringObjectName);
            Console.WriteLine("ResolutionState: " + alert.ResolutionState);

            if (host == null)
            {
                host = "";
            }

            // try to guess the hostname in fqdn format
            if (host.Contains(@"\"))
            {
                // Keeps the part before the first backslash, lowercased. Example:
                // "Web01.example.local\Default" gives "web01.example.local". A ";" separator is
                // handled the same way, but only when there is no backslash.
                host = host.Split(new char[] { '\\' })[0].ToLower();
            }
            else if (host.Contains(";"))
            {
                host = host.Split(new char[] { ';' })[0].ToLower();
            }

            // use fullname instead of path, if path empty or AgentWatchersGroup (mscom)
            if (host.Equals("") || (host.Equals("microsoft.systemcenter.agentwatchersgroup")))
            {
                // The comparison is case-sensitive, so the watchers-group name matches only in
                // lowercase, which the split branches produce. The full name is used unchanged and
                // may itself be null.
                host = alert.MonitoringObjectFullName;
            }

            nAlert.Host = host;

            // check if alert is closed, if yes set state of alert to OK.
            if (alert.ResolutionState.ToString().Equals("255"))
            {
                Console.WriteLine("Alert closed: " + alert.ResolutionState.ToString());
                // Closing overrides the severity-based state, and the configured OK message
                // replaces the alert name.
                nAlert.State = NagiosAlert.OK;
                nAlert.Text = Settings.Default.NagiosOKMessage;
            }

            new Processor().process(alert, ref nAlert);

            return nAlert;
        }

    }
}
