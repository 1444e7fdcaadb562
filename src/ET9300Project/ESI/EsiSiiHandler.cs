/*
 * Builds the EEPROM image (SII) of a device from an ESI XML file and can write that image out as a
 * C header. GetDeviceDescriptions loads the XML and pairs each Device node with the file's Vendor
 * node. GetEEPROMContent takes one of those pairs and fills a fixed 128-byte header: configuration
 * data with its CRC-8, identity, mailbox layout, protocols and size. It then appends the Strings,
 * General, FMMU and SyncManager categories and an end marker. CreateSscEepromHeader writes such a
 * byte array as a C array padded with 0xFF. The helpers address the header by 16-bit word index
 * and use BitConverter's byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ET9300Utilities.ET9300Project.ESI
{
    /// <summary>
    /// A device of an ESI file with its vendor
    /// </summary>
    public class DeviceDescription
    {
        /// <summary>
        /// Every description built from the same file refers to that file's one Vendor node.
        /// </summary>
        internal XmlNode Vendor { get; set; }

        internal XmlNode Device { get; set; }
    }

    /// <summary>
    /// Creates the slave information interface (SII, the EEPROM content) of an ESI device: the ESC
    /// configuration data, the identity, the mailbox settings and the categories Strings, General, FMMU
    /// and SyncManager.
    /// </summary>
    public static class EsiSiiHandler
    {
        /// <summary>
        /// Category type codes that AddCategory writes as the first word of each category header.
        /// CategoryEnd closes the category list.
        /// </summary>
        private const ushort CategoryStrings = 10;
        private const ushort CategoryGeneral = 30;
        private const ushort CategoryFmmu = 40;
        private const ushort CategorySyncManager = 41;
        private const ushort CategoryEnd = 0xFFFF;

        /// <summary>
        /// The devices of the ESI file
        /// </summary>
        public static List<DeviceDescription> GetDeviceDescriptions(string esiFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(esiFile);
            XmlNode vendor = doc.SelectSingleNode("/EtherCATInfo/Vendor");
            return doc.SelectNodes("/EtherCATInfo/Descriptions/Devices/Device").Cast<XmlNode>()
                .Select(x => new DeviceDescription() { Vendor = vendor, Device = x }).ToList();
        }

        /// <summary>
        /// The SII of the device. An emulated EEPROM holds the same content; the flag is kept for the callers.
        /// </summary>
        public static byte[] GetEEPROMContent(DeviceDescription device, bool eepromEmulation)
        {
            // Only the description and its Device node must be non-null. Vendor is read with ?.,
            // so a missing vendor is accepted here.
            if (device?.Device == null)
                throw new ArgumentNullException("device");
            XmlNode dev = device.Device;
            // 64 words of fixed header; the categories start right after it, at byte 128 (word
            // 0x40).
            byte[] sii = new byte[128];

            // words 0-6: ESC configuration data, word 7: its checksum
            byte[] config = HexBytes(dev.SelectSingleNode("Eeprom/ConfigData")?.InnerText);
            // At most 14 bytes (words 0-6) are taken and shorter data leaves zeros. The CRC covers
            // all 14 bytes and goes into the low byte of word 7; byte 15 stays 0.
            Array.Copy(config, sii, Math.Min(config.Length, 14));
            sii[14] = Crc8(sii, 14);

            // Word 8 is byte offset 0x10. Each value fills two words: vendor id 0x08-0x09, product
            // code 0x0A-0x0B, revision 0x0C-0x0D. Words 0x0E-0x0F stay zero.
            SetUInt32(sii, 0x08, EsiGenerator.GetUint32(device.Vendor?.SelectSingleNode("Id")?.InnerText));
            SetUInt32(sii, 0x0A, EsiGenerator.GetUint32(dev.SelectSingleNode("Type/@ProductCode")?.Value));
            SetUInt32(sii, 0x0C, EsiGenerator.GetUint32(dev.SelectSingleNode("Type/@RevisionNo")?.Value));

            // words 0x14-0x17: bootstrap mailbox (write offset, size, read offset, size)
            byte[] bootstrap = HexBytes(dev.SelectSingleNode("Eeprom/BootStrap")?.InnerText);
            // Word 0x14 is byte 0x28; up to 8 bytes, i.e. four words, are copied.
            Array.Copy(bootstrap, 0, sii, 0x28, Math.Min(bootstrap.Length, 8));

            // words 0x18-0x1B: standard mailbox, word 0x1C: mailbox protocols
            XmlNodeList sms = dev.SelectNodes("Sm");
            // Mailbox sync managers are found by element text, and the first match wins. The words
            // are written only when both exist; otherwise they stay zero.
            XmlNode mbxOut = sms.Cast<XmlNode>().FirstOrDefault(x => x.InnerText == "MBoxOut");
            XmlNode mbxIn = sms.Cast<XmlNode>().FirstOrDefault(x => x.InnerText == "MBoxIn");
            if (mbxOut != null && mbxIn != null)
            {
                SetUInt16(sii, 0x18, (ushort)EsiGenerator.GetUint32(mbxOut.Attributes["StartAddress"]?.Value));
                SetUInt16(sii, 0x19, (ushort)EsiGenerator.GetUint32(mbxOut.Attributes["DefaultSize"]?.Value));
                SetUInt16(sii, 0x1A, (ushort)EsiGenerator.GetUint32(mbxIn.Attributes["StartAddress"]?.Value));
                SetUInt16(sii, 0x1B, (ushort)EsiGenerator.GetUint32(mbxIn.Attributes["DefaultSize"]?.Value));
            }
            ushort protocols = 0;
            string[] names = { "AoE", "EoE", "CoE", "FoE", "SoE", "VoE" };
            // Bit i marks names[i] as present. Example: CoE and FoE give bits 2 and 3, so 0x0C.
            for (int i = 0; i < names.Length; i++)
            {
                if (dev.SelectSingleNode("Mailbox/" + names[i]) != null)
                    protocols |= (ushort)(1 << i);
            }
            SetUInt16(sii, 0x1C, protocols);

            // word 0x3E: EEPROM size in KBit - 1, word 0x3F: version
            uint byteSize = EsiGenerator.GetUint32(dev.SelectSingleNode("Eeprom/ByteSize")?.InnerText);
            // Integer arithmetic: ByteSize 2048 gives 2048*8/1024-1 = 15, and 256 gives 1. Sizes
            // below 128 bytes write 0.
            SetUInt16(sii, 0x3E, (ushort)(byteSize >= 128 ? byteSize * 8 / 1024 - 1 : 0));
            SetUInt16(sii, 0x3F, 1);

            // Categories are appended behind a copy of the header.
            List<byte> content = new List<byte>(sii);

            // strings: 1 group type, 2 device type, 3 device name
            List<string> strings = new List<string> { dev.SelectSingleNode("GroupType")?.InnerText ?? string.Empty,
                dev.SelectSingleNode("Type")?.InnerText ?? string.Empty, dev.SelectSingleNode("Name")?.InnerText ?? string.Empty };
            // Count byte, then length-prefixed ASCII strings, each cut to 255 characters so its
            // length fits one byte. The list order makes these string indexes 1-3, which the
            // General category refers to.
            List<byte> data = new List<byte> { (byte)strings.Count };
            foreach (string s in strings)
            {
                byte[] ascii = Encoding.ASCII.GetBytes(s.Length > 255 ? s.Substring(0, 255) : s);
                data.Add((byte)ascii.Length);
                data.AddRange(ascii);
            }
            AddCategory(content, CategoryStrings, data);

            // general: group, image, order and name string index, CoE details, FoE/EoE channels
            data = new List<byte>(new byte[32]);
            // Bytes 0, 2 and 3 hold string indexes 1, 2 and 3. Byte 1 stays 0, so no image string
            // is given.
            data[0] = 1;
            data[2] = 2;
            data[3] = 3;
            XmlNode coe = dev.SelectSingleNode("Mailbox/CoE");
            if (coe != null)
            {
                // Bit 0 is set whenever a CoE element exists; attributes add 0x02, 0x04, 0x08 and
                // 0x20, and 0x10 is never set. Example: SdoInfo and CompleteAccess true give 0x23.
                byte details = 0x01;
                details |= EsiGenerator.GetBool(coe.Attributes["SdoInfo"]?.Value) ? (byte)0x02 : (byte)0;
                details |= EsiGenerator.GetBool(coe.Attributes["PdoAssign"]?.Value) ? (byte)0x04 : (byte)0;
                details |= EsiGenerator.GetBool(coe.Attributes["PdoConfig"]?.Value) ? (byte)0x08 : (byte)0;
                details |= EsiGenerator.GetBool(coe.Attributes["CompleteAccess"]?.Value) ? (byte)0x20 : (byte)0;
                data[5] = details;
            }
            // Bytes 6 and 7 are 1 when the FoE or EoE element exists, else 0.
            data[6] = dev.SelectSingleNode("Mailbox/FoE") != null ? (byte)1 : (byte)0;
            data[7] = dev.SelectSingleNode("Mailbox/EoE") != null ? (byte)1 : (byte)0;
            AddCategory(content, CategoryGeneral, data);

            // FMMU usage: 1 outputs, 2 inputs, 3 mailbox state
            data = dev.SelectNodes("Fmmu").Cast<XmlNode>()
                .Select(x => x.InnerText == "Outputs" ? (byte)1 : x.InnerText == "Inputs" ? (byte)2 : x.InnerText == "MBoxState" ? (byte)3 : (byte)0).ToList();
            // One byte per Fmmu element, 0 for unknown text. With no Fmmu elements the category is
            // left out; an odd count is padded by AddCategory.
            if (data.Count > 0)
                AddCategory(content, CategoryFmmu, data);

            // SyncManagers: start address, length, control byte, status, enable, type
            data = new List<byte>();
            // Eight bytes per Sm in document order, so four words each. The status byte is always
            // 0. Type 1-4 comes from the element text and unknown text gives 0.
            foreach (XmlNode sm in sms)
            {
                data.AddRange(BitConverter.GetBytes((ushort)EsiGenerator.GetUint32(sm.Attributes["StartAddress"]?.Value)));
                data.AddRange(BitConverter.GetBytes((ushort)EsiGenerator.GetUint32(sm.Attributes["DefaultSize"]?.Value)));
                data.Add((byte)EsiGenerator.GetUint32(sm.Attributes["ControlByte"]?.Value));
                data.Add(0);
                data.Add((byte)EsiGenerator.GetUint32(sm.Attributes["Enable"]?.Value));
                data.Add((byte)(sm.InnerText == "MBoxOut" ? 1 : sm.InnerText == "MBoxIn" ? 2 : sm.InnerText == "Outputs" ? 3 : sm.InnerText == "Inputs" ? 4 : 0));
            }
            // Left out when the device has no Sm elements.
            if (data.Count > 0)
                AddCategory(content, CategorySyncManager, data);

            // A category type of 0xFFFF marks the end of the list.
            content.AddRange(BitConverter.GetBytes(CategoryEnd));
            return content.ToArray();
        }

        /// <summary>
        /// Writes the EEPROM content as C array (filled with 0xFF up to the EEPROM size)
        /// </summary>
        public static void CreateSscEepromHeader(byte[] data, string file, int eepromSize, string comment)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            // Only content that fits is accepted; the rest of the array is filled with 0xFF.
            if (eepromSize < data.Length)
                throw new ArgumentException(string.Format("The EEPROM content ({0} bytes) exceeds the EEPROM size ({1} bytes)", data.Length, eepromSize));
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(comment))
                sb.AppendLine(comment);
            sb.AppendLine("#ifndef _EEPROM_H_");
            sb.AppendLine("#define _EEPROM_H_");
            sb.AppendLine();
            sb.AppendFormat("#define ESC_EEPROM_DATA_SIZE {0}", eepromSize).AppendLine();
            sb.AppendLine("UINT8 aEepromData[ESC_EEPROM_DATA_SIZE] = {");
            // Sixteen values per output line, with a comma after every value except the last.
            for (int i = 0; i < eepromSize; i++)
            {
                sb.AppendFormat("0x{0:X2}", i < data.Length ? data[i] : 0xFF);
                if (i < eepromSize - 1)
                    sb.Append(i % 16 == 15 ? "," + Environment.NewLine : ", ");
            }
            sb.AppendLine("};");
            sb.AppendLine();
            sb.AppendLine("#endif //_EEPROM_H_");
            // A given comment goes verbatim before the include guard; the whole text is saved as
            // ASCII.
            File.WriteAllText(file, sb.ToString(), Encoding.ASCII);
        }

        private static void AddCategory(List<byte> content, ushort type, List<byte> data)
        {
            // The length field counts 16-bit words, so odd data gets a zero pad byte. Example: 7
            // bytes become 8 with length 4. The caller's list itself is extended.
            if (data.Count % 2 > 0)
                data.Add(0);
            content.AddRange(BitConverter.GetBytes(type));
            content.AddRange(BitConverter.GetBytes((ushort)(data.Count / 2)));
            content.AddRange(data);
        }

        /// <summary>
        /// CRC-8 (polynomial x^8 + x^2 + x + 1, start value 0xFF) of the configuration data
        /// </summary>
        private static byte Crc8(byte[] data, int length)
        {
            // MSB-first bitwise CRC using the low polynomial bits 0x07, with no final XOR.
            byte crc = 0xFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
            }
            return crc;
        }

        private static byte[] HexBytes(string hex)
        {
            // Expects two hex digits per byte with no separators. An odd trailing digit is
            // ignored, and null or empty input gives an empty array. Non-hex characters make
            // Convert.ToByte throw.
            hex = (hex ?? string.Empty).Trim();
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        private static void SetUInt16(byte[] sii, int word, ushort value)
        {
            // The word index times two is the byte offset: word 0x1C is byte 0x38.
            Array.Copy(BitConverter.GetBytes(value), 0, sii, word * 2, 2);
        }

        private static void SetUInt32(byte[] sii, int word, uint value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, sii, word * 2, 4);
        }
    }
}
