/*
 * Builds the slave code configuration XML that the project tests open, from a fixed table of
 * settings rows. Each row holds CodeDefine, ValueType, Value and FileArea, in that order.
 * WriteConfiguration emits every table row as a Setting element in table order, replacing a row
 * with a caller-supplied one when their CodeDefines match. It then appends raw extra XML and the
 * Files content, writes the text to dir\cfg\SlaveConfigFile.xml and returns that path for the
 * caller to open.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ET9300Utilities.Tests.ProjectTests
{
    /// <summary>
    /// Writes a slave configuration (cfg\SlaveConfigFile.xml) with the settings the project jobs read.
    /// </summary>
    public static class ProjectData
    {
        /// <summary>
        /// CodeDefine, ValueType, Value, FileArea
        /// </summary>
        public static readonly string[][] Settings = new[]
        {
            new[] { "VENDOR_ID", "uint32", "0x00000009", "SLAVE_INFORMATION" },
            new[] { "VENDOR_NAME", "string(32)", "Test Vendor", "SLAVE_INFORMATION" },
            new[] { "PRODUCT_CODE", "uint32", "0x00000123", "SLAVE_INFORMATION" },
            new[] { "REVISION_NUMBER", "uint32", "0x00000001", "SLAVE_INFORMATION" },
            new[] { "SERIAL_NUMBER", "uint32", "0x00000000", "SLAVE_INFORMATION" },
            new[] { "DEVICE_PROFILE_TYPE", "uint32", "0x00001389", "SLAVE_INFORMATION" },
            new[] { "DEVICE_NAME", "string(32)", "TestDevice", "SLAVE_INFORMATION" },
            new[] { "DEVICE_HW_VERSION", "string(8)", "1.0", "SLAVE_INFORMATION" },
            new[] { "DEVICE_SW_VERSION", "string(8)", "1.0", "SLAVE_INFORMATION" },
            new[] { "GROUP_NAME", "string(32)", "TestGroup", "" },
            new[] { "PREOPTIMEOUT", "hex(4)", "0x7D0", "SLAVE_INFORMATION" },
            new[] { "SAFEOP2OPTIMEOUT", "hex(4)", "0x2328", "SLAVE_INFORMATION" },
            new[] { "EXPLICIT_DEVICE_ID", "bool", "0", "" },
            new[] { "BOOTSTRAPMODE_SUPPORTED", "bool", "0", "" },
            new[] { "ESC_CONFIG_DATA", "bytes(28)", "8003006EFF00FF000000", "EEPROM" },
            new[] { "ESC_EEPROM_SIZE", "hex(8)", "0x800", "EEPROM" },
            new[] { "CREATE_EEPROM_CONTENT", "bool", "0", "EEPROM" },
            new[] { "ESC_EEPROM_EMULATION", "bool", "0", "EEPROM" },
            new[] { "ESC_16BIT_ACCESS", "bool", "0", "ESC" },
            new[] { "ESC_32BIT_ACCESS", "bool", "0", "ESC" },
            new[] { "CHECK_SM_PARAM_ALIGNMENT", "bool", "0", "ESC" },
            new[] { "_PIC18", "bool", "0", "HARDWARE" },
            new[] { "TEST_APPLICATION", "bool", "0", "APPLICATION" },
            new[] { "EL9800_APPLICATION", "bool", "0", "APPLICATION" },
            new[] { "CiA402_SAMPLE_APPLICATION", "bool", "0", "APPLICATION" },
            new[] { "SAMPLE_APPLICATION", "bool", "0", "APPLICATION" },
            new[] { "SAMPLE_APPLICATION_INTERFACE", "bool", "0", "APPLICATION" },
            new[] { "APPLICATION_FILE", "string(64)", "", "APPLICATION" },
            new[] { "HW_ACCESS_FILE", "string(64)", "", "HARDWARE" },
            new[] { "MAX_PD_OUTPUT_SIZE", "uint16", "0x0004", "PROCESS_DATA" },
            new[] { "MAX_PD_INPUT_SIZE", "uint16", "0x0004", "PROCESS_DATA" },
            new[] { "DEF_PD_WRITE_ADDRESS", "uint16", "0x1100", "PROCESS_DATA" },
            new[] { "DEF_PD_READ_ADDRESS", "uint16", "0x1400", "PROCESS_DATA" },
            new[] { "MAILBOX_SUPPORTED", "bool", "1", "MAILBOX" },
            new[] { "MIN_MBX_SIZE", "uint16", "0x0022", "MAILBOX" },
            new[] { "DEF_MBX_SIZE", "uint16", "0x0080", "MAILBOX" },
            new[] { "MAX_MBX_SIZE", "uint16", "0x0100", "MAILBOX" },
            new[] { "DEF_MBX_WRITE_ADDRESS", "uint16", "0x1000", "MAILBOX" },
            new[] { "DEF_MBX_READ_ADDRESS", "uint16", "0x1080", "MAILBOX" },
            new[] { "COE_SUPPORTED", "bool", "1", "COE" },
            new[] { "COMPLETE_ACCESS_SUPPORTED", "bool", "1", "COE" },
            new[] { "SEGMENTED_SDO_SUPPORTED", "bool", "1", "COE" },
            new[] { "BACKUP_PARAMETER_SUPPORTED", "bool", "0", "COE" },
            new[] { "DIAGNOSIS_SUPPORTED", "bool", "0", "DIAGNOSIS" },
            new[] { "MAX_DIAG_MSG", "byte", "0x14", "DIAGNOSIS" },
            new[] { "AOE_SUPPORTED", "bool", "0", "AOE" },
            new[] { "EOE_SUPPORTED", "bool", "0", "EOE" },
            new[] { "FOE_SUPPORTED", "bool", "1", "FOE" },
            new[] { "SOE_SUPPORTED", "bool", "0", "SOE" },
            new[] { "VOE_SUPPORTED", "bool", "0", "VOE" },
            new[] { "AL_EVENT_ENABLED", "bool", "1", "SYNCHRONISATION" },
            new[] { "DC_SUPPORTED", "bool", "1", "SYNCHRONISATION" },
            new[] { "MIN_PD_CYCLE_TIME", "uint32", "0x7A120", "SYNCHRONISATION" },
            new[] { "PD_OUTPUT_DELAY_TIME", "uint32", "0x0", "SYNCHRONISATION" },
            new[] { "PD_OUTPUT_CALC_AND_COPY_TIME", "uint32", "0x0", "SYNCHRONISATION" },
            new[] { "PD_INPUT_CALC_AND_COPY_TIME", "uint32", "0x0", "SYNCHRONISATION" },
            new[] { "PD_INPUT_DELAY_TIME", "uint32", "0x0", "SYNCHRONISATION" },
        };

        /// <summary>
        /// Writes dir\cfg\SlaveConfigFile.xml; extra holds further root children (raw XML)
        /// </summary>
        public static string WriteConfiguration(string dir, string files, string extra = "", params string[][] changes)
        {
            // The document is one unindented string with no XML declaration. Values are inserted
            // as they stand, so table values and caller strings must already be valid XML text (no
            // unescaped quote, < or &).
            var sb = new StringBuilder();
            // The project test reads project.Version as "5.13", which matches the SSCVersion
            // attribute written here.
            sb.Append("<SlaveCodeConfigurations ToolVersion=\"0.0.0.0\" SSCVersion=\"5.13\"><Configurations MinSSCVersion=\"5.13\"/><Settings>");
            // Each table row is swapped for the first change whose element 0 equals its
            // CodeDefine, and the first match wins among duplicates. A change naming a CodeDefine
            // absent from the table is ignored, so changes can alter settings but never add them,
            // and output order stays table order. For example, passing new[] { "COE_SUPPORTED",
            // "bool", "0", "COE" } turns that row's Value from "1" to "0". Every change must have
            // at least four elements, because the format call below reads indexes 0 to 3.
            foreach (string[] s in Settings.Select(x => changes.FirstOrDefault(c => c[0] == x[0]) ?? x))
            {
                // Placeholder {0} is used twice, so each setting's inner text is its CodeDefine
                // plus " setting", e.g. "DEVICE_NAME setting". Every setting gets Evaluate and
                // Visible flags set to true.
                sb.AppendFormat("<Setting CodeDefine=\"{0}\" ValueType=\"{1}\" Value=\"{2}\" FileArea=\"{3}\"><Flags Evaluate=\"true\" Visible=\"true\"/>{0} setting</Setting>", s[0], s[1], s[2], s[3]);
            }
            sb.Append("</Settings>");
            // Extra is inserted verbatim between Settings and Files, so it must be complete
            // sibling elements. The default empty string adds nothing.
            sb.Append(extra);
            // Files is raw File element XML, such as the main.c element the project test passes.
            sb.AppendFormat("<Files>{0}</Files></SlaveCodeConfigurations>", files);
            // CreateDirectory succeeds when the folder already exists, so repeated calls on one
            // dir are fine.
            Directory.CreateDirectory(Path.Combine(dir, "cfg"));
            string file = Path.Combine(dir, "cfg", "SlaveConfigFile.xml");
            // WriteAllText replaces any earlier SlaveConfigFile.xml in that folder.
            File.WriteAllText(file, sb.ToString());
            return file;
        }
    }
}
