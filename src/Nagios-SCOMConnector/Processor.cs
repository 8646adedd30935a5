/*
 * Applies optional, file-based rewrite rules to an outgoing alert. process reloads the XML file
 * named by the processDefinition setting on every call and walks each instruction element in
 * document order. It tests the instruction's input element against one field of the incoming alert
 * and, on a match, writes the output element's text into one field of the outgoing alert. Every
 * matching instruction is applied in turn, so a later match overwrites what an earlier one wrote
 * to the same field. An output text starting with "$" is first replaced by the named alert field.
 */
using System;
using System.Xml;
using Microsoft.EnterpriseManagement.ConnectorFramework;
using NagiosService.Properties;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Monitoring;
using System.Diagnostics;

namespace NagiosService
{
    class Processor
    {

        private TraceSwitch _DebugLevel = new TraceSwitch("DebugLevel", "The Output level of tracing");

        /// <summary>
        /// Returns null when the setting is null or whitespace, which makes process return without
        /// changes. Otherwise it loads the file, and a missing or malformed file throws out of
        /// process.
        /// </summary>
        private XmlDocument getDefinition ()
        {
            // check if setting is empty, return null
            if (Settings.Default.processDefinition == null || 
                Settings.Default.processDefinition.Trim().Length == 0)
            {
                Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: Processor: No processing definition set.", DateTime.Now));
                return null;
            }

            XmlDocument doc = new XmlDocument();
            // With a null resolver, external DTDs or entities referenced by the file are not
            // fetched.
            doc.XmlResolver = null;
            // The file is loaded on each call, so edits take effect at the next alert without
            // restarting the service.
            doc.Load(Settings.Default.processDefinition);

            Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: Processor: Processing definition {1} loaded.", 
                DateTime.Now, Settings.Default.processDefinition));

