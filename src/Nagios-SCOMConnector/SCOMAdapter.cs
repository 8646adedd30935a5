/*
 * Wraps the connector of the local management group. It connects, registers or removes the
 * connector identified by connectorGuid, and on each poll pulls, acknowledges, transforms and
 * forwards new alerts. The lines forwarded for alerts that are not yet closed are kept in
 * itemsSend, keyed by alert id, so resendQueue can send them again. An alert whose resolution
 * state reads 255 is dropped from that table. openConnection must run before any method that uses
 * cfAdmin, and openConnector must run before checkEvents can do any work.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.ConnectorFramework;
using Microsoft.EnterpriseManagement.Monitoring;
using NagiosService.Properties;

namespace NagiosService
{
    class SCOMAdapter
    {
        /// <summary>
        /// Fixed id under which the connector is registered, looked up and removed; installation
        /// and later lookups depend on the same value.
        /// </summary>
        public static Guid connectorGuid = new Guid("{038F2550-B6F3-11DD-BBCC-4EF555D89593}");

        /// <summary>
        /// Maps alert id to the formatted line for alerts that are still open. Only the line from
        /// the first time an id is seen is kept, and later updates for the same id do not replace
        /// it.
        /// </summary>
        Hashtable itemsSend = new Hashtable();

        TraceSwitch _DebugLevel = new TraceSwitch("DebugLevel", "The Output level of tracing");

        MonitoringConnector connector;
        ManagementGroup mg;
        ConnectorFrameworkAdministration cfAdmin;

        public int getResendQueueSize ()
        {
            return itemsSend.Count;
        }

        public void resendQueue ()
        {
            NagiosAdapter nagA = new NagiosAdapter();

            // Copies the values first, so the loop runs over a snapshot instead of the table
            // itself.
            ArrayList resendItems = new ArrayList(itemsSend.Values);
            foreach (string item in resendItems)
            {
                nagA.sendToNagios(item);
            }
        }


        public void reopenConnector ()
        {
            // Clearing mg forces openConnection to build a new connection even if the old one
            // still reports being connected.
            connector = null;
            mg = null;
            openConnection();
            openConnector();
        }

        /// <summary>
        /// Returns true only when a new connection was created, either on the first call or after
        /// the previous one dropped; cfAdmin is refreshed at the same time. While connected, it
        /// returns false and changes nothing.
        /// </summary>
        public Boolean openConnection()
        {
            if (mg == null || !mg.IsConnected)
            {
                mg = new ManagementGroup("localhost");
                Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: Connection to ManagementGroup on localhost opened.", DateTime.Now));

                cfAdmin = mg.GetConnectorFrameworkAdministration();
                return true;
            }
            return false;
        }

        public void openConnector()
        {
            // Needs the cfAdmin set by openConnection; it only looks up a connector that is
            // already registered under connectorGuid.
            connector = cfAdmin.GetMonitoringConnector(connectorGuid);
        }



        public void installConnector ()
        {
            // setup connector on opsmgr

            ConnectorInfo connectorInfo = new ConnectorInfo();
            connectorInfo.Description = "Nagios Connector";
            connectorInfo.DisplayName = "Nagios Connector";
            connectorInfo.Name = "Nagios Connector";

            // register connector on SCOM
            connector = cfAdmin.Setup(connectorInfo, connectorGuid);
            // checkEvents only polls a connector whose Initialized flag is set, so the connector
            // is initialized right after setup.
            connector.Initialize();

            Console.WriteLine("Created {0} with ID: {1}", connector.Name, connector.Id);
        }

        public void uninstallConnector ()
        {
            connector = cfAdmin.GetMonitoringConnector(connectorGuid);

            ReadOnlyCollection<MonitoringConnectorSubscription> subs = cfAdmin.GetConnectorSubscriptions();
            // Subscriptions belonging to this connector are deleted before the connector is
            // uninitialized and cleaned up.
            foreach (MonitoringConnectorSubscription sub in subs)
            {
                if (sub.MonitoringConnectorId == connectorGuid)
                {
                    cfAdmin.DeleteConnectorSubscription(sub);
                }
            }
            connector.Uninitialize();
            cfAdmin.Cleanup(connector);
            Console.WriteLine("Connector removed.");
        }

        public int checkEvents()
        {
            NagiosAdapter nagA = new NagiosAdapter();

            ReadOnlyCollection<ConnectorMonitoringAlert> newAlerts;
            // Starts at 1 and is raised once for each alert forwarded without error, so returning
            // alertCounter-1 gives the success count. Example: of 3 alerts, one throws; the
            // counter ends at 3 and the method returns 2.
            int alertCounter = 1;

            if (connector != null && connector.Initialized)
            {
                try
                {
                    newAlerts = connector.GetMonitoringAlerts();
                    if (newAlerts.Count > 0)
                    {
                        // All fetched alerts are acknowledged in one call, before any of them is
                        // forwarded.
                        connector.AcknowledgeMonitoringAlerts(newAlerts);
                    }

                    foreach (ConnectorMonitoringAlert newAlert in newAlerts)
                    {
                        try
                        {
                            // log the recieved alerts
                            Trace.WriteLineIf(_DebugLevel.TraceVerbose, 
                                String.Format ("{0}: Alert Received: Path: {1}, Name: {2}, Severity: {3}, ResolutionState: {4}", DateTime.Now, newAlert.MonitoringObjectPath, newAlert.Name, newAlert.Severity, newAlert.ResolutionState));

                            NagiosAlert alert = new Transformer().transform(newAlert);
                            String nag = nagA.getNagiosLine(alert);

                            // check if alert is closed, if yes remove it from the list
                            if (newAlert.ResolutionState.ToString().Equals("255"))
                            {
                                // Resolution state 255 counts as closed. The id leaves the resend
                                // queue, but the closing line, which Transformer sets to OK, is
                                // still sent once below.
                                if (itemsSend.Contains(newAlert.Id))
                                {
                                    itemsSend.Remove(newAlert.Id);
                                }
                            }
                            else
                            {
                                if (!itemsSend.Contains(newAlert.Id))
                                {
                                    itemsSend.Add(newAlert.Id, nag);
                                }
                            }

                            // console print
                            Console.WriteLine(nag);

                            nagA.sendToNagios(nag);
                            alertCounter++;
                        }
                        catch (Exception e)
                        {
                            // one alert that fails must not keep the rest of the acknowledged alerts from nagios
                            Trace.WriteLineIf(_DebugLevel.TraceWarning, String.Format("{0}: Error while forwarding alert {1}: {2}.", DateTime.Now, newAlert.Id, e.Message));
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLineIf(_DebugLevel.TraceWarning, String.Format("{0}: Error while getting new alerts from scom: {1}.", DateTime.Now, e.Message));

                    // When fetching or acknowledging fails, the connector is reconnected to the
                    // current management group and the poll returns 0.
                    connector.Reconnect(mg);
                }
            }
            else
            {
                Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: connection to scom is null or not initialized.", DateTime.Now));
            }

            return alertCounter-1;
        }
    }
}
