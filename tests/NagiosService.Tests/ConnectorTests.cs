/*
 * Runs Program's InstallConnector and UninstallConnector verbs against the test's standIn folder
 * and checks the connector and subscription rows they leave. It also loads the built
 * NagiosService.exe and drives its installer the way installutil does.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Xunit;

namespace NagiosService
{
    public class ConnectorTests : ConnectorTest
    {
        /// <summary>
        /// The connector ID that the program reports and writes; the fatal-error test in
        /// NagiosTests expects the same ID.
        /// </summary>
        const String id = "038f2550-b6f3-11dd-bbcc-4ef555d89593";

        [Fact]
        public void InstallConnectorSetsUpAndInitializesTheConnector()
        {
            String output = run("InstallConnector");

            Assert.Contains("Created Nagios Connector with ID: " + id, output);
            Assert.Contains("Connector installed.", output);
            // One row with ID, name and True shows the connector was set up and then initialized.
            Assert.Equal(id + "\tNagios Connector\tTrue", standInFile("connectors").Trim());
        }

        [Fact]
        public void UninstallConnectorRemovesTheConnectorAndOnlyItsSubscriptions()
        {
            run("InstallConnector");
            String other = Guid.NewGuid().ToString();
            // Two subscriptions feed this connector and one feeds another, so the check shows
            // uninstall removes both of its own and keeps the other.
            File.WriteAllLines(Path.Combine(standIn, "subscriptions"), new String[] { id, other, id });

            Assert.Contains("Connector removed.", run("UninstallConnector"));
            Assert.Equal(other, standInFile("subscriptions").Trim());
            Assert.Equal("", standInFile("connectors").Trim());
        }

        [Fact]
        public void InstallUtilRunsTheServiceInstaller()
        {
            // as Mono's installutil: each Installer of the exe marked RunInstaller(true) is created, installed and committed
            Installer installer = Assembly.LoadFrom(Path.Combine(exeDir, "NagiosService.exe")).GetTypes()
                .Where(type => type.IsSubclassOf(typeof(Installer)) && TypeDescriptor.GetAttributes(type).OfType<RunInstallerAttribute>().Single().RunInstaller)
                .Select(type => (Installer)Activator.CreateInstance(type)).Single();
            // The same state table goes to Install and Commit, as installers share it between
            // phases.
            Hashtable state = new Hashtable();
            installer.Install(state);
            installer.Commit(state);

            Assert.Equal("NagiosService.NagiosServiceInstaller", installer.GetType().FullName);
            Assert.Equal("NagiosConnector", installer.Installers.OfType<ServiceInstaller>().Single().ServiceName);
        }
    }
}
