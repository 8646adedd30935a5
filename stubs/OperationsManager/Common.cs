// Stand-in for the Operations Manager SDK, see ManagementGroup.cs.
using System;

namespace Microsoft.EnterpriseManagement.Common
{
    public abstract class MonitoringBase
    {
        // the stand-in's objects hold no connection: they read the management group's folder at each call
        public void Reconnect(ManagementGroup managementGroup)
        {
        }
    }
}
