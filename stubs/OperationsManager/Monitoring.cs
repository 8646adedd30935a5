// Stand-in for the Operations Manager SDK, see ManagementGroup.cs.
using System;
using Microsoft.EnterpriseManagement.Configuration;

namespace Microsoft.EnterpriseManagement.Monitoring
{
    public class MonitoringAlert
    {
        public Guid Id { get; internal set; }
        public String Name { get; internal set; }
        public String Description { get; internal set; }
        public ManagementPackAlertSeverity Severity { get; internal set; }
        /// <summary>
        /// ResolutionState is read-only here; in the SDK callers set it and call Update.
        /// </summary>
        public byte ResolutionState { get; internal set; }
        public String MonitoringObjectPath { get; internal set; }
        public String MonitoringObjectFullName { get; internal set; }
        public String MonitoringObjectName { get; internal set; }
        public String NetbiosComputerName { get; internal set; }
    }
}
