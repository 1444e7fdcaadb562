/*
 * Builds the RxPDO and TxPDO mapping objects for an object dictionary. Process-data entries are
 * collected for each direction and grouped by a module index derived from their object index. They
 * are then packed into record objects, whose subindices each hold an index/subindex/bit-length
 * reference, and numbered into 0x1600–0x17FF and 0x1A00–0x1BFF. The internal
 * CreatePdoMappingObjects drives the flow: CreateModulePdList (using GetProcessDataEntries and
 * GetModuleIdx), then the private overload for each module, which opens every record with
 * CreateDummyPdoMapObject. The Rx pass runs before the Tx pass and reuses the same arrays, and the
 * largest number of records any module needs in either pass sets one shared index stride.
 */
namespace ET9300Utilities.ApplicationHandler
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// This class creates the PDO mapping objects, it will help to create order of the PDO mapping 
	/// objects before pdo mapping objects can be merged with object dictionary.
	/// 
	/// alot of conventions are checked can be made in this class.
	/// 
	/// </summary>
	public class PdoMappingObjectHandler
	{
		/// <summary>
		/// Sizes the per-module arrays, so module indices 0–254 are accepted, and also caps
		/// Entries.NumEntries of a single mapping record.
		/// </summary>
		private const int numOfModules = 255;

		/// <summary>
		/// Returns the numbered records in this order: Rx modules, Rx device, Tx modules, Tx
		/// device. profileNo and objIdxOffset choose the module grouping through GetModuleIdx, and
		/// AlignBytes sets the padding boundary. The Index and Name of the returned ObjectInfo
		/// instances are rewritten here.
		/// </summary>
		internal static List<ObjectInfo> CreatePdoMappingObjects(ObjectInfoCollection oD, ILogger logger, ushort profileNo, ushort objIdxOffset, ushort AlignBytes)
		{
			System.Collections.Generic.List<ObjectInfo> retVal = new System.Collections.Generic.List<ObjectInfo>();
            System.Collections.Generic.List<ObjectInfo>[] listOfRxPdoMapObjs = new List<ObjectInfo>[numOfModules];
            System.Collections.Generic.List<ObjectInfo>[] listOfTxPdoMapObjs = new List<ObjectInfo>[numOfModules];
            System.Collections.Generic.List<ObjectInfo> deviceRxPdoMapObjs = new List<ObjectInfo>();
            System.Collections.Generic.List<ObjectInfo> deviceTxPdoMapObjs = new List<ObjectInfo>();
			// Largest record count of any single module over both passes, used as the index
			// stride; it starts at 1 so the stride is never zero.
			ushort maxNum = 1;

			System.Collections.Generic.List<EntryInfo>[] ModuleRxListEntries = new List<EntryInfo>[numOfModules];
			System.Collections.Generic.List<EntryInfo> deviceRxList = null;

            // deviceRxList stays null if no entry falls outside module numbering; the overload
            // below treats null as an empty list.
            CreateModulePdList(oD, ref ModuleRxListEntries, ref deviceRxList, "RxPdo", profileNo, objIdxOffset, logger);

			deviceRxPdoMapObjs = CreatePdoMappingObjects(deviceRxList, "RxPdo", logger, AlignBytes);

			// Every slot ends up with a list, empty for modules without entries, so the numbering
			// loops need no null checks.
			for (int i = 0; i < ModuleRxListEntries.Length; i++)
			{
				listOfRxPdoMapObjs[i] = CreatePdoMappingObjects(ModuleRxListEntries[i], "RxPdo", logger, AlignBytes);
				if (listOfRxPdoMapObjs[i].Count > maxNum)
				{
					maxNum = (ushort)listOfRxPdoMapObjs[i].Count;
				}
			}

			// Fresh array and null device list for the Tx pass; from here on the Rx-named
			// variables hold Tx entries.
			ModuleRxListEntries = new List<EntryInfo>[numOfModules];
			deviceRxList = null;
            CreateModulePdList(oD, ref ModuleRxListEntries, ref deviceRxList, "TxPdo", profileNo, objIdxOffset, logger);

			deviceTxPdoMapObjs = CreatePdoMappingObjects(deviceRxList, "TxPdo", logger, AlignBytes);

            for (int i = 0; i < ModuleRxListEntries.Length; i++)
			{
				listOfTxPdoMapObjs[i] = CreatePdoMappingObjects(ModuleRxListEntries[i], "TxPdo", logger, AlignBytes);
				if (listOfTxPdoMapObjs[i].Count > maxNum)
				{
					maxNum = (ushort)listOfTxPdoMapObjs[i].Count;
				}
			}

			for (int i = 0; i < listOfRxPdoMapObjs.Length; i++)
			{
				// Each module owns a block of maxNum consecutive indices, so its position does not
				// depend on how many records earlier modules used. For example, maxNum 3 places
				// module 2 at 0x1606–0x1608.
				ushort nextIdx = (ushort)(0x1600 + (i * maxNum));
				foreach (ObjectInfo oi in listOfRxPdoMapObjs[i])
				{
					// Stops this module's records once the Rx area is used up; later modules start
					// even higher and are stopped the same way.
					if (nextIdx > 0x17FF)
					{
						if (logger != null)
						{
							logger.NewMessage("Failed to add PDO mapping objects the last index (0x17FF) was reached.");
						}
						break;
					}

					oi.Index = nextIdx;
					if (oi.IsNameDefined)
					{
						// [PDO_CNT] becomes the offset from the area start, e.g. index 0x1607
						// gives 7.
						oi.Name = oi.Name.Replace("[PDO_CNT]", (nextIdx - 0x1600).ToString());
					}

					retVal.Add(oi);
					nextIdx++;
				}
			}

			if (deviceRxPdoMapObjs.Count > 0)
			{
				// Only the first device-level Rx record is placed, at the last Rx index; its
				// counter is 0x17FF - 0x1600 = 511.
				deviceRxPdoMapObjs[0].Index = 0x17FF;
				if (deviceRxPdoMapObjs[0].IsNameDefined)
				{
					deviceRxPdoMapObjs[0].Name = deviceRxPdoMapObjs[0].Name.Replace("[PDO_CNT]", 511.ToString());
				}

				retVal.Add(deviceRxPdoMapObjs[0]);
			}

			for (int i = 0; i < listOfTxPdoMapObjs.Length; i++)
			{
				// Tx numbering mirrors Rx with the same stride, so module i's Rx and Tx blocks sit
				// at the same offset from their area start.
				ushort nextIdx = (ushort)(0x1A00 + (i * maxNum));
				foreach (ObjectInfo oi in listOfTxPdoMapObjs[i])
				{
					if (nextIdx > 0x1BFF)
					{
						if (logger != null)
						{
							logger.NewMessage("Failed to add PDO mapping objects the last index (0x1BFF) was reached.");
						}
						break;
					}

					oi.Index = nextIdx;
					if (oi.IsNameDefined)
					{
						oi.Name = oi.Name.Replace("[PDO_CNT]", (nextIdx - 0x1A00).ToString());
					}

					retVal.Add(oi);
					nextIdx++;
				}
			}

			if (deviceTxPdoMapObjs.Count > 0)
			{
				// The counter is again 0x1BFF - 0x1A00 = 511.
				deviceTxPdoMapObjs[0].Index = 0x1BFF;
				if (deviceTxPdoMapObjs[0].IsNameDefined)
				{
					deviceTxPdoMapObjs[0].Name = deviceTxPdoMapObjs[0].Name.Replace("[PDO_CNT]", 511.ToString());
				}

				retVal.Add(deviceTxPdoMapObjs[0]);
			}

			return retVal;
		}

		private static ObjectInfo CreateDummyPdoMapObject(EntryInfo mapentry, string rxtxPdo)
		{
			ObjectInfo retVal = new ObjectInfo();
			// Placeholder index; the caller overwrites it during numbering.
			retVal.Index = 0x0001;
			retVal.ReqObjectCode = ObjectCode.Record;

			EntryInfo ei = new EntryInfo(retVal);
			ei.Subindex = 0;
			ei.Flags = EntryFlags.ronly;
			retVal.AddEntry(ei);

			// A name taken from the opening entry's object is replaced by the generic one once
			// entries of a second object join the record.
			if (mapentry.Object.IsNameDefined)
			{
				retVal.Name = string.Format("{0} process data mapping", mapentry.Object.Name);
			}
			else if (rxtxPdo == "RxPdo")
			{
				retVal.Name = "Output mapping [PDO_CNT]";
			}
			else if (rxtxPdo == "TxPdo")
			{
				retVal.Name = "Input mapping [PDO_CNT]";
			}
			else
			{
				retVal.Name = rxtxPdo + " mapping [PDO_CNT]";
			}

			return retVal;
		}

        /// <summary>
        /// Packs entries, in list order, into records under the 255-entry cap. Each mapped entry
        /// adds one reference subindex, or several if it is split, and bitCounter tracks the mapped
        /// bits of the current record. A record is closed, with alignment padding, when the next
        /// entry would not fit. Null or empty input returns an empty list; otherwise at least one
        /// record is returned.
        /// </summary>
        private static List<ObjectInfo> CreatePdoMappingObjects(List<EntryInfo> entries, string rxtxPdo, ILogger logger, ushort AlignBytes)
        {
            List<ObjectInfo> retVal = new List<ObjectInfo>();

            if (entries == null || entries.Count == 0)
            {
                return retVal;
            }
            ObjectInfo oi = CreateDummyPdoMapObject(entries[0], rxtxPdo);
            // lastEntryIdx is the object index of the previous entry in this record, with 0
            // meaning none yet. lastMapIdx is the next free subindex, starting at 1 after the
            // subindex 0 entry.
            ushort lastEntryIdx = 0;
            ushort lastMapIdx = 1;

            bool listFull = false;
            UInt32 bitCounter = 0;

            foreach (EntryInfo ei in entries)
            {
                // Entries longer than 60960 bits are logged and get no reference at all.
                if (60960 < ei.Bitlength)
                {
                    if (logger != null)
                    {
                        logger.NewMessage(MessageType.Error, "0x" + ei.Object.Index.ToString("X") + "." +
                                            ei.Subindex.ToString() + " cannot be referenced (the bitlength '" +
                                            ei.Bitlength.ToString() + "' is too large for one PDO mapping object)");
                    }
                    continue;
                }

                bool nextOiRequired = false;

                if (oi.Entries.NumEntries > 0)
                {
                    // requMappingEntries is the number of free slots. actualMapEnties estimates
                    // the slots this entry needs: 1 up to 248 bits, 2 for exactly 240, else
                    // Bitlength / 248 + 1; e.g. 600 bits gives 3, matching the 240 + 240 + 120
                    // split below.
                    int requMappingEntries = numOfModules - oi.Entries.NumEntries;
                    // With no free slot the estimate stays 255, which exceeds the free count and
                    // forces a new record.
                    int actualMapEnties = numOfModules;
                    if (requMappingEntries > 0)
                    {
                        if (ei.Bitlength == 240)
                        {
                            actualMapEnties = 2;
                        }
                        else if (ei.Bitlength <= 248)
                        {
                            actualMapEnties = 1;
                        }
                        else
                        {
                            actualMapEnties = (ei.Bitlength / 248) + 1;
                        }
                    }

                    if (actualMapEnties > requMappingEntries)
                    {
                        nextOiRequired = true;
                    }
                }

                if (nextOiRequired)
                {
                    // Pads only when more than one slot is free and the mapped bits are not a
                    // multiple of AlignBytes * 8.
                    if ((numOfModules - oi.Entries.NumEntries) > 1 && (bitCounter % (AlignBytes * 8)) > 0)
                    {
                        // calculate alignment padding
                        EntryInfo padding = new EntryInfo(oi);
                        padding.DataTypeId = (int)DataType.UNSIGNED32;
                        padding.Bitlength = 32;
                        padding.Flags = EntryFlags.ronly;
                        padding.Subindex = lastMapIdx;

                        int paddingBits = 0;
                        // Both branches give the bits missing to the next boundary, e.g.
                        // AlignBytes 2 and 40 bits: 40 % 16 = 8, so 8 bits of padding.
                        if (bitCounter < (AlignBytes * 8))
                        {
                            paddingBits = (int)((AlignBytes * 8) - bitCounter);
                        }
                        else
                        {
                            paddingBits = (int)((AlignBytes * 8) - (bitCounter % (AlignBytes * 8)));
                        }

                        // A padding reference carries only a bit length, with index and subindex
                        // zero.
                        UInt32 padBits = (uint)paddingBits;

                        padding.Comment = "Padding entry (" + paddingBits.ToString() + "Bit)";

                        // important change endianess for proper hex dump
                        padBits = BaseDataTypeHandler.uintSwap(padBits);
                        padding.DefaultData = padBits.ToString("X").PadLeft(8, '0');

                        oi.AddEntry(padding);
                    }

                    // add the object to the list, and create a new mapping object
                    retVal.Add(oi);
                    // The new record is named after ei's object and restarts bit counting and
                    // subindices; ei itself is mapped into it below.
                    bitCounter = 0;
                    oi = CreateDummyPdoMapObject(ei, rxtxPdo);
                    lastEntryIdx = 0;
                    lastMapIdx = 1;
                }

                // handle text changes
                if (lastEntryIdx != 0 && lastEntryIdx != ei.Object.Index)
                {
                    // The record now mixes objects, so the object-specific name is replaced by the
                    // generic one.
                    if (rxtxPdo == "RxPdo")
                    {
                        oi.Name = "Output mapping [PDO_CNT]";
                    }
                    else if (rxtxPdo == "TxPdo")
                    {
                        oi.Name = "Input mapping [PDO_CNT]";
                    }
                    else
                    {
                        oi.Name = rxtxPdo + " mapping [PDO_CNT]";
                    }
                }
                lastEntryIdx = ei.Object.Index;

                // make sure the referring entry is not overridden when the next max
                // entries exceeds
                ushort lastEntryIdxForRestore = lastMapIdx;
                // Saves the state before this entry so a split that runs out of slots can be
                // undone. Because subindices 0 to lastMapIdx - 1 exist, the entry count then
                // equals this saved subindex.
                uint bitCounterForRestore = bitCounter;

                // next ref entry
                EntryInfo nextEntry = new EntryInfo(oi);
                nextEntry.DataTypeId = (int)DataType.UNSIGNED32;
                nextEntry.Bitlength = 32;
                nextEntry.Flags = EntryFlags.ronly;
                nextEntry.Subindex = lastMapIdx;

                int nextBits = ei.Bitlength;
                // Entries over 248 bits map their first 240 bits here and the rest in follow-up
                // subindices.
                if (ei.Bitlength > 248)
                {
                    nextBits = 240;
                }

                UInt32 bitlengthMapping = 0;
                if (ei.DataTypeId != (int)DataType.NULL)
                {
                    // The value is index << 16 | subindex << 8 | bit length, e.g. 0x7000.1 with 8
                    // bits gives 0x70000108. The byte cast keeps only the low 8 bits of the
                    // subindex.
                    bitlengthMapping = ei.Object.Index;
                    bitlengthMapping <<= 8;
                    bitlengthMapping |= (byte)ei.Subindex;
                    bitlengthMapping <<= 8;
                    nextEntry.Comment = "Reference to 0x" + ei.Object.Index.ToString("X") + "." +
                                        ei.Subindex.ToString();
                }
                else
                {
                    // A NULL-type entry yields a gap reference with index and subindex 0 that
                    // carries only its bit length.
                    nextEntry.Comment = "Padding entry (" + nextBits.ToString() + "Bit)";
                }

                bitlengthMapping |= (UInt32)nextBits;

                // important change endianess for proper hex dump, but first combine it
                bitlengthMapping = BaseDataTypeHandler.uintSwap(bitlengthMapping);
                // DefaultData is the byte-swapped value written as 8 hex digits, left-padded with
                // zeros.
                nextEntry.DefaultData = bitlengthMapping.ToString("X").PadLeft(8, '0');

                bitCounter += (uint)nextBits;
                oi.AddEntry(nextEntry);

                lastMapIdx++;

                // write splitted data for large entries
                if (ei.Bitlength > 248)
                {
                    nextBits = ei.Bitlength - 240;
                    // Maps the remainder as length-only references of up to 240 bits each. For 600
                    // bits, 240 went into the first reference, and this loop adds 240 and then
                    // 120, stopping after the piece below 240.
                    while (nextBits >= 0)
                    {
                        bitlengthMapping = 240;
                        if (nextBits > 240)
                        {
                            nextBits -= 240;
                        }
                        else
                        {
                            bitlengthMapping = (uint)nextBits;
                            nextBits = 0;
                        }

                        // Reaching the 255-entry cap during a split sets listFull and abandons the
                        // rest of this entry.
                        if (oi.Entries.NumEntries == numOfModules)
                        {
                            listFull = true;
                            break;
                        }

                        bitCounter += bitlengthMapping;
                        bitlengthMapping = BaseDataTypeHandler.uintSwap(bitlengthMapping);
                        nextEntry = new EntryInfo(oi);
                        nextEntry.DataTypeId = (int)DataType.UNSIGNED32;
                        nextEntry.Bitlength = 32;
                        nextEntry.Flags = EntryFlags.ronly;
                        nextEntry.Subindex = lastMapIdx;
                        nextEntry.Comment = "Following bits for 0x" + ei.Object.Index.ToString("X") + "." +
                                            ei.Subindex.ToString();
                        nextEntry.DefaultData = bitlengthMapping.ToString("X").PadLeft(8, '0');

                        oi.AddEntry(nextEntry);
                        lastMapIdx++;

                        // restore the original byte order
                        bitlengthMapping = BaseDataTypeHandler.uintSwap(bitlengthMapping);

                        if (bitlengthMapping == 0 || bitlengthMapping < 240)
                        {
                            // stop break while loop here
                            nextBits = -1;
                        }
                    }

                    if (listFull)
                    {
                        if (logger != null)
                        {
                            logger.NewMessage(MessageType.Error,
                                    string.Format("Failed to map 0x{0:X}.{1}", ei.Object.Index,
                                                         ei.Subindex));
                        }
                        // Removes entries from the end until the count equals the saved subindex,
                        // which also drops this entry's first reference, and restores the bit
                        // counter.
                        lastMapIdx = lastEntryIdxForRestore;
                        bitCounter = bitCounterForRestore;
                        while (lastEntryIdxForRestore < oi.Entries.Count)
                        {
                            oi.Entries.RemoveAt(oi.Entries.Count - 1);
                        }
                    }
                    else
                    {
                        lastEntryIdxForRestore = lastMapIdx;
                    }
                }
            }

            // The last record gets the same alignment padding as records closed in the loop and is
            // always returned.
            if ((numOfModules - oi.Entries.NumEntries) > 1 && (bitCounter % (AlignBytes * 8)) > 0)
            {
                // calculate alignment padding
                EntryInfo padding = new EntryInfo(oi);
                padding.DataTypeId = (int)DataType.UNSIGNED32;
                padding.Bitlength = 32;
                padding.Flags = EntryFlags.ronly;
                padding.Subindex = lastMapIdx;

                int paddingBits = 0;
                if (bitCounter < (AlignBytes * 8))
                {
                    paddingBits = (int)((AlignBytes * 8) - bitCounter);
                }
                else
                {
                    paddingBits = (int)((AlignBytes * 8) - (bitCounter % (AlignBytes * 8)));
                }

                UInt32 padBits = (uint)paddingBits;

                padding.Comment = "Padding entry (" + paddingBits.ToString() + "Bit)";

                // important change endianess for proper hex dump
                padBits = BaseDataTypeHandler.uintSwap(padBits);
                padding.DefaultData = padBits.ToString("X").PadLeft(8, '0');

                oi.AddEntry(padding);
            }

            // add the object to the list, and create a new mapping object
            retVal.Add(oi);

            return retVal;
        }


        /// <summary>
        /// Sorts the direction's process-data entries into per-module lists using GetModuleIdx.
        /// Index -1 goes to deviceEntries, which is created on first use. Indices at or beyond the
        /// array length are logged and dropped, and slots of modules without entries stay null.
        /// Profile 0x1389 (5001 decimal) enables the extra index ranges in GetProcessDataEntries.
        /// </summary>
        private static void CreateModulePdList(ObjectInfoCollection oD, ref List<EntryInfo>[] moduleListEntries, ref List<EntryInfo> deviceEntries, string rxtxPdo, ushort profileNo, ushort objIdxOffset, ILogger logger)
        {
            List<EntryInfo> processDataEntries = GetProcessDataEntries(oD, rxtxPdo, profileNo == 0x1389);
            foreach (EntryInfo ei in processDataEntries)
            {
                short mo = GetModuleIdx(profileNo, ei.Object.Index, objIdxOffset);
                if (mo < 0)
                {
                    if (deviceEntries == null)
                    {
                        deviceEntries = new List<EntryInfo>();
                    }
                    deviceEntries.Add(ei);
                }
                else
                {
                    if (mo >= moduleListEntries.Length)
                    {
                        if (logger != null)
                        {
                            logger.NewMessage(MessageType.Error, string.Format("The evaluated module index 0x{0:X} for object 0x{1:X} is not valid", mo, ei.Object.Index));
                        }
                    }
                    else
                    {
                        if (moduleListEntries[mo] == null)
                        {
                            moduleListEntries[mo] = new System.Collections.Generic.List<EntryInfo>();
                        }
                        moduleListEntries[mo].Add(ei);
                    }
                }
            }
        }

        /// <summary>
        /// Maps an object index to a module number, with -1 meaning device level. ObjIdxOffset 0
        /// puts everything in module 0, before the range check. For profiles 0x1389 and 0x138B the
        /// low 12 bits are divided by the offset, e.g. 0x7010 with offset 0x10 gives 1. Profile 402
        /// (decimal) first takes the index relative to 0x2000 or 0x6000, leaving 0xE000–0xF000
        /// unchanged.
        /// </summary>
        public static short GetModuleIdx(ushort ProfileNo, ushort ObjIdx, ushort ObjIdxOffset)
        {
            if (ObjIdxOffset == 0)
            {
                return 0;
            }

            // Indices below 0x2000 or above 0xF000 are device level.
            if (ObjIdx < 0x2000 || ObjIdx > 0xF000)
            {
                return -1;
            }
            else
            {
                if (ProfileNo == 0x1389 || ProfileNo == 0x138B)
                {
                    ObjIdx = (ushort)(ObjIdx & 0x0FFF);
                }
                else if (ProfileNo == 402)
                {
                    if (ObjIdx >= 0x2000 && ObjIdx <= 0x5FFF)
                    {
                        ObjIdx = (ushort)(ObjIdx - 0x2000);
                    }
                    else if (ObjIdx >= 0x6000 && ObjIdx <= 0xDFFF)
                    {
                        ObjIdx = (ushort)(ObjIdx - 0x6000);
                    }
                }
                else
                {
                    // if the profile number is unknown we assume is without a module
                    return 0;
                }

                // eval. index 
                return (short)(ObjIdx / ObjIdxOffset);
            }

        }

        /// <summary>
        /// Collects, in OD order, entries whose flags mark them for this direction's mapping. For
        /// profile 5001 it also takes every entry of 0x7000–0x7FFF (Rx) or 0x6000–0x6FFF (Tx). Any
        /// other direction string returns an empty list.
        /// </summary>
        private static List<EntryInfo> GetProcessDataEntries(ObjectInfoCollection OD, string rxtxPdo, bool is5001)
        {
            ushort StartModuleRange = 0;
            ushort StopModuleRange = 0;
            EntryFlags pdoFlag;
            List<EntryInfo> retVal = new List<EntryInfo>();

            if (rxtxPdo == "RxPdo")
            {
                pdoFlag = EntryFlags.mapRxPDO;

                if (is5001)
                {
                    StartModuleRange = 0x7000;
                    StopModuleRange = 0x7FFF;
                }
            }
            else if (rxtxPdo == "TxPdo")
            {
                pdoFlag = EntryFlags.mapTxPDO;

                if (is5001)
                {
                    StartModuleRange = 0x6000;
                    StopModuleRange = 0x6FFF;
                }
            }
            else
            {
                return retVal;
            }

            // go thru each single OD
            foreach (ObjectInfo oi in OD)
            {
                foreach (EntryInfo ei in oi.Entries)
                {
                    // Subindex 0 of non-Variable objects is skipped, as are zero-length entries
                    // below.
                    if (ei.Subindex == 0 && oi.ObjCode != ObjectCode.Variable)
                    {
                        continue;
                    }

                    if (ei.Bitlength == 0)
                    {
                        continue;
                    }

                    if (ei.Flags.HasFlag(pdoFlag))
                    {
                        retVal.Add(ei);
                    }
                    else if (is5001 && oi.Index >= StartModuleRange && oi.Index <= StopModuleRange)
                    {
                        retVal.Add(ei);
                    }
                }
            }

            return retVal;
        }
    }
}