            return doc;
        }

        /// <summary>
        /// Maps a rule field key to the matching alert property as a string. It returns null both
        /// for an unknown key and for a property that is itself null, so callers cannot tell the
        /// two apart. Keys are case-sensitive: "netbios" works, "NetBIOS" does not.
        /// </summary>
        private String getSCOMField (String field, ConnectorMonitoringAlert inputAlert)
        {
            String value = null;

            switch (field)
            {
                case "path":
                    value = inputAlert.MonitoringObjectPath;
                    break;
                case "netbios":
                    value = inputAlert.NetbiosComputerName;
                    break;
                case "fullname":
                    value = inputAlert.MonitoringObjectFullName;
                    break;
                case "severity":
                    // Severity and ResolutionState are compared through their ToString forms.
                    value = inputAlert.Severity.ToString();
                    break;
                case "state":
                    value = inputAlert.ResolutionState.ToString();
                    break;
                case "name":
                    value = inputAlert.Name;
                    break;
                case "description":
                    value = inputAlert.Description;
                    break;
                case "alertid":
                    value = inputAlert.Id.ToString();
                    break;
                default:
                    return null;
            }

            return value;
        }

        private bool checkInput(XmlNode input, ConnectorMonitoringAlert inputAlert)
        {
            String value = "";
            // The field and compare attributes are read unconditionally; the trace arguments are
            // evaluated even when tracing is off. An input element lacking either attribute
            // therefore throws NullReferenceException.
            Trace.WriteLineIf(_DebugLevel.TraceVerbose,
                String.Format("{0}: Processor: checkInput: field: {1}, compare: {2}, value: {3}", 
                    DateTime.Now, input.Attributes.GetNamedItem("field").Value, input.Attributes.GetNamedItem("compare").Value, input.InnerText));

            // first get the value
            value = getSCOMField(input.Attributes.GetNamedItem("field").Value, inputAlert);

            // something wrong with field configured, return false
            if (value == null)
            {
                Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: Processor: value is null. cannot compare.", DateTime.Now));
                return false;
            }

            // compare value with the inputvalue from definition
            String compValue = input.InnerText;

            // Example: field="netbios", compare="containsIgnoreCase" and text "web" match an alert
            // from WEB01, because both sides are lowercased. An unrecognised compare mode falls
            // through to false.
            switch (input.Attributes.GetNamedItem("compare").Value)
            {
                case "contains":
                    return value.Contains(compValue);
                case "containsIgnoreCase":
                    return value.ToLower().Contains(compValue.ToLower());
                case "equals":
                    return value.Equals(compValue);
                case "equalsIgnoreCase":
                    return value.ToLower().Equals(compValue.ToLower());
            }

            return false;
        }

        private void manipulateOutput(XmlNode output, ref NagiosAlert outputAlert)
        {
            // The text may already have been replaced by process when it started with "$".
            String value = output.InnerText;

            Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: Processor: manipulateOutput: {1}", DateTime.Now, output.OuterXml));

            // The optional case attribute is matched regardless of its own case; an unknown value
            // only logs a warning and leaves the text unchanged.
            if (output.Attributes.GetNamedItem("case") != null)
            {
                Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: Processor: manipulateOutput: changing case: {1}", 
                    DateTime.Now, output.Attributes.GetNamedItem("case").Value));
                switch (output.Attributes.GetNamedItem("case").Value.ToLower())
                {
                    case "lower":
                        value = value.ToLower();
                        break;
                    case "upper":
                        value = value.ToUpper();
                        break;
                    default:
                        Trace.WriteLineIf(_DebugLevel.TraceWarning, String.Format("{0}: Processor: manipulateOutput: unknown case: {1}", 
                            DateTime.Now, output.Attributes.GetNamedItem("case").Value));
                        break;
                }
            }


            // A missing field attribute throws NullReferenceException here, while an unknown field
            // only logs a warning.
            switch (output.Attributes.GetNamedItem("field").Value)
            {
                case "text":
                    outputAlert.Text = value;
                    break;
                case "host":
                    outputAlert.Host = value;
                    break;
                case "service":
                    outputAlert.Service = value;
                    break;
                case "state":
                    // The text must be an integer: "2" sets ERROR, while non-numeric text makes
                    // int.Parse throw FormatException out of process.
                    outputAlert.State = int.Parse(value);
                    break;
                default:
                    Trace.WriteLineIf(_DebugLevel.TraceWarning, String.Format("{0}: Processor: manipulateOutput: unknown field: {1}", 
                        DateTime.Now, output.Attributes.GetNamedItem("field").Value));
                    break;
            }
        }

        public void process(ConnectorMonitoringAlert inputAlert, ref NagiosAlert outputAlert)
        {
            XmlDocument doc = getDefinition();

            if (doc == null)
            {
                return;
            }

            // for each instruction compare the input-value with the scom alert value.
            // if are matching then manipulate the nagios-alert output
            // if there are more instructions the last one is selected
            XmlNode input, output;
            // GetElementsByTagName finds instruction elements at any depth, in document order.
            foreach (XmlNode instr in doc.GetElementsByTagName("instruction"))
            {
                // Both nodes are reset for each instruction, so one lacking input or output is
                // skipped instead of reusing the previous instruction's nodes.
                input = null;
                output = null;

                // get definition
                foreach (XmlNode childNode in instr.ChildNodes)
                {
                    // Later children overwrite earlier ones, so when an instruction has several
                    // input or output elements only the last of each counts.
                    if (childNode.Name.Equals("input"))
                    {
                        input = childNode;
                    }
                    if (childNode.Name.Equals("output"))
                    {
                        output = childNode;
                    }
                }

                // Because && short-circuits, checkInput runs only when both elements exist.
                if (input != null && output != null && checkInput(input, inputAlert))
                {

                    // check if an variable has to be fetched from the scom alert and replace the value.
                    if (output.InnerText.StartsWith("$"))
                    {
                        // Example: "$netbios" becomes the alert's NetBIOS name. The replacement is
                        // written into the in-memory document, which is discarded because the next
                        // call reloads the file.
                        String fieldValue = this.getSCOMField (output.InnerText.Substring(1), inputAlert);
                        if (fieldValue != null)
                        {
                            Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: Processor: process replaces target value with {1}.", DateTime.Now, fieldValue));

                            output.InnerText = fieldValue;
                        }
                        else
                        {
                            // When the key is unknown or the field is null, the literal "$..."
                            // text stays and is written to the output field as it is.
                            Trace.WriteLineIf(_DebugLevel.TraceVerbose, String.Format("{0}: Processor: process found variable but couldn't replace it: {1}.", DateTime.Now, output.InnerText));
                        }
                    }
                    manipulateOutput(output, ref outputAlert);
                }
            }
        }
    }
}
