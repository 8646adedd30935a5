/*
 * Checks how Transformer.transform turns one alert into a NagiosAlert. Each case writes a single
 * alert row into the test's own standIn folder and reads it back with alerts(), so alerts()[0] is
 * always that row. The theory checks the state chosen from severity and resolution state, and the
 * host taken from the path. The fact checks the rewrites from a process definition file.
 */
using System;
using System.IO;
using NagiosService.Properties;
using Xunit;

namespace NagiosService
{
    public class AlertTests : ConnectorTest
    {
        /// <summary>
        /// From the cases: Error gives 2, Warning 1, Information 0, and the undefined severity "3"
        /// gives 3. The host is the path's part before "\" or ";", lowercased. An empty path, and
        /// the agent watchers group path, give the full name instead. Resolution state 255 gives
        /// state 0 with text "Alles OK!" even for an Error alert.
        /// </summary>
        [Theory]
        [InlineData("Error", "0", @"WEB01.Example.com\IIS", "web01.example.com", 2, "Site down")]
        [InlineData("Warning", "0", "DB01.Example.com;SQL", "db01.example.com", 1, "Site down")]
        [InlineData("Information", "0", "", "Full.Name", 0, "Site down")]
        [InlineData("3", "0", @"Microsoft.SystemCenter.AgentWatchersGroup\Agent", "Full.Name", 3, "Site down")]
        [InlineData("Error", "255", @"WEB01\IIS", "web01", 0, "Alles OK!")]
        public void TransformMapsSeverityHostAndClosedAlerts(String severity, String state, String path, String host, int nagiosState, String text)
        {
            raise(Guid.NewGuid().ToString(), severity, state, path, "Full.Name", "Site down");

            NagiosAlert alert = new Transformer().transform(alerts()[0]);

            Assert.Equal(new Object[] { host, "p_scom", nagiosState, text }, new Object[] { alert.Host, alert.Service, alert.State, alert.Text });
        }

        [Fact]
        public void ProcessDefinitionRewritesMatchingAlertsLaterInstructionsWinning()
        {
            // As expected below: netbios matches "NETBIOS" from raise, so the host becomes the
            // lowered full name. "Low Disk" contains DISK ignoring case, so the service becomes
            // "DISK". The IIS rule sets state 3, but the later severity rule overrides it with 1.
            // The "equals low disk" and "contains iis" rules are case-sensitive and miss "Low
            // Disk" and "web01\IIS", so the text stays.
            String definition = Path.Combine(standIn, "process.xml");
            File.WriteAllText(definition, @"<definition>
  <instruction><input field=""netbios"" compare=""equals"">NETBIOS</input><output field=""host"" case=""lower"">$fullname</output></instruction>
  <instruction><input field=""name"" compare=""containsIgnoreCase"">DISK</input><output field=""service"" case=""upper"">disk</output></instruction>
  <instruction><input field=""path"" compare=""contains"">IIS</input><output field=""state"">3</output></instruction>
  <instruction><input field=""severity"" compare=""equalsIgnoreCase"">error</input><output field=""state"">1</output></instruction>
  <instruction><input field=""name"" compare=""equals"">low disk</input><output field=""text"">case differs</output></instruction>
  <instruction><input field=""path"" compare=""contains"">iis</input><output field=""text"">case differs</output></instruction>
</definition>");
            raise(Guid.NewGuid().ToString(), "Error", "0", @"web01\IIS", "WEB01.Example.com", "Low Disk");
            // Transformed before the definition is set, so it gives the defaults for the same row.
            NagiosAlert plain = new Transformer().transform(alerts()[0]);

            // The setting changes between the two transforms, and a fresh Transformer is built
            // after it; the two results differ only by the definition.
            Settings.Default["processDefinition"] = definition;
            NagiosAlert alert = new Transformer().transform(alerts()[0]);

            Assert.Equal(new Object[] { "web01", "p_scom", 2, "Low Disk" }, new Object[] { plain.Host, plain.Service, plain.State, plain.Text });
            Assert.Equal(new Object[] { "web01.example.com", "DISK", 1, "Low Disk" }, new Object[] { alert.Host, alert.Service, alert.State, alert.Text });
        }
    }
}
