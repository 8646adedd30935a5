// Stand-in for the Operations Manager SDK (Microsoft.EnterpriseManagement.OperationsManager.dll), which no
// package registry serves and which talks to a management server that can't be had here. It holds only the
// members that the connector calls and keeps the management group's bookkeeping as plain text files in the
// folder named by SCOM_STANDIN_DIR, else in scom-standin beside this assembly. On Windows the real SDK takes its place.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.EnterpriseManagement.ConnectorFramework;

namespace Microsoft.EnterpriseManagement
{
    public class ManagementGroup
    {
        public ManagementGroup(String serverName)
        {
            // In this stub the server name is ignored and no connection is made; the SDK connects
            // to the named management server.
            Directory.CreateDirectory(StandInStore.folder());
        }

        public Boolean IsConnected
        {
            get { return Directory.Exists(StandInStore.folder()); }
        }

        public ConnectorFrameworkAdministration GetConnectorFrameworkAdministration()
        {
            return new ConnectorFrameworkAdministration();
        }
    }

    // the files of the stand-in's folder: one row a line, its columns separated by tabs
    internal static class StandInStore
    {
        internal static String folder()
        {
            String dir = Environment.GetEnvironmentVariable("SCOM_STANDIN_DIR");
            if (String.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Path.GetDirectoryName(typeof(StandInStore).Assembly.Location), "scom-standin");
            }
            return dir;
        }

        internal static List<String[]> read(String name)
        {
            List<String[]> rows = new List<String[]>();
            String file = Path.Combine(folder(), name);
            if (File.Exists(file))
            {
                foreach (String line in File.ReadAllLines(file))
                {
                    if (line.Trim().Length > 0)
                    {
                        rows.Add(line.Split('\t'));
                    }
                }
            }
            return rows;
        }

        internal static void write(String name, List<String[]> rows)
        {
            File.WriteAllLines(Path.Combine(folder(), name), rows.ConvertAll(row => String.Join("\t", row)));
        }
    }
}
