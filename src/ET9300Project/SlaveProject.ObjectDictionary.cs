/*
 * Builds the CoE object dictionary of a slave project as a new ObjectInfoCollection, taking its
 * switches, sizes and identity values from SlaveSettings. GetObjectDictionary first refuses
 * projects whose Version parses to 4.42 or lower. It then adds the general objects 0x1000 to
 * 0x1018 and the optional objects gated by backup, controller, diagnosis and process-data
 * settings. Next it adds at most one application block, picked by the first matching setting in a
 * fixed order, or otherwise the objects of Application. Last, it renumbers the PDO assignment
 * objects when mailboxes are off and merges _AdditionalObjects where their index is still free, so
 * the order of these stages decides which definition wins for a shared index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ET9300Utilities.ApplicationHandler;

namespace ET9300Utilities.ET9300Project
{
    /// <summary>
    /// Class representing an ET9300 project
    /// </summary>
    public partial class SlaveProject : AdminInstanceCheck, IDisposable
    {
        /// <summary>
        /// Gets the object dictionary on the specified project
        /// </summary>
        /// <returns>The object dictionary as a collection of objects</returns>
        public ET9300Utilities.ApplicationHandler.ObjectInfoCollection GetObjectDictionary()
        {
            // tempVersion only receives the parsed project version. When Version does not parse,
            // TryParse returns false and the method carries on as if the version were supported,
            // instead of throwing.
            Version tempVersion;
            // System.Version compares component by component, so each part counts as a number:
            // "4.42" and "4.10" throw, "4.43" and "5.0" pass, and "4.5" throws because its minor
            // part 5 is below 42. "4.42.1" passes, since a version with a build part compares
            // greater than the same major.minor without one.
            if (System.Version.TryParse(Version, out tempVersion) && (tempVersion <= System.Version.Parse("4.42")))
            {
                // The exception is raised before any setting is read or any object is created, so
                // the caller gets no partial dictionary.
                throw new NotSupportedException(string.Format("Project.GetObjectDictionary is not supported " +
                                                              "by the current project based on SSC {0}, update the project.", this.Version));
            }

            // Later Contains(index) checks in the Application branch and for _AdditionalObjects
            // test against what is already in here. The order of the blocks below therefore
            // decides which definition is kept when two sources offer the same index.
            ObjectInfoCollection collection = new ObjectInfoCollection();

            // The device-type setting is read as one 32-bit number and split in two: the low 16
            // bits become DeviceProfile and the high 16 bits ModuleProfile. For a setting of
            // 0x12345678 this gives DeviceProfile 0x5678 and ModuleProfile 0x1234.
            // Convert.ToUInt32 throws if the formatted value cannot be converted to an unsigned
            // 32-bit number.
            uint defaultProfileid = Convert.ToUInt32(SlaveSettings[SettingNames.DeviceProfile0x1000].FormattedValue);
            collection.DeviceProfile = (ushort)(defaultProfileid & 0xFFFF);
            // Both profile values set here stay in the result unless the Application branch runs,
            // which overwrites them with the application dictionary's own values near the end of
            // the method.
            collection.ModuleProfile = (ushort)((defaultProfileid >> 16) & 0xFFFF);

            // The index increments are defaulted only for this one device-profile value: 0x10 for
            // objects and 0x1 for PDO mapping objects. The zero checks keep any nonzero value the
            // fresh collection already carries, so a constructor default is not overwritten. In
            // the Application branch both increments are replaced later anyway.
            if (collection.DeviceProfile == 0x1389)
            {
                if (collection.ObjectIndexIncrement == 0)
                {
                    collection.ObjectIndexIncrement = 0x10;
                }
                if (collection.PdoMappingObjectIndexIncrement == 0)
                {
                    collection.PdoMappingObjectIndexIncrement = 0x1;
                }
            }

            // obj, entry and datatype are shared scratch variables for all blocks below. Each
            // block shown assigns a new ObjectInfo before filling it. A block that skipped the new
            // would change the object the previous block already added to the collection.
            ObjectInfo obj = null;
            EntryInfo entry = null;
            string datatype = string.Empty;

            #region General Mandatory objects
            #region 0x1000.0, Device type
            // The default is the swapped value as eight hex digits, as for the identity entries under 0x1018.
            collection.Add(new ObjectInfo(0x1000, "Device type", "UINT32", EntryFlags.RO,
                BaseDataTypeHandler.uintSwap(Convert.ToUInt32(SlaveSettings[SettingNames.DeviceProfile0x1000].FormattedValue)).ToString("X8")));
            #endregion

            #region 0x1001.0, Error register
            // Objects built with the parameterless constructor get Index, ReqObjectCode and Name
            // set by hand. EntryInfo(obj) binds the entry to its owner, and AddEntry files it
            // under the object before the object itself goes into the collection.
            obj = new ObjectInfo();
            entry = new EntryInfo(obj);

            obj.Index = 0x1001;
            obj.ReqObjectCode = ObjectCode.Variable;
            obj.Name = "Error register";

            // A Variable object keeps its single value in subindex 0. The type string is turned
            // into both a data type id and a bit length by BaseDataTypeHandler, so changing
            // datatype keeps the two fields in step.
            entry.Subindex = 0;
            datatype = "UINT8";
            entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
            entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
            // Defaults are written as hex digits, two per byte. Here that is one zero byte for the
            // UINT8 error register, which is read-only.
            entry.DefaultData = "00";
            entry.Flags = EntryFlags.RO;

            obj.AddEntry(entry);
            collection.Add(obj);
            #endregion

            #region 0x1008.0, Manufacturer Device Name
            obj = new ObjectInfo();
            entry = new EntryInfo(obj);

            obj.Index = 0x1008;
            obj.ReqObjectCode = ObjectCode.Variable;  // shall be const, but this could bring up issues in other manufacturers tools...
            obj.Name = "Device name";

            // The name object is a Variable with its value in subindex 0 and read-only access,
            // like the version objects that follow.
            entry.Subindex = 0;
            // The string type is sized to the setting's current length, so a device name "ABC"
            // yields STRING(3), and the bit length follows from that type. The as string cast
            // gives null for a non-string value and the Length access then throws
            // NullReferenceException, so the DeviceName setting has to hold a string.
            datatype = string.Format("STRING({0})", (SlaveSettings[SettingNames.DeviceName].FormattedValue as string).Length);
            entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
            entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
            // GetAsciiString turns the same setting into the default data, so the declared length
            // and the stored bytes both come from one setting value.
            entry.DefaultData = BaseDataTypeHandler.GetAsciiString(SlaveSettings[SettingNames.DeviceName].FormattedValue as string);
            entry.Flags = EntryFlags.RO;

            obj.AddEntry(entry);
            collection.Add(obj);
            #endregion

            #region 0x1009.0, Manufacturer Hardware version
            obj = new ObjectInfo();
            entry = new EntryInfo(obj);

            obj.Index = 0x1009;
            obj.ReqObjectCode = ObjectCode.Variable;  // shall be const, but this could bring up issues in other manufacturers tools...
            obj.Name = "Manufacturer Hardware version";

            entry.Subindex = 0;
            // The hardware version uses the same pattern as the device name: a STRING(length) type
            // and an ASCII default, both from the HardwareVersion setting, which must also hold a
            // string.
            datatype = string.Format("STRING({0})", (SlaveSettings[SettingNames.HardwareVersion].FormattedValue as string).Length);
            entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
            entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
            entry.DefaultData = BaseDataTypeHandler.GetAsciiString(SlaveSettings[SettingNames.HardwareVersion].FormattedValue as string);
            entry.Flags = EntryFlags.RO;

            obj.AddEntry(entry);
            collection.Add(obj);
            #endregion

            #region 0x100A.0, Manufacturer Software version
            obj = new ObjectInfo();
            entry = new EntryInfo(obj);

            obj.Index = 0x100A;
            obj.ReqObjectCode = ObjectCode.Variable;  // shall be const, but this could bring up issues in other manufacturers tools...
            obj.Name = "Manufacturer Software version";

            entry.Subindex = 0;
            // The software version repeats that pattern with the SoftwareVersion setting, so all
            // three string objects change size with their setting text.
            datatype = string.Format("STRING({0})", (SlaveSettings[SettingNames.SoftwareVersion].FormattedValue as string).Length);
            entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
            entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
            entry.DefaultData = BaseDataTypeHandler.GetAsciiString(SlaveSettings[SettingNames.SoftwareVersion].FormattedValue as string);
            entry.Flags = EntryFlags.RO;

            obj.AddEntry(entry);
            collection.Add(obj);
            #endregion

            #region 0x1C00.0, Sync manager type
            // Sync manager type is an Array whose subindices are numbered one after another by SI.
            // Which groups are present decides on which subindex each value lands.
            obj = new ObjectInfo(0x1C00, "Sync manager type", ObjectCode.Array);

            // sub1
            byte SI = 1;
            // With mailbox support the first two subindices get 01 and 02. Without it the
            // process-data values move up: mailbox off and process data on gives subindex 1 = 03
            // and subindex 2 = 04.
            if (Convert.ToBoolean(SlaveSettings[SettingNames.MailboxSupported].FormattedValue))
            {
                obj.Entries.Add(new EntryInfo(obj, SI, null, "UINT8", EntryFlags.RO, "01"));
                SI++;
                obj.Entries.Add(new EntryInfo(obj, SI, null, "UINT8", EntryFlags.RO, "02"));
                SI++;
            }
            // Input or output process data alone is enough to add both 03 and 04. Convert.ToUInt32
            // throws here for a size that cannot be converted or is negative.
            if ((Convert.ToUInt32(SlaveSettings[SettingNames.MaxPdInSize].FormattedValue) > 0) ||
                (Convert.ToUInt32(SlaveSettings[SettingNames.MaxPdOutSize].FormattedValue) > 0))
            {
                obj.Entries.Add(new EntryInfo(obj, SI, null, "UINT8", EntryFlags.RO, "03"));
                SI++;
                // SI is not incremented after the last entry because nothing reads it again.
                obj.Entries.Add(new EntryInfo(obj, SI, null, "UINT8", EntryFlags.RO, "04"));
            }

            // With neither mailbox nor process data the object has no entries and is left out of
            // the dictionary entirely, rather than added empty.
            if (obj.Entries.NumEntries > 0)
            {
                collection.Add(obj);
            }
            #endregion

            #region 0x1018.0, Identity Object
            // The identity record gets subindices 1 to 4 only, each a read-only UINT32 built
            // property by property with the same steps.
            obj = new ObjectInfo();
            obj.Index = 0x1018;
            obj.ReqObjectCode = ObjectCode.Record;
            obj.Name = "Identity Object";

            // sub1
            entry = new EntryInfo(obj);
            entry.Name = "Vendor ID";
            entry.Subindex = 1;
            datatype = "UINT32";
            entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
            entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
            // The setting goes through uintSwap, then ToString("X") padded to eight digits. For a
            // uint this gives the same text as ToString("X8"): a result of 0x2A becomes
            // "0000002A". Convert.ToUInt32 throws if the VendorID setting cannot be converted.
            entry.DefaultData = BaseDataTypeHandler.uintSwap(Convert.ToUInt32(SlaveSettings[SettingNames.VendorID].FormattedValue)).ToString("X").PadLeft(8, '0');
            entry.Flags = EntryFlags.RO;
            obj.AddEntry(entry);

            // sub2
            entry = new EntryInfo(obj);
            entry.Name = "Product Code";
            entry.Subindex = 2;
            datatype = "UINT32";
            entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
            entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
            // The product code uses the same conversion from the ProductCode setting.
            entry.DefaultData = BaseDataTypeHandler.uintSwap(Convert.ToUInt32(SlaveSettings[SettingNames.ProductCode].FormattedValue)).ToString("X").PadLeft(8, '0');
            entry.Flags = EntryFlags.RO;
            obj.AddEntry(entry);

            // sub3
            entry = new EntryInfo(obj);
            entry.Name = "Revision Number";
            entry.Subindex = 3;
            datatype = "UINT32";
            entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
            entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
            // The revision number uses the same conversion from the RevisionNumber setting.
            entry.DefaultData = BaseDataTypeHandler.uintSwap(Convert.ToUInt32(SlaveSettings[SettingNames.RevisionNumber].FormattedValue)).ToString("X").PadLeft(8, '0');
            entry.Flags = EntryFlags.RO;
            obj.AddEntry(entry);

            // sub4
            entry = new EntryInfo(obj);
            entry.Name = "Serial number";
            entry.Subindex = 4;
            datatype = "UINT32";
            entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
            entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
            // The serial number uses the same conversion from the SerialNumber setting.
            entry.DefaultData = BaseDataTypeHandler.uintSwap(Convert.ToUInt32(SlaveSettings[SettingNames.SerialNumber].FormattedValue)).ToString("X").PadLeft(8, '0');
            entry.Flags = EntryFlags.RO;
            obj.AddEntry(entry);

            // The identity object is added in every configuration, unlike most objects after it.
            collection.Add(obj);
            #endregion
            #endregion

            #region Optional ESC Features
            #region 0x1010, Store parameters
            // 0x1010, 0x1011 and 0x10F0 are added together only when backup is supported. The
            // region markers inside the if do not change this grouping, since regions have no
            // effect on compilation.
            if (Convert.ToBoolean(SlaveSettings[SettingNames.BackupSupported].FormattedValue))
            {
                obj = new ObjectInfo();

                obj.Index = 0x1010;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "Store parameters";

                // sub1
                entry = new EntryInfo(obj);

                // Store parameters gets only subindex 1, a read-write UINT32 with no DefaultData
                // assigned.
                entry.Subindex = 0x01;
                datatype = "UINT32";
                entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
                entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
                entry.Flags = EntryFlags.RW;

                obj.AddEntry(entry);
                collection.Add(obj);
                #endregion

                #region 0x1011, Restore default parameters
                // Restore default parameters repeats the shape of 0x1010: an Array with one
                // read-write UINT32 at subindex 1 and no default.
                obj = new ObjectInfo();

                obj.Index = 0x1011;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "Restore default parameters";

                entry = new EntryInfo(obj);
                entry.Subindex = 0x1;
                datatype = "UINT32";
                entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
                entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
                entry.Flags = EntryFlags.RW;

                obj.AddEntry(entry);
                collection.Add(obj);
                #endregion

                #region 0x10F0, Backup parameter handling
                // This form takes index, name and object code in the constructor, and each entry
                // below is built in one call from subindex, name, type, flags and default, instead
                // of property by property.
                obj = new ObjectInfo(0x10F0, "Backup parameter handling", ObjectCode.Record);
                obj.AddEntry(new EntryInfo(obj, 0x01, "Checksum", "UINT32", EntryFlags.RO, "00000000"));
                // Backup Parameter Changed is the only entry of this object that is writable,
                // TxPDO-mappable and flagged for backup. The checksum at subindex 1 is read-only.
                obj.AddEntry(new EntryInfo(obj, 0x02, "Backup Parameter Changed", "BOOL", EntryFlags.RW | EntryFlags.TXPDO | EntryFlags.Backup, "00"));

                collection.Add(obj);
                #endregion
            }

            #region 0x10F1, Error settings
            // Error settings are left out when the PIC18 controller setting is true and added in
            // every other configuration. Convert.ToBoolean accepts a bool or a "True"/"False"
            // string here.
            if (!Convert.ToBoolean(SlaveSettings[SettingNames.PIC18uController].FormattedValue))
            {
                obj = new ObjectInfo();

                obj.Index = 0x10F1;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "Error Settings";

                entry = new EntryInfo(obj);
                entry.Name = "Local Error Reaction";

                entry.Subindex = 0x01;
                datatype = "UINT32";
                entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
                entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
                // The four-byte Local Error Reaction is read-only. The two-byte Sync Error Counter
                // Limit below is writable, and their defaults use eight and four hex digits to
                // match UINT32 and UINT16.
                entry.DefaultData = "01000000";
                entry.Flags = EntryFlags.RO;
                obj.AddEntry(entry);

                entry = new EntryInfo(obj);
                entry.Name = "Sync Error Counter Limit";

                entry.Subindex = 0x02;
                datatype = "UINT16";
                entry.DataTypeId = BaseDataTypeHandler.GetDataTypeID(datatype);
                entry.Bitlength = BaseDataTypeHandler.GetBitLength(datatype);
                entry.DefaultData = "0400";
                entry.Flags = EntryFlags.RW;
                obj.AddEntry(entry);

                collection.Add(obj);
            }
            #endregion

            #region 0x10F3, diag history
            // The direct (bool) and (byte) casts unbox FormattedValue, so the settings must hold
            // exactly a boxed bool or byte. A string or an int there throws InvalidCastException,
            // unlike the Convert calls used for other settings.
            if ((bool)SlaveSettings[SettingNames.DiagnosisSupported].FormattedValue)
            {
                obj = new ObjectInfo();
                obj.Index = 0x10F3;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "Diagnosis History";

                // ToString("X") on the byte has no minimum width, so a maximum of 10 messages is
                // written as "A" and 32 as "20".
                obj.AddEntry(new EntryInfo(obj, 1, "Maximum Messages", "UINT8", EntryFlags.RO, ((byte)SlaveSettings[SettingNames.MaxDiagMessages].FormattedValue).ToString("X")));
                obj.AddEntry(new EntryInfo(obj, 2, "Newest Message", "UINT8", EntryFlags.RO, "00"));
                obj.AddEntry(new EntryInfo(obj, 3, "Newest Acknowledged Message", "UINT8", EntryFlags.RW, "00"));
                // New Messages Available is the only diagnosis entry that can be mapped to a
                // TxPDO. Newest Acknowledged Message and Flags are the writable ones.
                obj.AddEntry(new EntryInfo(obj, 4, "New Messages Available", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                obj.AddEntry(new EntryInfo(obj, 5, "Flags", "UINT16", EntryFlags.RW, "0000"));
                collection.Add(obj);
            }
            #endregion

            #region 0x10F8, Timestamp Object
            // The timestamp object is added in every configuration, as a read-write TxPDO-mappable
            // UINT64 without a default.
            collection.Add(new ObjectInfo(0x10F8, "Timestamp Object", "UINT64", EntryFlags.RW | EntryFlags.TXPDO, null));
            #endregion

            #region 0x1C32, SM output parameter
            // The output parameter object exists only with output process data. Convert.ToUInt16
            // throws OverflowException for sizes above 65535, while the 0x1C00 check above used
            // Convert.ToUInt32 for the same setting.
            if (Convert.ToUInt16(SlaveSettings[SettingNames.MaxPdOutSize].FormattedValue) > 0)
            {
                obj = new ObjectInfo();
                obj.Index = 0x1C32;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "SM output parameter";
                // This starting value is overwritten by one of the four branches below before it
                // is used.
                string dcSupportedAndEsmSupportedStr = "0000";
                // AL events take precedence over DC when both are on, so that combination gets
                // 0100 here. Only the free-run case, with neither switch, leaves subindex 1
                // without WritePreOp.
                if ((bool)SlaveSettings[SettingNames.AlEventEnabled].FormattedValue)
                {
                    obj.AddEntry(new EntryInfo(obj, 1, "Synchronization Type", "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0100"));
                }
                else if ((bool)SlaveSettings[SettingNames.DcSupported].FormattedValue)
                {
                    obj.AddEntry(new EntryInfo(obj, 1, "Synchronization Type", "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0200"));
                }
                else
                {
                    obj.AddEntry(new EntryInfo(obj, 1, "Synchronization Type", "UINT16", EntryFlags.RO, "0000"));
                }

                obj.AddEntry(new EntryInfo(obj, 2, "Cycle Time", "UINT32", EntryFlags.RO, (string)null));

                // Padding entries hold subindices 3, 7 and 14 to 18 at their given bit widths, so
                // the real entries keep their fixed subindex numbers and positions.
                obj.AddEntry(EntryInfo.CreatePadding(obj, 3, 32));
                // The supported-types word depends on both switches: AL event and DC give 0780, AL
                // event alone 0300, DC alone 0480, neither 0100.
                if ((bool)SlaveSettings[SettingNames.AlEventEnabled].FormattedValue && (bool)SlaveSettings[SettingNames.DcSupported].FormattedValue)
                {
                    dcSupportedAndEsmSupportedStr = "0780";
                }
                else if ((bool)SlaveSettings[SettingNames.AlEventEnabled].FormattedValue)
                {
                    dcSupportedAndEsmSupportedStr = "0300";
                }
                else if ((bool)SlaveSettings[SettingNames.DcSupported].FormattedValue)
                {
                    dcSupportedAndEsmSupportedStr = "0480";
                }
                else
                {
                    dcSupportedAndEsmSupportedStr = "0100";
                }
                obj.AddEntry(new EntryInfo(obj, 4, "Synchronization Types supported", "UINT16", EntryFlags.RO, dcSupportedAndEsmSupportedStr));

                // A configured time of zero becomes a null default. The value is unsigned, so <= 0
                // matches only zero. Any other value goes through uintSwap and is formatted as
                // eight hex digits.
                var outputMinCycleTime = Convert.ToUInt32(SlaveSettings[SettingNames.MinPdCycleTime].FormattedValue);
                obj.AddEntry(new EntryInfo(obj, 5, "Minimum Cycle Time", "UINT32", EntryFlags.RO
                                                                                , outputMinCycleTime <= 0 ? null : BaseDataTypeHandler.uintSwap(outputMinCycleTime).ToString("X8")));

                // Calc and Copy Time follows the same zero-to-null rule, from the output-specific
                // setting.
                var outputCalcAndCopyTime = Convert.ToUInt32(SlaveSettings[SettingNames.OutputCalcAndCopyTime].FormattedValue);
                obj.AddEntry(new EntryInfo(obj, 6, "Calc and Copy Time", "UINT32", EntryFlags.RO
                                                                                , outputCalcAndCopyTime <= 0 ? null : BaseDataTypeHandler.uintSwap(outputCalcAndCopyTime).ToString("X8")));

                obj.AddEntry(EntryInfo.CreatePadding(obj, 7, 32));
                // Get Cycle Time and Sync0 Cycle Time are the only read-write entries of this
                // record; the rest are read-only, with WritePreOp only on subindex 1 where it was
                // chosen above.
                obj.AddEntry(new EntryInfo(obj, 8, "Get Cycle Time", "UINT16", EntryFlags.RW, null));

                // Delay Time uses the same zero-to-null rule from the output delay setting.
                var outputDelayTime = Convert.ToUInt32(SlaveSettings[SettingNames.OutputDelayTime].FormattedValue);
                obj.AddEntry(new EntryInfo(obj, 9, "Delay Time", "UINT32", EntryFlags.RO
                                                                                , outputDelayTime <= 0 ? null : BaseDataTypeHandler.uintSwap(outputDelayTime).ToString("X8")));

                obj.AddEntry(new EntryInfo(obj, 10, "Sync0 Cycle Time", "UINT32", EntryFlags.RW, null));

                obj.AddEntry(new EntryInfo(obj, 11, "SM-Event Missed", "UINT16", EntryFlags.RO, null));

                obj.AddEntry(new EntryInfo(obj, 12, "Cycle Time Too Small", "UINT16", EntryFlags.RO, null));

                obj.AddEntry(new EntryInfo(obj, 13, "Shift Time Too Short Counter", "UINT16", EntryFlags.RO, null));

                obj.AddEntry(EntryInfo.CreatePadding(obj, 14, 16));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 15, 32));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 16, 32));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 17, 32));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 18, 32));

                // Sync Error sits at subindex 32, so subindices 19 to 31 stay undefined after the
                // last padding.
                obj.AddEntry(new EntryInfo(obj, 32, "Sync Error", "BOOL", EntryFlags.RO, null));
                collection.Add(obj);
            }
            #endregion

            #region 0x1C33, SM input parameter
            // The input parameter object mirrors 0x1C32 for input process data, with the same
            // padding layout, the same supported-types table and the same zero-to-null time rule.
            if (Convert.ToUInt16(SlaveSettings[SettingNames.MaxPdInSize].FormattedValue) > 0)
            {
                obj = new ObjectInfo();
                obj.Index = 0x1C33;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "SM input parameter";
                string dcSupportedAndEsmSupportedStr = "0000";
                // With AL events on, the synchronization type also depends on outputs: 2200 when
                // output data exists, 0100 for an input-only device. DC without AL events gives
                // 0200, and free-run gives 0000 without WritePreOp.
                if ((bool)SlaveSettings[SettingNames.AlEventEnabled].FormattedValue)
                {
                    if (Convert.ToUInt16(SlaveSettings[SettingNames.MaxPdOutSize].FormattedValue) > 0)
                    {
                        obj.AddEntry(new EntryInfo(obj, 0x1, "Synchronization Type", "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "2200"));
                    }
                    else
                    {
                        // SM events
                        obj.AddEntry(new EntryInfo(obj, 0x1, "Synchronization Type", "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0100"));
                    }
                }
                else if ((bool)SlaveSettings[SettingNames.DcSupported].FormattedValue)
                {
                    obj.AddEntry(new EntryInfo(obj, 0x1, "Synchronization Type", "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0200"));
                }
                else
                {
                    // free-run
                    obj.AddEntry(new EntryInfo(obj, 0x1, "Synchronization Type", "UINT16", EntryFlags.RO, "0000"));
                }

                obj.AddEntry(new EntryInfo(obj, 0x2, "Cycle Time", "UINT32", EntryFlags.RO, (string)null));

                obj.AddEntry(EntryInfo.CreatePadding(obj, 0x3, 32));

                if ((bool)SlaveSettings[SettingNames.AlEventEnabled].FormattedValue && (bool)SlaveSettings[SettingNames.DcSupported].FormattedValue)
                {
                    dcSupportedAndEsmSupportedStr = "0780";
                }
                else if ((bool)SlaveSettings[SettingNames.AlEventEnabled].FormattedValue)
                {
                    dcSupportedAndEsmSupportedStr = "0300";
                }
                else if ((bool)SlaveSettings[SettingNames.DcSupported].FormattedValue)
                {
                    dcSupportedAndEsmSupportedStr = "0480";
                }
                else
                {
                    dcSupportedAndEsmSupportedStr = "0100";
                }
                obj.AddEntry(new EntryInfo(obj, 0x4, "Synchronization Types supported", "UINT16", EntryFlags.RO, dcSupportedAndEsmSupportedStr));

                // Input and output records share the MinPdCycleTime setting, while calc-and-copy
                // and delay times come from separate input settings.
                var inputMinCycleTime = Convert.ToUInt32(SlaveSettings[SettingNames.MinPdCycleTime].FormattedValue);
                obj.AddEntry(new EntryInfo(obj, 0x5, "Minimum Cycle Time", "UINT32", EntryFlags.RO
                                                                                , inputMinCycleTime <= 0 ? null : BaseDataTypeHandler.uintSwap(inputMinCycleTime).ToString("X8")));

                var inputCalcAndCopyTime = Convert.ToUInt32(SlaveSettings[SettingNames.InputCalcAndCopyTime].FormattedValue);
                obj.AddEntry(new EntryInfo(obj, 0x6, "Calc and Copy Time", "UINT32", EntryFlags.RO
                                                                                , inputCalcAndCopyTime <= 0 ? null : BaseDataTypeHandler.uintSwap(inputCalcAndCopyTime).ToString("X8")));

                obj.AddEntry(EntryInfo.CreatePadding(obj, 0x7, 32));
                obj.AddEntry(new EntryInfo(obj, 0x8, "Get Cycle Time", "UINT16", EntryFlags.RW, null));

                var inputDelayTime = Convert.ToUInt32(SlaveSettings[SettingNames.InputDelayTime].FormattedValue);
                obj.AddEntry(new EntryInfo(obj, 0x9, "Delay Time", "UINT32", EntryFlags.RO
                                                                                , inputDelayTime <= 0 ? null : BaseDataTypeHandler.uintSwap(inputDelayTime).ToString("X8")));

                obj.AddEntry(new EntryInfo(obj, 0xa, "Sync0 Cycle Time", "UINT32", EntryFlags.RW, null));

                obj.AddEntry(new EntryInfo(obj, 0xb, "SM-Event Missed", "UINT16", EntryFlags.RO, null));

                obj.AddEntry(new EntryInfo(obj, 0xc, "Cycle Time Too Small", "UINT16", EntryFlags.RO, null));

                obj.AddEntry(new EntryInfo(obj, 0xd, "Shift Time Too Short Counter", "UINT16", EntryFlags.RO, null));

                obj.AddEntry(EntryInfo.CreatePadding(obj, 0xe, 16));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 0xf, 32));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 0x10, 32));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 0x11, 32));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 0x12, 32));

                obj.AddEntry(new EntryInfo(obj, 0x20, "Sync Error", "BOOL", EntryFlags.RO, null));
                collection.Add(obj);
            }
            #endregion
            #endregion

            #region Sample Applications / Test Application Objects

            // At most one application block runs. The El9800, CiA402, sample, sample-interface and
            // test settings are checked in that order, and Application's objects are used only
            // when none is set and Application is not null. The (bool) casts throw if a setting
            // does not hold a boxed bool.
            if ((bool)SlaveSettings[SettingNames.El9800Application].FormattedValue)
            {
                #region 0x0800, Enumeration Definitions
                // Enumeration 0x0800 is built with the parameterless constructor and no
                // ReqObjectCode. Each entry has only a subindex, a 3-bit length, a value and a
                // name, without a data type id.
                obj = new ObjectInfo();

                obj.Index = 0x0800;
                obj.Name = "DT0800EN03";

                //sub1
                entry = new EntryInfo(obj);
                entry.Subindex = 0x1;
                entry.Bitlength = 0x3;
                entry.DefaultData = "00";
                entry.Name = "Signed presentation";
                obj.AddEntry(entry);

                //sub2
                entry = new EntryInfo(obj);
                entry.Subindex = 0x2;
                entry.Bitlength = 0x3;
                entry.DefaultData = "01";
                entry.Name = "Unsigned presentation";
                obj.AddEntry(entry);

                collection.Add(obj);
                #endregion
                // The PDO mapping, assignment, process data and MDP objects of this application
                // are added only for the PIC24 controller. Otherwise this block adds only the
                // enumeration at 0x0800.
                if ((bool)SlaveSettings[SettingNames.PIC24uController].FormattedValue)
                {
                    //1601, DO RxPDO-Map
                    obj = new ObjectInfo();
                    obj.Index = 0x1601;
                    obj.ReqObjectCode = ObjectCode.Record;
                    obj.Name = "DO RxPDO-Map";

                    // Nine read-only UINT32 entries with fixed default strings; nothing in this
                    // mapping is taken from the settings.
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "01011070"));
                    obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO, "01021070"));
                    obj.AddEntry(new EntryInfo(obj, 3, string.Empty, "UINT32", EntryFlags.RO, "01031070"));
                    obj.AddEntry(new EntryInfo(obj, 4, string.Empty, "UINT32", EntryFlags.RO, "01041070"));
                    obj.AddEntry(new EntryInfo(obj, 5, string.Empty, "UINT32", EntryFlags.RO, "01051070"));
                    obj.AddEntry(new EntryInfo(obj, 6, string.Empty, "UINT32", EntryFlags.RO, "01061070"));
                    obj.AddEntry(new EntryInfo(obj, 7, string.Empty, "UINT32", EntryFlags.RO, "01071070"));
                    obj.AddEntry(new EntryInfo(obj, 8, string.Empty, "UINT32", EntryFlags.RO, "01081070"));
                    obj.AddEntry(new EntryInfo(obj, 9, string.Empty, "UINT32", EntryFlags.RO, "08000000"));
                    collection.Add(obj);

                    //1802, TxPDO Parameter
                    obj = new ObjectInfo();
                    obj.Index = 0x1802;
                    obj.ReqObjectCode = ObjectCode.Record;
                    obj.Name = "TxPDO Parameter";

                    // Only subindices 7 and 9 are defined, both read-only TxPDO-mappable BOOLs
                    // without defaults.
                    obj.AddEntry(new EntryInfo(obj, 7, "TxPDOState", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, null));
                    obj.AddEntry(new EntryInfo(obj, 9, "TxPDO Toggle", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, null));
                    collection.Add(obj);

                    //1A00, DI TxPDO-Map
                    obj = new ObjectInfo();
                    obj.Index = 0x1A00;
                    obj.ReqObjectCode = ObjectCode.Record;
                    obj.Name = "DI TxPDO-Map";

                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "01010060"));
                    obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO, "01020060"));
                    obj.AddEntry(new EntryInfo(obj, 3, string.Empty, "UINT32", EntryFlags.RO, "01030060"));
                    obj.AddEntry(new EntryInfo(obj, 4, string.Empty, "UINT32", EntryFlags.RO, "01040060"));
                    obj.AddEntry(new EntryInfo(obj, 5, string.Empty, "UINT32", EntryFlags.RO, "01050060"));
                    obj.AddEntry(new EntryInfo(obj, 6, string.Empty, "UINT32", EntryFlags.RO, "01060060"));
                    obj.AddEntry(new EntryInfo(obj, 7, string.Empty, "UINT32", EntryFlags.RO, "01070060"));
                    obj.AddEntry(new EntryInfo(obj, 8, string.Empty, "UINT32", EntryFlags.RO, "01080060"));
                    obj.AddEntry(new EntryInfo(obj, 9, string.Empty, "UINT32", EntryFlags.RO, "08000000"));
                    collection.Add(obj);

                    //1A02, AI TxPDO-Map
                    obj = new ObjectInfo();
                    obj.Index = 0x1A02;
                    obj.ReqObjectCode = ObjectCode.Record;
                    obj.Name = "AI TxPDO-Map";

                    // The AI map has eight fixed entries, against nine in the DI and DO maps.
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "01012060"));
                    obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO, "01022060"));
                    obj.AddEntry(new EntryInfo(obj, 3, string.Empty, "UINT32", EntryFlags.RO, "02032060"));
                    obj.AddEntry(new EntryInfo(obj, 4, string.Empty, "UINT32", EntryFlags.RO, "02052060"));
                    obj.AddEntry(new EntryInfo(obj, 5, string.Empty, "UINT32", EntryFlags.RO, "08000000"));
                    obj.AddEntry(new EntryInfo(obj, 6, string.Empty, "UINT32", EntryFlags.RO, "01070218"));
                    obj.AddEntry(new EntryInfo(obj, 7, string.Empty, "UINT32", EntryFlags.RO, "01090218"));
                    obj.AddEntry(new EntryInfo(obj, 8, string.Empty, "UINT32", EntryFlags.RO, "10112060"));
                    collection.Add(obj);

                    //1C12, RxPDO assign
                    obj = new ObjectInfo();
                    obj.Index = 0x1C12;
                    obj.ReqObjectCode = ObjectCode.Array;
                    obj.Name = "RxPDO assign";

                    // In this branch the RxPDO assignment holds one entry and the TxPDO assignment
                    // two, and neither gets a subindex 0 entry.
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO, "0116"));
                    collection.Add(obj);

                    //1C13, TxPDO assign
                    obj = new ObjectInfo();
                    obj.Index = 0x1C13;
                    obj.ReqObjectCode = ObjectCode.Array;
                    obj.Name = "TxPDO assign";

                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO, "001A"));
                    obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT16", EntryFlags.RO, "021A"));
                    collection.Add(obj);
                    #region 6000

                    //6000
                    obj = new ObjectInfo();
                    obj.Index = 0x6000;
                    obj.ReqObjectCode = ObjectCode.Record;
                    obj.Name = "DI Inputs";

                    // Eight switch inputs, each a read-only TxPDO-mappable BOOL with default 00.
                    obj.AddEntry(new EntryInfo(obj, 1, "Switch 1", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 2, "Switch 2", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 3, "Switch 3", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 4, "Switch 4", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 5, "Switch 5", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 6, "Switch 6", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 7, "Switch 7", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 8, "Switch 8", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    collection.Add(obj);
                    #endregion
                    #region 6020
                    //6020
                    obj = new ObjectInfo();
                    obj.Index = 0x6020;
                    obj.ReqObjectCode = ObjectCode.Record;
                    obj.Name = "AI Inputs";

                    // Subindices 3 and 5 are 2-bit limits, so subindex 4 stays undefined. Paddings
                    // at 6 and 7 of 2 and 6 bits come before the state bits at 15 and 16 and the
                    // 16-bit analog value at 17.
                    obj.AddEntry(new EntryInfo(obj, 1, "Underrange", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 2, "Overrange", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 3, "Limit 1", "BIT2", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 5, "Limit 2", "BIT2", EntryFlags.RO | EntryFlags.TXPDO, "00"));
                    obj.AddEntry(EntryInfo.CreatePadding(obj, 6, 2));
                    obj.AddEntry(EntryInfo.CreatePadding(obj, 7, 6));
                    obj.AddEntry(new EntryInfo(obj, 15, "TxPDO State", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, null));
                    obj.AddEntry(new EntryInfo(obj, 16, "TxPDO Toggle", "BOOL", EntryFlags.RO | EntryFlags.TXPDO, null));
                    obj.AddEntry(new EntryInfo(obj, 17, "Analog input", "INT16", EntryFlags.RO | EntryFlags.TXPDO, null));
                    collection.Add(obj);
                    #endregion

                    #region 7010
                    //7010
                    obj = new ObjectInfo();
                    obj.Index = 0x7010;
                    obj.ReqObjectCode = ObjectCode.Record;
                    obj.Name = "DO Outputs";

                    // The LED outputs can be mapped to an RxPDO but are flagged RO, unlike the
                    // read-write output counters in the sample applications.
                    obj.AddEntry(new EntryInfo(obj, 1, "LED 1", "BOOL", EntryFlags.RO | EntryFlags.RXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 2, "LED 2", "BOOL", EntryFlags.RO | EntryFlags.RXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 3, "LED 3", "BOOL", EntryFlags.RO | EntryFlags.RXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 4, "LED 4", "BOOL", EntryFlags.RO | EntryFlags.RXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 5, "LED 5", "BOOL", EntryFlags.RO | EntryFlags.RXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 6, "LED 6", "BOOL", EntryFlags.RO | EntryFlags.RXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 7, "LED 7", "BOOL", EntryFlags.RO | EntryFlags.RXPDO, "00"));
                    obj.AddEntry(new EntryInfo(obj, 8, "LED 8", "BOOL", EntryFlags.RO | EntryFlags.RXPDO, "00"));
                    collection.Add(obj);
                    #endregion

                    #region 8020
                    //8020
                    obj = new ObjectInfo();
                    obj.Index = 0x8020;
                    obj.ReqObjectCode = ObjectCode.Record;
                    obj.Name = "AI Settings";

                    // All AI settings are writable, backed up and flagged as settings.
                    // Presentation uses the enumeration type named after 0x0800, and the 2-bit
                    // padding at 5 and 8-bit padding at 9 place Offset at subindex 17.
                    obj.AddEntry(new EntryInfo(obj, 1, "Enable user scale", "BOOL", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "00"));
                    obj.AddEntry(new EntryInfo(obj, 2, "Presentation", "DT0800EN03", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "00"));
                    obj.AddEntry(EntryInfo.CreatePadding(obj, 5, 2));
                    obj.AddEntry(new EntryInfo(obj, 7, "Enable limit 1", "BOOL", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "00"));
                    obj.AddEntry(new EntryInfo(obj, 8, "Enable limit 2", "BOOL", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "00"));
                    obj.AddEntry(EntryInfo.CreatePadding(obj, 9, 8));
                    obj.AddEntry(new EntryInfo(obj, 17, "Offset", "INT16", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "0000"));
                    obj.AddEntry(new EntryInfo(obj, 18, "Gain", "INT32", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "00000000"));
                    obj.AddEntry(new EntryInfo(obj, 19, "Limit 1", "INT16", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "0000"));
                    obj.AddEntry(new EntryInfo(obj, 20, "Limit 2", "INT16", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "0000"));
                    collection.Add(obj);
                    #endregion

                    //F000
                    obj = new ObjectInfo();
                    obj.Index = 0xF000;
                    obj.ReqObjectCode = ObjectCode.Record;
                    obj.Name = "Modular Device Profile";

                    // Index distance and maximum module count are fixed strings that differ per
                    // branch: 1000/0300 here, 0080/0200 for CiA402, 1000/0200 for both sample
                    // applications and 1000/0000 for the test application.
                    obj.AddEntry(new EntryInfo(obj, 1, "Index distance", "UINT16", EntryFlags.RO, "1000"));
                    obj.AddEntry(new EntryInfo(obj, 2, "Maximum number of modules", "UINT16", EntryFlags.RO, "0300"));
                    collection.Add(obj);

                    //F010
                    obj = new ObjectInfo();
                    obj.Index = 0xF010;
                    obj.ReqObjectCode = ObjectCode.Array;
                    obj.Name = "Module Profile List";

                    // Three zero entries in the module profile list, against two in the sample
                    // branches and one in the test application.
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "00000000"));
                    obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO, "00000000"));
                    obj.AddEntry(new EntryInfo(obj, 3, string.Empty, "UINT32", EntryFlags.RO, "00000000"));
                    collection.Add(obj);
                }
            }
            else if ((bool?)SlaveSettings[SettingNames.Cia402SampleApplication]?.FormattedValue == true)
            {
                #region 1C12, RxPDO assign
                // If the indexer returns null for the CiA402 setting, ?. makes the nullable
                // comparison false and this branch is skipped. The other application checks cast
                // directly and have no such guard.
                obj = new ObjectInfo();
                obj.Index = 0x1C12;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "RxPDO assign";

                // Unlike the El9800 and sample branches, these assignment arrays include a
                // subindex 0 of 00 plus two zero entries, all read-only with WritePreOp.
                obj.AddEntry(new EntryInfo(obj, 0, string.Empty, "UINT8", EntryFlags.RO | EntryFlags.WritePreOp, "00"));

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0000"));
                obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0000"));
                collection.Add(obj);
                #endregion

                #region 1C13, TxPDO assign

                obj = new ObjectInfo();
                obj.Index = 0x1C13;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "TxPDO assign";

                obj.AddEntry(new EntryInfo(obj, 0, string.Empty, "UINT8", EntryFlags.RO | EntryFlags.WritePreOp, "00"));
                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0000"));
                obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0000"));
                collection.Add(obj);

                #endregion

                #region F000, Modular Device Profile
                obj = new ObjectInfo();
                obj.Index = 0xF000;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "Modular Device Profile";

                obj.AddEntry(new EntryInfo(obj, 1, "Index distance", "UINT16", EntryFlags.RO, "0080"));
                obj.AddEntry(new EntryInfo(obj, 2, "Maximum number of modules", "UINT16", EntryFlags.RO, "0200"));

                collection.Add(obj);

                //F010
                obj = new ObjectInfo();
                obj.Index = 0xF010;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "Module Profile List";

                // The first module profile entry is the only nonzero default in this list.
                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "02000000"));
                obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO, "00000000"));

                collection.Add(obj);

                #endregion

                #region F030, Configures module ident list

                obj = new ObjectInfo();
                obj.Index = 0xF030;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "Configured Module Ident List";

                // Subindex 0 holds 01 while two module entries follow. Entry 2 also gets MinData
                // 00000000 through an object initializer, because the constructor takes no
                // minimum.
                obj.AddEntry(new EntryInfo(obj, 0, string.Empty, "UINT8", EntryFlags.RO | EntryFlags.WritePreOp, "01"));

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO | EntryFlags.WritePreOp, "00983100"));
                obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO | EntryFlags.WritePreOp, "00000000") { MinData = "00000000" });

                collection.Add(obj);

                #endregion

                #region F050, Detected module ident list
                obj = new ObjectInfo();
                obj.Index = 0xF050;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "Module detected list";

                // The detected list repeats the first configured ident value with a zero second
                // entry. It has no subindex 0 and no WritePreOp, unlike 0xF030.
                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "00983100"));
                obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO, "00000000"));

                collection.Add(obj);
                #endregion
            }
            else if ((bool)SlaveSettings[SettingNames.SampleApplication].FormattedValue)
            {
                #region 1601/1A00
                // The sample application gets one entry each in 0x1601 and 0x1A00, one-entry
                // assignment arrays without subindex 0, two counter variables and the MDP objects.
                obj = new ObjectInfo();
                obj.Index = 0x1601;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "RxPDO-Map";

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "20001070"));
                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0x1A00;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "TxPDO-Map";
                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "20000060"));
                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0x1C12;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "RxPDO assign";

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO, "0116"));
                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0x1C13;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "TxPDO assign";

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO, "001A"));
                collection.Add(obj);
                #endregion

                #region 6000/7010
                // The five-argument ObjectInfo form takes name, data type, flags and default in
                // one call, as for 0x1000 above. The input counter is read-only for TxPDO and the
                // output counter read-write for RxPDO.
                collection.Add(new ObjectInfo(0x6000, "InputCounter", "UINT32", EntryFlags.RO | EntryFlags.TXPDO, null));
                collection.Add(new ObjectInfo(0x7010, "OutputCounter", "UINT32", EntryFlags.RW | EntryFlags.RXPDO, null));
                #endregion

                #region F000 / F010
                obj = new ObjectInfo();
                obj.Index = 0xF000;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "Modular Device Profile";

                obj.AddEntry(new EntryInfo(obj, 1, "Index distance", "UINT16", EntryFlags.RO, "1000"));
                obj.AddEntry(new EntryInfo(obj, 2, "Maximum number of modules", "UINT16", EntryFlags.RO, "0200"));
                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0xF010;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "Module Profile List";

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "00000000"));
                obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO, "00000000"));
                collection.Add(obj);
                #endregion
            }
            else if ((bool)SlaveSettings[SettingNames.SampleApplicationInterface].FormattedValue)
            {
                #region 1601/1A00
                // This block is the same as the sample application except at 0x6000 and 0x7010,
                // where four-byte arrays take the place of the UINT32 counters.
                obj = new ObjectInfo();
                obj.Index = 0x1601;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "RxPDO-Map";

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "20001070"));
                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0x1A00;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "TxPDO-Map";
                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "20000060"));
                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0x1C12;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "RxPDO assign";

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO, "0116"));
                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0x1C13;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "TxPDO assign";

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO, "001A"));
                collection.Add(obj);
                #endregion

                #region 6000/7010
                // The byte arrays get eight hex digits of zero, four bytes. Input is read-only for
                // TxPDO, output read-write for RxPDO.
                collection.Add(new ObjectInfo(0x6000, "Input Data", "ARRAY [0..3] OF BYTE", EntryFlags.RO | EntryFlags.TXPDO, "00000000"));
                collection.Add(new ObjectInfo(0x7010, "Output Data", "ARRAY [0..3] OF BYTE", EntryFlags.RW | EntryFlags.RXPDO, "00000000"));
                #endregion

                #region F000 / F010
                obj = new ObjectInfo();
                obj.Index = 0xF000;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "Modular Device Profile";

                obj.AddEntry(new EntryInfo(obj, 1, "Index distance", "UINT16", EntryFlags.RO, "1000"));
                obj.AddEntry(new EntryInfo(obj, 2, "Maximum number of modules", "UINT16", EntryFlags.RO, "0200"));
                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0xF010;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "Module Profile List";
                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "00000000"));
                obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO, "00000000"));
                collection.Add(obj);
                #endregion
            }
            else if ((bool)SlaveSettings[SettingNames.TestApplication].FormattedValue)
            {
                #region Enums
                // CreateEnum takes the enumeration index and a bit width. The type names used
                // later, DT0800EN03, DT0801EN03 and DT0802EN16, pair those same index and width
                // values. The values here are short strings such as 0, 1 or 0xC8 rather than
                // padded hex.
                obj = ObjectInfo.CreateEnum(0x0800, 3);

                obj.AddEntry(new EntryInfo(obj, 1, "Signed presentation", null, EntryFlags.None, "0"));
                obj.AddEntry(new EntryInfo(obj, 2, "Unsigned presentation", null, EntryFlags.None, "1"));
                collection.Add(obj);

                obj = ObjectInfo.CreateEnum(0x0801, 3);

                obj.AddEntry(new EntryInfo(obj, 1, "FALSE", null, EntryFlags.None, "0"));
                obj.AddEntry(new EntryInfo(obj, 2, "TRUE", null, EntryFlags.None, "1"));
                collection.Add(obj);

                obj = ObjectInfo.CreateEnum(0x0802, 16);

                obj.AddEntry(new EntryInfo(obj, 1, "Two hundred", null, EntryFlags.None, "0xC8"));
                obj.AddEntry(new EntryInfo(obj, 2, "One thousand", null, EntryFlags.None, "0x03E8"));
                collection.Add(obj);
                #endregion

                #region 1600/1A00
                // Mapping objects follow the process-data sizes: outputs bring 0x1601 and 0x1603,
                // inputs bring 0x1A00 and 0x1A02, and inputs together with DC also 0x1AFF.
                // Convert.ToUInt16 throws above 65535.
                if (Convert.ToUInt16(SlaveSettings[SettingNames.MaxPdOutSize].FormattedValue) > 0)
                {
                    obj = new ObjectInfo(0x1601, "RxPDO-Map", ObjectCode.Record);
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "20001070"));
                    collection.Add(obj);

                    // optional objects with 0 bits
                    obj = new ObjectInfo(0x1603, "RxPDO-Map", ObjectCode.Record);
                    // The entry from EntryInfo(obj) gets only Required = c and the RO flag. The |=
                    // keeps any flags the constructor already set, and subindex, type and default
                    // stay as the constructor left them.
                    entry = new EntryInfo(obj);
                    entry.Required = EntryRequired.c;
                    entry.Flags |= EntryFlags.RO;
                    obj.AddEntry(entry);
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "20003070"));
                    collection.Add(obj);
                }
                if (Convert.ToUInt16(SlaveSettings[SettingNames.MaxPdInSize].FormattedValue) > 0)
                {
                    obj = new ObjectInfo(0x1A00, "TxPDO-Map", ObjectCode.Record);
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "20000060"));
                    collection.Add(obj);

                    // optional objects with 0 bits
                    obj = new ObjectInfo(0x1A02, "TxPDO-Map", ObjectCode.Record);
                    entry = new EntryInfo(obj);
                    entry.Required = EntryRequired.c;
                    entry.Flags |= EntryFlags.RO;
                    obj.AddEntry(entry);
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "10002060"));
                    collection.Add(obj);

                    // The ESM mapping object 0x1AFF is built only when DC is supported, the same
                    // condition that adds the 0xA000 ESM variables later in this branch.
                    if ((bool)SlaveSettings[SettingNames.DcSupported].FormattedValue)
                    {
                        // TxPDO-Map Esm variables
                        obj = new ObjectInfo(0x1AFF, "TxPDO-Map Esm variables", ObjectCode.Record);

                        entry = new EntryInfo(obj);
                        entry.Required = EntryRequired.c;
                        entry.Flags |= EntryFlags.RO;
                        obj.AddEntry(entry);

                        // These mapping defaults carry a 0x prefix, unlike the other mapping
                        // defaults in this method.
                        obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "0xA0000110"));// nEcatStateTrans
                        obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT32", EntryFlags.RO, "0xA0000210"));// EsmTimeoutCounter
                        obj.AddEntry(new EntryInfo(obj, 3, string.Empty, "UINT32", EntryFlags.RO, "0xA0000310"));// i16WaitForPllRunningTimeout
                        obj.AddEntry(new EntryInfo(obj, 4, string.Empty, "UINT32", EntryFlags.RO, "0xA0000410"));// i16WaitForPllRunningCnt
                        obj.AddEntry(new EntryInfo(obj, 5, string.Empty, "UINT32", EntryFlags.RO, "0xA0000510"));// u16LocalErrorCode
                        obj.AddEntry(new EntryInfo(obj, 6, string.Empty, "UINT32", EntryFlags.RO, "0xA0000601"));// bApplEsmPending
                        obj.AddEntry(new EntryInfo(obj, 7, string.Empty, "UINT32", EntryFlags.RO, "0xA0000701"));// bEcatWaitForAlControlRes
                        obj.AddEntry(new EntryInfo(obj, 8, string.Empty, "UINT32", EntryFlags.RO, "0xA0000801"));// bEcatOutputUpdateRunning
                        obj.AddEntry(new EntryInfo(obj, 9, string.Empty, "UINT32", EntryFlags.RO, "0xA0000901"));// bEcatInputUpdateRunning
                        obj.AddEntry(new EntryInfo(obj, 10, string.Empty, "UINT32", EntryFlags.RO, "0xA0000A01"));// bEcatFirstOutputsReceived
                        obj.AddEntry(new EntryInfo(obj, 11, string.Empty, "UINT32", EntryFlags.RO, "0xA0000B01"));// bLocalErrorFlag
                        obj.AddEntry(new EntryInfo(obj, 12, string.Empty, "UINT32", EntryFlags.RO, "0x00000002"));// Padding 2 bit

                        obj.AddEntry(new EntryInfo(obj, 13, string.Empty, "UINT32", EntryFlags.RO, "0xA0001101"));// WdTrigger
                        obj.AddEntry(new EntryInfo(obj, 14, string.Empty, "UINT32", EntryFlags.RO, "0xA0001201"));// bDcSyncActive
                        obj.AddEntry(new EntryInfo(obj, 15, string.Empty, "UINT32", EntryFlags.RO, "0xA0001301"));// bEscIntEnabled
                        obj.AddEntry(new EntryInfo(obj, 16, string.Empty, "UINT32", EntryFlags.RO, "0xA0001401"));// bDcRunning
                        obj.AddEntry(new EntryInfo(obj, 17, string.Empty, "UINT32", EntryFlags.RO, "0xA0001501"));// bSmSyncSequenceValid
                        obj.AddEntry(new EntryInfo(obj, 18, string.Empty, "UINT32", EntryFlags.RO, "0x00000003"));// Padding 3 bit

                        obj.AddEntry(new EntryInfo(obj, 19, string.Empty, "UINT32", EntryFlags.RO, "0xA0002110"));// EcatWdValue
                        obj.AddEntry(new EntryInfo(obj, 20, string.Empty, "UINT32", EntryFlags.RO, "0xA0002210"));// EcatWdCounter
                        obj.AddEntry(new EntryInfo(obj, 21, string.Empty, "UINT32", EntryFlags.RO, "0xA0002310"));// Sync0WdCounter
                        obj.AddEntry(new EntryInfo(obj, 22, string.Empty, "UINT32", EntryFlags.RO, "0xA0002410"));// Sync0WdValue
                        obj.AddEntry(new EntryInfo(obj, 23, string.Empty, "UINT32", EntryFlags.RO, "0xA0002510"));// Sync1WdCounter
                        obj.AddEntry(new EntryInfo(obj, 24, string.Empty, "UINT32", EntryFlags.RO, "0xA0002610"));// Sync1WdValue
                        obj.AddEntry(new EntryInfo(obj, 25, string.Empty, "UINT32", EntryFlags.RO, "0xA0002710"));// LatchInputSync0Value

                        // The last entry depends only on whether output process data exists, so an
                        // input-only device still gets a subindex 26.
                        if (Convert.ToUInt16(SlaveSettings[SettingNames.MaxPdOutSize].FormattedValue) > 0)
                        {
                            obj.AddEntry(new EntryInfo(obj, 26, string.Empty, "UINT32", EntryFlags.RO, "0x1C320B10"));// u16SmSync0Value
                        }
                        else
                        {
                            obj.AddEntry(new EntryInfo(obj, 26, string.Empty, "UINT32", EntryFlags.RO, "0x1C330B10"));// u16SmSync0Value
                        }
                        collection.Add(obj);
                    }
                }

                #endregion
                //default assignment
                obj = new ObjectInfo(0x1C12, "RxPDO assign", ObjectCode.Array);
                // With outputs, subindex 0 is 02 and two entries follow, the second one zero.
                // Without outputs, only subindex 0 = 00 is added. Every entry is read-only with
                // WritePreOp.
                if (Convert.ToUInt16(SlaveSettings[SettingNames.MaxPdOutSize].FormattedValue) > 0)
                {
                    obj.AddEntry(new EntryInfo(obj, 0, string.Empty, "UINT8", EntryFlags.RO | EntryFlags.WritePreOp, "02"));
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0116"));
                    obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0000"));
                }
                else
                {
                    obj.AddEntry(new EntryInfo(obj, 0, string.Empty, "UINT8", EntryFlags.RO | EntryFlags.WritePreOp, "00"));
                }
                collection.Add(obj);

                // The TxPDO default assignment follows the same rule as 0x1C12, driven by the
                // input size instead.
                obj = new ObjectInfo(0x1C13, "TxPDO assign", ObjectCode.Array);

                if (Convert.ToUInt16(SlaveSettings[SettingNames.MaxPdInSize].FormattedValue) > 0)
                {
                    obj.AddEntry(new EntryInfo(obj, 0, string.Empty, "UINT8", EntryFlags.RO | EntryFlags.WritePreOp, "02"));
                    obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "001A"));
                    obj.AddEntry(new EntryInfo(obj, 2, string.Empty, "UINT16", EntryFlags.RO | EntryFlags.WritePreOp, "0000"));
                }
                else
                {
                    obj.AddEntry(new EntryInfo(obj, 0, string.Empty, "UINT8", EntryFlags.RO | EntryFlags.WritePreOp, "00"));
                }
                collection.Add(obj);

                // 0x1C14 gets only subindex 0, holding 00, and reuses the name of 0x1C13.
                obj = new ObjectInfo(0x1C14, "TxPDO assign", ObjectCode.Array);
                obj.AddEntry(new EntryInfo(obj, 0, null, "UINT8", EntryFlags.RO | EntryFlags.WritePreOp, "00"));
                collection.Add(obj);

                #region CoE behaviour
                // The test behaviour objects 0x2000, 0x2010, 0x2020, 0x2030 and 0x2040 hold one
                // read-write UINT16 setting per behaviour, each with default 0000.
                obj = new ObjectInfo();
                obj.Index = 0x2000;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "ESM behaviour group 01";

                // The first entry goes through entry before AddEntry and the rest are built
                // inline; both ways add the same kind of entry.
                entry = new EntryInfo(obj, 1, "IP 0x0016 (invalid mailbox SyncManger)", "UINT16",
                                              EntryFlags.RW | EntryFlags.Setting, "0000");

                obj.AddEntry(entry);

                // sub2
                obj.AddEntry(new EntryInfo(obj, 2, "PS 0x001D (invalid process data OUTPUT SyncManger)", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));

                // sub3
                obj.AddEntry(new EntryInfo(obj, 3, "PS 0x001E (invalid process data INPUT SyncManger)", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));

                // sub4
                obj.AddEntry(new EntryInfo(obj, 4, "Do not unlock the SM3 buffer during PS", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));

                // sub5
                obj.AddEntry(new EntryInfo(obj, 5, "Pending ESM transitions", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));

                // sub6
                obj.AddEntry(new EntryInfo(obj, 6, "Pending PS transition with error on first try", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));

                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0x2010;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "Mailbox behaviour group 01";

                obj.AddEntry(new EntryInfo(obj, 1, "Master mailbox counter shall be incremented by one", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 2, "Change the mailbox counter in alternating order", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 3, "Do not increment the mailbox counter", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 4, "IgnoreMailboxRepeatRequest", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                collection.Add(obj);

                obj = new ObjectInfo();
                obj.Index = 0x2020;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "CoE behaviour group 01";

                obj.AddEntry(new EntryInfo(obj, 1, "Limit SDO upload size to 16Byte", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 2, "Create diagnosis message on state change", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 3, "Create diag messages with each application cycle", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 4, "Creates a dummy object dictionary with 1000 entries (DUMMY_OD_LENGTH)", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 5, "SDO upload Complete Access returns always #Bytes based on MAX Subindex (ignore SI)", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 6, "Send an emergency on any SDO request in SafeOP and PreOP", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 7, "Lock SDO response on object 0x3006 (unlocked by FoE upload request)", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));

                collection.Add(obj);
                #endregion

                #region FoE Object
                obj = new ObjectInfo();
                obj.Index = 0x2030;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "FoE behaviour group 01";

                obj.AddEntry(new EntryInfo(obj, 1, "Return a Busy on a received read request", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));

                collection.Add(obj);
                #endregion

                #region EoE Object
                obj = new ObjectInfo();
                obj.Index = 0x2040;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "EoE behaviour group 01";

                obj.AddEntry(new EntryInfo(obj, 1, "Send an EoE ARP on all SDO access (upload/info/download) on 0x1018", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 2, "Send an invalid mailbox data on all SDO access (upload/info/download) on 0x1018", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 3, "Send an ARP on Set IP Parameter (before sending the response)", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));
                obj.AddEntry(new EntryInfo(obj, 4, "Send an ARP on an unsupported mailbox protocol request", "UINT16",
                                   EntryFlags.RW | EntryFlags.Setting, "0000"));

                collection.Add(obj);
                #endregion

                #region 2FFF
                // Subindex 0 uses the four-argument EntryInfo form with only type and flags.
                // Subindices 1 to 16 are read-write UINT32 entries sharing one default.
                obj = new ObjectInfo(0x2FFF, "TestControl", ObjectCode.Array);
                obj.AddEntry(new EntryInfo(obj, 0, "UINT8", EntryFlags.RW));

                obj.AddEntry(new EntryInfo(obj, 1, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 2, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 3, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 4, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 5, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 6, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 7, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 8, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 9, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 10, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 11, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 12, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 13, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 14, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 15, null, "UINT32", EntryFlags.RW, "00010020"));
                obj.AddEntry(new EntryInfo(obj, 16, null, "UINT32", EntryFlags.RW, "00010020"));

                collection.Add(obj);
                #endregion

                #region 3001/3004
                // The default lengths match the widths: eight hex digits for REAL32 and sixteen
                // for REAL64, UINT64 and INT64.
                obj = new ObjectInfo(0x3001, "Real and 64Bit entries object", ObjectCode.Record);
                obj.AddEntry(new EntryInfo(obj, 1, "real32 entry", "REAL32", EntryFlags.RW, "babababa"));
                obj.AddEntry(new EntryInfo(obj, 2, "real64 entry", "REAL64", EntryFlags.RW, "babababababababa"));
                obj.AddEntry(new EntryInfo(obj, 3, "uint64 entry", "UINT64", EntryFlags.RW, "babababababababa"));
                obj.AddEntry(new EntryInfo(obj, 4, "int64 entry", "INT64", EntryFlags.RW, "babababababababa"));
                collection.Add(obj);

                // 0x3002 is a plain read-write UINT32 variable with the same default as subindex 1
                // of 0x3001.
                collection.Add(new ObjectInfo(0x3002, "UINT32 object", "UINT32", EntryFlags.RW, "babababa"));

                // The first group packs Boolean, BIT1, BIT2, BIT3 and a 1-bit padding. After that,
                // each BITn is followed by 8 - n padding bits (BIT4 by 4, BIT5 by 3, BIT6 by 2,
                // BIT7 by 1), so every group ends on a byte boundary. BIT8 and the byte entries
                // need no padding, and the entries use different write flags.
                obj = new ObjectInfo(0x3003, "ByteAndLessEntryObject", ObjectCode.Record);
                obj.AddEntry(new EntryInfo(obj, 1, "Boolean(def TRUE)", "BOOL", EntryFlags.RW, "01"));
                obj.AddEntry(new EntryInfo(obj, 2, "Bit1(def 0x00)", "BIT1", EntryFlags.RW, "01"));
                obj.AddEntry(new EntryInfo(obj, 3, "Bit2(def 0x3)", "BIT2", EntryFlags.RW, "03"));
                obj.AddEntry(new EntryInfo(obj, 4, "Bit3(def 0x5)", "BIT3", EntryFlags.RW, "05"));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 5, 1));
                obj.AddEntry(new EntryInfo(obj, 6, "Bit4(def 0xA)", "BIT4", EntryFlags.RW, "0a"));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 7, 4));
                obj.AddEntry(new EntryInfo(obj, 8, "Bit5(def 0x1A)", "BIT5", EntryFlags.RW, "1a"));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 9, 3));
                obj.AddEntry(new EntryInfo(obj, 10, "Bit6(def 0x2A)", "BIT6", EntryFlags.RO | EntryFlags.WritePreOp | EntryFlags.WriteOp, "2a"));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 11, 2));
                obj.AddEntry(new EntryInfo(obj, 12, "Bit7(def 0x6A)", "BIT7", EntryFlags.RW, "6a"));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 13, 1));
                obj.AddEntry(new EntryInfo(obj, 14, "Bit8(def 0xFF)", "BIT8", EntryFlags.RO | EntryFlags.WritePreOp, "ff"));
                obj.AddEntry(new EntryInfo(obj, 15, "UnsignedByte(def 0xAA)", "UINT8", EntryFlags.RO | EntryFlags.WriteSafeOp, "aa"));
                obj.AddEntry(new EntryInfo(obj, 16, "SignedByte(def 0xBB)", "INT8", EntryFlags.RO | EntryFlags.WriteOp, "bb"));
                collection.Add(obj);

                // Alignment and Bit Access Object
                obj = new ObjectInfo(0x3004, "Alignment and Access Test Object", ObjectCode.Record);
                // Subindex 6 stays undefined, and subindices 5 and 7 are 8-bit paddings. The
                // UINT16 defaults list the bytes in the reverse order of the value in the entry
                // name, for example 2211 for 0x1122. Write-only entries get read access per state,
                // such as ReadPreOp on subindex 4.
                obj.AddEntry(new EntryInfo(obj, 0, null, "UINT8", EntryFlags.RW, null));
                obj.AddEntry(new EntryInfo(obj, 1, "/*SI1*/UINT16_ro(0x1122)", "UINT16", EntryFlags.RO, "2211"));
                obj.AddEntry(new EntryInfo(obj, 2, "/*SI2*/UINT16_rw(0x3344)", "UINT16", EntryFlags.RW, "4433"));
                obj.AddEntry(new EntryInfo(obj, 3, "/*SI3*/UINT16_wo(0x5566)", "UINT16", EntryFlags.WO, "6655"));
                obj.AddEntry(new EntryInfo(obj, 4, "/*SI4*/UINT8_rw(0x77)", "UINT8", EntryFlags.WO | EntryFlags.ReadPreOp, "77"));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 5, 8));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 7, 8));
                obj.AddEntry(new EntryInfo(obj, 8, "/*SI8*/UINT8_ro(0x88)", "UINT8", EntryFlags.RO, "88"));
                obj.AddEntry(new EntryInfo(obj, 9, "/*SI9*/2BIT_wo(0x01)", "BIT2", EntryFlags.WO, "01"));
                obj.AddEntry(new EntryInfo(obj, 10, "/*SI10*/2BIT_rw(0x2)", "BIT2", EntryFlags.WO | EntryFlags.ReadSafeOp, "02"));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 11, 2));
                obj.AddEntry(new EntryInfo(obj, 12, "/*SI12*/2BIT_ro(0x03)", "BIT2", EntryFlags.RO, "03"));
                obj.AddEntry(new EntryInfo(obj, 13, "/*SI13*/BOOLEAN_rw(TRUE)", "BOOL", EntryFlags.RW, "01"));
                obj.AddEntry(new EntryInfo(obj, 14, "/*SI14*/Block Entry", "BIT7", EntryFlags.WO | EntryFlags.ReadOp, "01"));
                collection.Add(obj);
                #endregion

                // 3005, Enums
                obj = new ObjectInfo(0x3005, "Enum Test Object", ObjectCode.Record);
                // These entries refer by name to the enumerations created at the start of this
                // branch, and 10 bits of padding separate the two 3-bit enums from the 16-bit one.
                obj.AddEntry(new EntryInfo(obj, 1, "Presentation", "DT0800EN03", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "00"));
                obj.AddEntry(new EntryInfo(obj, 2, "Boolean", "DT0801EN03", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "00"));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 3, 10));
                obj.AddEntry(new EntryInfo(obj, 4, "Numbers", "DT0802EN16", EntryFlags.RW | EntryFlags.Backup | EntryFlags.Setting, "0xC8"));
                collection.Add(obj);

                // 3006, Huge Variable Object
                collection.Add(new ObjectInfo(0x3006, "Huge VAR Object", "ARRAY [0..348] OF BYTE"
                                                                                         , EntryFlags.RW, "000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f202122232425262728292a2b2c2d2e2f303132333435363738393a3b3c3d3e3f404142434445464748494a4b4c4d4e4f505152535455565758595a5b5c5d5e5f606162636465666768696a6b6c6d6e6f707172737475767778797a7b7c7d7e7f808182838485868788898a8b8c8d8e8f909192939495969798999a9b9c9d9e9fa0a1a2a3a4a5a6a7a8a9aaabacadaeafb0b1b2b3b4b5b6b7b8b9babbbcbdbebfc0c1c2c3c4c5c6c7c8c9cacbcccdcecfd0d1d2d3d4d5d6d7d8d9dadbdcdddedfe0e1e2e3e4e5e6e7e8e9eaebecedeeeff0f1f2f3f4f5f6f7f8f9fafbfcfdfeff000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f202122232425262728292a2b2c2d2e2f303132333435363738393a3b3c3d3e3f404142434445464748494a4b4c4d4e4f505152535455565758595a5b5c"
                                                                                         ));

                // 3007, Bit3 Array Object
                obj = new ObjectInfo(0x3007, "Bit3 Array Object", "BIT3", (byte)5, EntryFlags.RW, null);
                // An RW subindex 0 without type or default is added explicitly, as in several test
                // objects below.
                obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, null));
                collection.Add(obj);

                // 3008, Basedatatype Arrays Object
                obj = new ObjectInfo(0x3008, "Basedatatype Arrays Object", ObjectCode.Record);
                // Subindex 0 is RW without type or default, and each member below has its own
                // array or bit-array type.
                obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, null));
                // Array members use IEC-style type names. ARRAY [0..3] OF BYTE is four bytes,
                // written as eight default hex digits.
                obj.AddEntry(new EntryInfo(obj, 1, "ByteArr", "ARRAY [0..3] OF BYTE", EntryFlags.RW, "aaaaaaaa"));
                obj.AddEntry(new EntryInfo(obj, 2, "UintArr", "ARRAY [0..1] OF UINT", EntryFlags.RW, "bbbbbbbb"));
                obj.AddEntry(new EntryInfo(obj, 3, "IntArr", "ARRAY [0..1] OF INT", EntryFlags.RW, "cccccccc"));
                obj.AddEntry(new EntryInfo(obj, 4, "SintArr", "ARRAY [0..3] OF SINT", EntryFlags.RW, "dddddddd"));
                obj.AddEntry(new EntryInfo(obj, 5, "DintArr", "ARRAY [0..0] OF DINT", EntryFlags.RW, "eeeeeeee"));
                obj.AddEntry(new EntryInfo(obj, 6, "UdintArr", "ARRAY [0..0] OF UDINT", EntryFlags.RW, "ffffffff"));
                obj.AddEntry(new EntryInfo(obj, 7, "BitArr32", "BITARR32", EntryFlags.RW, "11111111"));
                obj.AddEntry(new EntryInfo(obj, 8, "BitArr16", "BITARR16", EntryFlags.RW, "dddd"));
                obj.AddEntry(new EntryInfo(obj, 9, "BitArr8", "BITARR8", EntryFlags.RW, "ee"));
                collection.Add(obj);

                // 3009, 300A
                #region Pseudo-Segmented-SDO Objects
                if (Convert.ToBoolean(SlaveSettings[SettingNames.CoeSegmentedSupported].FormattedValue))
                {
                    // Contains guards the lookup, so a project without the reduced-memory setting
                    // takes the full-size branch. With it set, both huge objects shrink their
                    // element type from ARRAY [0..127] to ARRAY [0..1] of BYTE.
                    if (SlaveSettings.Contains(SettingNames.TestApplicationReducedMemory) && (bool)SlaveSettings[SettingNames.TestApplicationReducedMemory].FormattedValue)
                    {
                        // 3009, Huge Array Object
                        obj = new ObjectInfo(0x3009, "Huge Array Object", "ARRAY [0..1] OF BYTE", 255, EntryFlags.RW, null);
                        obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, null));
                        collection.Add(obj);

                        // 300A, Huge Record Object
                        obj = new ObjectInfo(0x300A, "Huge Record Object", "ARRAY [0..1] OF BYTE", 255, EntryFlags.RW, null);
                        obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, null));
                        // ReqObjectCode is switched to Record after construction, so 0x300A
                        // differs from 0x3009 only by its object code.
                        obj.ReqObjectCode = ObjectCode.Record;
                        collection.Add(obj);
                    }
                    else
                    {
                        // 3009, Huge Array Object
                        obj = new ObjectInfo(0x3009, "Huge Array Object", "ARRAY [0..127] OF BYTE", 255, EntryFlags.RW, null);
                        obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, null));
                        collection.Add(obj);

                        // 300A, Huge Record Object
                        obj = new ObjectInfo(0x300A, "Huge Record Object", "ARRAY [0..127] OF BYTE", 255, EntryFlags.RW, null);
                        obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, null));
                        obj.ReqObjectCode = ObjectCode.Record;
                        collection.Add(obj);
                    }
                }
                #endregion

                // 300B, Byte arrays with odd length
                obj = new ObjectInfo(0x300B, "Byte Arrays with odd word length", ObjectCode.Record);
                // STRING(5) takes ten hex digits for five bytes, and the odd-length members
                // alternate with single-byte USINT entries.
                obj.AddEntry(new EntryInfo(obj, 1, "String (def: 12345)", "STRING(5)", EntryFlags.RW, "3132333435"));
                obj.AddEntry(new EntryInfo(obj, 2, "SubIndex2 (def: 0x66)", "USINT", EntryFlags.RO, "66"));
                obj.AddEntry(new EntryInfo(obj, 3, "ByteArray (def: 0x778899AABB)", "ARRAY [0..4] OF BYTE", EntryFlags.RW, "778899AABB"));
                obj.AddEntry(new EntryInfo(obj, 4, "SubIndex4 (def: 0xCC)", "USINT", EntryFlags.RW, "CC"));
                collection.Add(obj);

                // 300C, Max entry size object
                if ((bool)SlaveSettings[SettingNames.CoeSegmentedSupported].FormattedValue &&
                    (!SlaveSettings.Contains(SettingNames.TestApplicationReducedMemory) || !(bool)SlaveSettings[SettingNames.TestApplicationReducedMemory].FormattedValue))
                {
                    // The condition matches the full-size branch above: segmented SDO on and the
                    // reduced-memory setting absent or false. ARRAY [0..8193] OF BYTE spans 8194
                    // bytes and has no default.
                    collection.Add(new ObjectInfo(0x300C, "Max entry size object", "ARRAY [0..8193] OF BYTE", EntryFlags.RO, null));
                }

                // 300D, Slave-to-Slave test object
                obj = new ObjectInfo(0x300D, "Slave-to-Slave test object", ObjectCode.Record);
                // None of these entries has a default. Destination and Command are writable, while
                // Status and IdentValue are read-only.
                obj.AddEntry(new EntryInfo(obj, 1, "Destination slave address", "UINT", EntryFlags.RW, null));
                obj.AddEntry(new EntryInfo(obj, 2, "Command", "USINT", EntryFlags.RW, null));
                obj.AddEntry(new EntryInfo(obj, 3, "Status", "USINT", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 4, "IdentValue", "UDINT", EntryFlags.RO, null));
                collection.Add(obj);

                // 300E, si0_rw sin_ro test object
                obj = new ObjectInfo(0x300E, "si0_rw sin_ro test object", ObjectCode.Record);
                // Subindex 0 is writable while subindices 1 to 3 are read-only, which is the
                // access split this object tests.
                obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, null));
                obj.AddEntry(new EntryInfo(obj, 1, "RO SI1", "UINT", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 2, "RO SI2", "UINT", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 3, "RO SI3", "UINT", EntryFlags.RO, null));
                collection.Add(obj);

                // 300F, si0_rw sin_ro test object
                obj = new ObjectInfo(0x300F, "si0_rw sin_ro test object", "UINT16", (byte)3, EntryFlags.RO, null);
                // Here the same split is built with the typed-array constructor: UINT16 elements
                // flagged RO, plus an explicit RW subindex 0.
                obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, null));
                collection.Add(obj);

                // 3010, si0_ro sin_wo test object
                obj = new ObjectInfo(0x3010, "si0_ro sin_wo test object", ObjectCode.Record);
                // This record has no explicit subindex 0, and its three entries are write-only.
                obj.AddEntry(new EntryInfo(obj, 1, "WO SI1", "UINT", EntryFlags.WO, null));
                obj.AddEntry(new EntryInfo(obj, 2, "WO SI2", "UINT", EntryFlags.WO, null));
                obj.AddEntry(new EntryInfo(obj, 3, "WO SI3", "UINT", EntryFlags.WO, null));
                collection.Add(obj);

                // 3012, si0_rw sin_ro test object
                obj = new ObjectInfo(0x3012, "si0_rw sin_ro test object", ObjectCode.Record);
                obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, null));
                obj.AddEntry(new EntryInfo(obj, 1, "RO SI1", "UINT", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 2, "RO SI2", "UINT", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 3, "RO SI3", "UINT", EntryFlags.RO, null));
                collection.Add(obj);

                // 3013, BitArray32 var
                collection.Add(new ObjectInfo(0x3013, "BitArr32 Variable Object", "BITARR32", EntryFlags.RW, null));

                // 3014, BitArray16 var
                collection.Add(new ObjectInfo(0x3014, "BitArr16 Variable Object", "BITARR16", EntryFlags.RW, null));

                // 3015, BitArray8 var
                collection.Add(new ObjectInfo(0x3015, "BitArr8 Variable Object", "BITARR8", EntryFlags.RW, null));

                // 3016 -- Empty Record Object only sub0
                obj = new ObjectInfo(0x3016, "empty record object", ObjectCode.Record);
                // Only subindex 0 exists, holding 00, so the record has no data entries.
                obj.AddEntry(new EntryInfo(obj, 0, null, null, EntryFlags.RW, "00"));
                collection.Add(obj);

                // 3017, EoE send data
                collection.Add(new ObjectInfo(0x3017, "EoE send data", "ARRAY [0..0] OF BYTE", EntryFlags.RW, string.Empty));

                // 3018, String object
                collection.Add(new ObjectInfo(0x3018, "string object", "STRING(30)", EntryFlags.RW, null));

                // 3019, Explicit Device ID object
                collection.Add(new ObjectInfo(0x3019, "Explicit Device ID", "UINT16", EntryFlags.RW, null));

                // 301A, Trigger ESM transition test object
                obj = new ObjectInfo(0x301A, "Trigger ESM transition test object", ObjectCode.Record);
                // An 8-bit padding at subindex 2 places the UINT16 status code after the UINT8
                // status.
                obj.AddEntry(new EntryInfo(obj, 1, "Requested AL Status", "UINT8", EntryFlags.RW, null));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 2, 8));
                obj.AddEntry(new EntryInfo(obj, 3, "Requested AL Status Code", "UINT16", EntryFlags.RW, null));
                collection.Add(obj);

                // 301B, BIT9-16
                obj = new ObjectInfo(0x301B, "BitTypes", ObjectCode.Record);
                // This extends the 0x3003 pattern beyond one byte: each BITn is followed by 16 - n
                // padding bits, from BIT9 with 7 down to BIT15 with 1, and BIT16 needs none.
                obj.AddEntry(new EntryInfo(obj, 1, "BIT9", "BIT9", EntryFlags.RW, null));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 2, 7));
                obj.AddEntry(new EntryInfo(obj, 3, "BIT10", "BIT10", EntryFlags.RW, null));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 4, 6));
                obj.AddEntry(new EntryInfo(obj, 5, "BIT11", "BIT11", EntryFlags.RW, null));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 6, 5));
                obj.AddEntry(new EntryInfo(obj, 7, "BIT12", "BIT12", EntryFlags.RW, null));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 8, 4));
                obj.AddEntry(new EntryInfo(obj, 9, "BIT13", "BIT13", EntryFlags.RW, null));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 10, 3));
                obj.AddEntry(new EntryInfo(obj, 11, "BIT14", "BIT14", EntryFlags.RW, null));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 12, 2));
                obj.AddEntry(new EntryInfo(obj, 13, "BIT15", "BIT15", EntryFlags.RW, null));
                obj.AddEntry(EntryInfo.CreatePadding(obj, 14, 1));
                obj.AddEntry(new EntryInfo(obj, 15, "BIT16", "BIT16", EntryFlags.RW, null));
                collection.Add(obj);

                #region 6000/6020
                // The test application adds a Counter Overrun variable to the input counter and a
                // second output counter at 0x7030.
                collection.Add(new ObjectInfo(0x6000, "InputCounter", "UINT32", EntryFlags.RO | EntryFlags.TXPDO, null));
                collection.Add(new ObjectInfo(0x6020, "Counter Overrun", "UINT16", EntryFlags.RO | EntryFlags.TXPDO, null));
                #endregion

                #region 7010/7030
                collection.Add(new ObjectInfo(0x7010, "OutputCounter", "UINT32", EntryFlags.RW | EntryFlags.RXPDO, null));

                collection.Add(new ObjectInfo(0x7030, "Output Counter 1", "UINT32", EntryFlags.RW | EntryFlags.RXPDO, null));
                #endregion

                #region 8000
                // Each entry is a read-only BOOL without default, named after a configuration
                // switch. Some names come from SettingNames constants and the rest are literal
                // strings.
                obj = new ObjectInfo(0x8000, "StackConfiguration", ObjectCode.Record);
                obj.AddEntry(new EntryInfo(obj, 1, SettingNames.EepromEmulation, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 2, SettingNames.EL9800_HW, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 3, "MCI_HW", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 4, SettingNames.FC1100_HW_WIN32, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 5, "CONTROLLER_16BIT", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 6, "CONTROLLER_32BIT", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 7, SettingNames.PIC18uController, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 8, SettingNames.PIC24uController, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 9, SettingNames.Esc16BitAccess, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 10, SettingNames.Esc32BitAccess, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 11, "MBX_16BIT_ACCESS", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 12, "BIG_ENDIAN_16BIT", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 13, "BIG_ENDIAN_FORMAT", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 14, "EXT_DEBUGER_INTERFACE", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 15, "UC_SET_ECAT_LED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 16, "ESC_SUPPORT_ECAT_LED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 17, "AL_EVENT_ENABLED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 18, "DC_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 19, "ECAT_TIMER_INT", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 20, "INTERRUPTS_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 21, SettingNames.TestApplication, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 22, SettingNames.TestApplicationReducedMemory, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 23, "EL9800_APPLICATION", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 24, SettingNames.Cia402SampleApplication, "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 25, "SAMPLE_APPLICATION", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 26, "SAMPLE_APPLICATION_INTERFACE", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 27, "MAILBOX_QUEUE", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 28, "AOE_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 29, "COE_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 30, "COMPLETE_ACCESS_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 31, "SEGMENTED_SDO_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 32, "SDO_RES_INTERFACE", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 33, "BACKUP_PARAMETER_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 34, "STORE_BACKUP_PARAMETER_IMMEDIATELY", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 35, "DIAGNOSIS_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 36, "EMERGENCY_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 37, "VOE_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 38, "SOE_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 39, "EOE_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 40, "STATIC_ETHERNET_BUFFER", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 41, "FOE_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 42, "MAILBOX_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 43, "BOOTSTRAPMODE_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 44, "OP_PD_REQUIRED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 45, "ESC_SM_WD_SUPPORTED", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 46, "STATIC_OBJECT_DIC", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 47, "ESC_EEPROM_ACCESS_SUPPORT", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 48, "EXPLICIT_DEVICE_ID", "BOOL", EntryFlags.RO, null));
                obj.AddEntry(new EntryInfo(obj, 49, "CHECK_SM_PARAM_ALIGNMENT", "BOOL", EntryFlags.RO, null));
                collection.Add(obj);
                #endregion

                // The ESM variables at 0xA000 exist only with DC, the same condition as the 0x1AFF
                // mapping above.
                if ((bool)SlaveSettings[SettingNames.DcSupported].FormattedValue)
                {
                    #region 0xA000
                    //A000 ESM variables
                    obj = new ObjectInfo(0xA000, "ESM variables", ObjectCode.Record);

                    // One shared default string is passed to every ESM entry below.
                    string dummyDefaultData = string.Empty;
                    obj.AddEntry(new EntryInfo(obj, 1, "nEcatStateTrans", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 2, "EsmTimeoutCounter", "INT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 3, "i16WaitForPllRunningTimeout", "INT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 4, "i16WaitForPllRunningCnt", "INT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 5, "u16LocalErrorCode", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 6, "bApplEsmPending", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 7, "bEcatWaitForAlControlRes", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 8, "bEcatOutputUpdateRunning", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 9, "bEcatInputUpdateRunning", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 10, "bEcatFirstOutputsReceived", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 11, "bLocalErrorFlag", "BOOL", EntryFlags.RO, dummyDefaultData));
                    // The paddings at 12 and 22 are followed by jumps to subindices 17 and 33, so
                    // the three groups of variables start at 1, 17 and 33.
                    obj.AddEntry(EntryInfo.CreatePadding(obj, 12, 2));
                    obj.AddEntry(new EntryInfo(obj, 17, "WdTrigger", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 18, "bDcSyncActive", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 19, "bEscIntEnabled", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 20, "bDcRunning", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 21, "bSmSyncSequenceValid", "BOOL", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(EntryInfo.CreatePadding(obj, 22, 3));
                    obj.AddEntry(new EntryInfo(obj, 33, "EcatWdValue", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 34, "EcatWdCounter", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 35, "Sync0WdCounter", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 36, "Sync0WdValue", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 37, "Sync1WdCounter", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 38, "Sync1WdValue", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 39, "LatchInputSync0Value", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 40, "u16SmSync0Value", "UINT", EntryFlags.RO, dummyDefaultData));
                    obj.AddEntry(new EntryInfo(obj, 41, "u16SmSync0Counter", "UINT", EntryFlags.RO, dummyDefaultData));
                    collection.Add(obj);
                    #endregion
                }

                #region A001
                // The function-call records A001 and A002 hold read-write UINT32 entries without
                // defaults.
                obj = new ObjectInfo(0xA001, "Process data function calls", ObjectCode.Record);
                obj.AddEntry(new EntryInfo(obj, 1, "PDO OutputMapping", "UINT32", EntryFlags.RW, null));
                obj.AddEntry(new EntryInfo(obj, 2, "APPL Application", "UINT32", EntryFlags.RW, null));
                obj.AddEntry(new EntryInfo(obj, 3, "PDO InputMapping", "UINT32", EntryFlags.RW, null));
                collection.Add(obj);
                #endregion
                #region A002
                obj = new ObjectInfo(0xA002, "Function calls", ObjectCode.Record);
                obj.AddEntry(new EntryInfo(obj, 1, "EcatCheckTimer", "UINT32", EntryFlags.RW, null));
                collection.Add(obj);
                #endregion
                #region F000/F010

                // F000
                obj = new ObjectInfo();
                obj.Index = 0xF000;
                obj.ReqObjectCode = ObjectCode.Record;
                obj.Name = "Modular Device Profile";

                obj.AddEntry(new EntryInfo(obj, 1, "Index distance", "UINT16", EntryFlags.RO, "1000"));
                // The test application's MDP object allows zero modules, and its profile list has
                // a single zero entry.
                obj.AddEntry(new EntryInfo(obj, 2, "Maximum number of modules", "UINT16", EntryFlags.RO, "0000"));
                collection.Add(obj);

                // F010
                obj = new ObjectInfo();
                obj.Index = 0xF010;
                obj.ReqObjectCode = ObjectCode.Array;
                obj.Name = "Module Profile List";

                obj.AddEntry(new EntryInfo(obj, 1, string.Empty, "UINT32", EntryFlags.RO, "00000000"));
                collection.Add(obj);
                #endregion

            }
            else if (Application != null)
            {
                // add the objects of the current application/device
                foreach (ObjectInfo o in Application.ObjectDictionary)
                {
                    // Application objects are added only where the general part has not taken the
                    // index, so the project's own 0x1018 or 0x1C32 stays in place of an
                    // application-defined one.
                    if (!collection.Contains(o.Index))
                    {
                        collection.Add(o);
                    }
                }
                // The (ushort) unboxing requires the size settings to be boxed ushorts, whereas
                // other blocks read them through Convert. Empty assignment arrays are added only
                // with some process data and only where the application defines none.
                if ((ushort)SlaveSettings[SettingNames.MaxPdInSize].FormattedValue > 0 || (ushort)SlaveSettings[SettingNames.MaxPdOutSize].FormattedValue > 0)
                {
                    // When the application's dictionary requires PDO assignment, subindex 0 can
                    // also be written in PreOp; otherwise it is read-only.
                    EntryFlags pdoEntryFlags = Application.ObjectDictionary.PdoAssignRequired ? EntryFlags.RO | EntryFlags.WritePreOp : EntryFlags.RO;
                    if (!collection.Contains(0x1C12))
                    {
                        // These arrays carry only subindex 0, built with the four-argument
                        // EntryInfo form without name or default, and use names different from the
                        // other branches.
                        obj = new ObjectInfo(0x1C12, "SyncManager 2 assignment", ObjectCode.Array);
                        obj.AddEntry(new EntryInfo(obj, 0, "UINT8", pdoEntryFlags));
                        collection.Add(obj);
                    }
                    if (!collection.Contains(0x1C13))
                    {
                        obj = new ObjectInfo(0x1C13, "SyncManager 3 assignment", ObjectCode.Array);
                        obj.AddEntry(new EntryInfo(obj, 0, "UINT8", pdoEntryFlags));
                        collection.Add(obj);
                    }
                }
                // These assignments replace the profiles and increments computed from the
                // device-type setting at the start, so in this branch the application's dictionary
                // decides them.
                collection.Name = Application.Name;
                collection.DeviceProfile = Application.ObjectDictionary.DeviceProfile;
                collection.ModuleProfile = Application.ObjectDictionary.ModuleProfile;
                collection.ObjectIndexIncrement = Application.ObjectDictionary.ObjectIndexIncrement;
                collection.PdoMappingObjectIndexIncrement = Application.ObjectDictionary.PdoMappingObjectIndexIncrement;
            }
            #endregion

            // Without mailbox support the assignment objects are renumbered two lower: 0x1C12
            // becomes 0x1C10 and 0x1C13 becomes 0x1C11, whichever branch created them.
            if (!Convert.ToBoolean(SlaveSettings[SettingNames.MailboxSupported].FormattedValue))
            {
                // A copy is moved; the object may be the application's own.
                foreach (ushort index in new ushort[] { 0x1C12, 0x1C13 }.Where(x => collection.Contains(x)))
                {
                    // Where runs over a fixed two-element array, so removing and adding in the
                    // loop body does not disturb the enumeration. Each Contains check is evaluated
                    // lazily, just before its index is handled.
                    ObjectInfo assign = collection[index].Copy();
                    // The copy takes the new index, Remove drops the original under its old index,
                    // and the copy is then added under the new one.
                    assign.Index = (ushort)(index - 2);
                    collection.Remove(index);
                    collection.Add(assign);
                }
            }

            // Additional objects are merged after the renumbering, so one at 0x1C12 keeps that
            // index even without mailbox support. Where the index is already taken, the existing
            // object stays.
            if (_AdditionalObjects != null)
            {
                foreach (ObjectInfo o in _AdditionalObjects)
                {
                    if (!collection.Contains(o.Index))
                    {
                        collection.Add(o);
                    }
                    else
                    {
                        // The format writes the skipped index in hex after a literal 0x, for
                        // example 0x1018.
                        Logger.Instance.AppendToLogger(LogLevel.Info, "The additional object 0x{0:X} is already defined in the application OD", o.Index);
                    }
                }
            }

            // Each call builds a new collection from the current settings, so calling it again
            // after a settings change reflects the new values.
            return collection;
        }
    }
}
