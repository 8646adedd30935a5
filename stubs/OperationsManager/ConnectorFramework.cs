// Stand-in for the Operations Manager SDK, see ManagementGroup.cs. Its folder holds:
// connectors: one line a connector set up: id, name, whether it is initialized;
// subscriptions: one line a subscription: the id of the connector that it feeds;
// alerts: one line an alert raised for the connectors, not yet acknowledged: Id, Severity, ResolutionState,
// MonitoringObjectPath, MonitoringObjectFullName, MonitoringObjectName, NetbiosComputerName, Name, Description.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Monitoring;

namespace Microsoft.EnterpriseManagement.ConnectorFramework
{
    public class ConnectorInfo
    {
        public String Name { get; set; }
        public String DisplayName { get; set; }
        public String Description { get; set; }
    }

    public class MonitoringConnectorSubscription
    {
        public Guid MonitoringConnectorId { get; internal set; }
    }

    public class ConnectorMonitoringAlert : MonitoringAlert
    {
        internal String[] row;
    }

    public class ConnectorFrameworkAdministration
    {
        public MonitoringConnector Setup(ConnectorInfo connectorInfo, Guid connectorId)
        {
            MonitoringConnector connector = new MonitoringConnector(connectorId, connectorInfo.Name);
            connector.save(false);
            return connector;
        }

        public MonitoringConnector GetMonitoringConnector(Guid connectorId)
        {
            foreach (String[] row in StandInStore.read("connectors"))
            {
                if (new Guid(row[0]) == connectorId)
                {
                    MonitoringConnector connector = new MonitoringConnector(connectorId, row[1]);
                    connector.Initialized = Boolean.Parse(row[2]);
                    return connector;
                }
            }
            throw new ArgumentException("No connector with ID " + connectorId + " is set up in the management group.");
        }

        public ReadOnlyCollection<MonitoringConnectorSubscription> GetConnectorSubscriptions()
        {
            List<MonitoringConnectorSubscription> subs = new List<MonitoringConnectorSubscription>();
            foreach (String[] row in StandInStore.read("subscriptions"))
            {
                MonitoringConnectorSubscription sub = new MonitoringConnectorSubscription();
                sub.MonitoringConnectorId = new Guid(row[0]);
                subs.Add(sub);
            }
            return subs.AsReadOnly();
        }

        public void DeleteConnectorSubscription(MonitoringConnectorSubscription subscription)
        {
            List<String[]> rows = StandInStore.read("subscriptions");
            rows.RemoveAt(rows.FindIndex(row => new Guid(row[0]) == subscription.MonitoringConnectorId));
            StandInStore.write("subscriptions", rows);
        }

        public void Cleanup(MonitoringConnector connector)
        {
            List<String[]> rows = StandInStore.read("connectors");
            rows.RemoveAll(row => new Guid(row[0]) == connector.Id);
            StandInStore.write("connectors", rows);
        }
    }

    public class MonitoringConnector : MonitoringBase
    {
        internal MonitoringConnector(Guid id, String name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; private set; }
        public String Name { get; private set; }
        public Boolean Initialized { get; internal set; }

        internal void save(Boolean initialized)
        {
            Initialized = initialized;
            List<String[]> rows = StandInStore.read("connectors");
            rows.RemoveAll(row => new Guid(row[0]) == Id);
            rows.Add(new String[] { Id.ToString(), Name, initialized.ToString() });
            StandInStore.write("connectors", rows);
        }

        public void Initialize()
        {
            save(true);
        }

        public void Uninitialize()
        {
            save(false);
        }

        /// <summary>
        /// Every connector gets all rows of the one alerts file, whatever its subscriptions,
        /// whereas the SDK returns only the alerts that are forwarded to that connector.
        /// </summary>
        public ReadOnlyCollection<ConnectorMonitoringAlert> GetMonitoringAlerts()
        {
            List<ConnectorMonitoringAlert> alerts = new List<ConnectorMonitoringAlert>();
            foreach (String[] row in StandInStore.read("alerts"))
            {
                ConnectorMonitoringAlert alert = new ConnectorMonitoringAlert();
                alert.row = row;
                alert.Id = new Guid(row[0]);
                alert.Severity = (ManagementPackAlertSeverity)Enum.Parse(typeof(ManagementPackAlertSeverity), row[1]);
                alert.ResolutionState = Byte.Parse(row[2]);
                alert.MonitoringObjectPath = row[3];
                alert.MonitoringObjectFullName = row[4];
                alert.MonitoringObjectName = row[5];
                alert.NetbiosComputerName = row[6];
                alert.Name = row[7];
                alert.Description = row[8];
                alerts.Add(alert);
            }
            return alerts.AsReadOnly();
        }

        public void AcknowledgeMonitoringAlerts(IList<ConnectorMonitoringAlert> alerts)
        {
            List<String[]> rows = StandInStore.read("alerts");
            foreach (ConnectorMonitoringAlert alert in alerts)
            {
                rows.Remove(rows.Find(row => row.SequenceEqual(alert.row)));
            }
            StandInStore.write("alerts", rows);
        }
    }
}
