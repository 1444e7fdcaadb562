/*
 * Enumerations for object dictionary entries: object code, required category, access and mapping
 * flags, spreadsheet column identifiers and data type codes. They carry no state or methods, and
 * many members are aliases that share another member's value.
 */
using ET9300Utilities.ApplicationHandler.Tests;
using System;

namespace ET9300Utilities.ApplicationHandler
{
    #region uint32 ObjectType

    /// <summary>
    /// Object code (DS-301, V4)
    /// </summary>
    public enum ObjectCode
    {
        /// <summary>
        /// undefined object code, EasySpecIndex feature only
        /// </summary>
        NotSet = 0x00,

        /// <summary>
        /// DS-301
        /// </summary>
        Variable = 0x7,

        /// <summary>
        /// DS-301
        /// </summary>
        Array = 0x8,

        /// <summary>
        /// DS-301
        /// </summary>
        Record = 0x9
    }
    #endregion

    #region EntryFlags and more

    public enum EntryRequired
    {
        nd = 0,
        None = nd,
        /// <summary>
        /// None reuses the value of nd, so the count goes on from 0 and m, o, c and r are 1 to 4.
        /// </summary>
        m,
        o,
        c,
        r
    }

    /// <summary>
    /// Base members are single bits, so they combine with bitwise OR; for example ronly | wP is 0x7
    /// | 0x8 = 0xF, the value of PreOP.
    /// </summary>
    [Flags]
    public enum EntryFlags
    {
        none = 0,
        rP = 0x1,
        rS = 0x2,
        rO = 0x4,
        ronly = rP | rS | rO,
        wP = 0x8,
        wS = 0x10,
        wO = 0x20,
        wonly = wP | wS | wO,
        rw = ronly | wonly,
        mapRxPDO = 0x40,
        mapTxPDO = 0x80,
        backup = 0x100,
        setting = 0x200,
        /// <summary>
        /// From here on the members only rename or combine the bits above and add no new bit, so a
        /// value with several names may print as any of them with ToString.
        /// </summary>
        ReadOnly = ronly,
        Mappable = mapRxPDO | mapTxPDO,
        PreOP = ronly | wP,
        None = none,
        RO = ronly,
        WO = wonly,
        RW = rw,
        ReadPreOp = rP,
        ReadPreop = rP,
        ReadSafeOp = rS,
        ReadSafeop = rS,
        ReadOp = rO,
        WritePreOp = wP,
        WritePreop = wP,
        WriteSafeOp = wS,
        WriteSafeop = wS,
        WriteOp = wO,
        RXPDO = mapRxPDO,
        TXPDO = mapTxPDO,
        Backup = backup,
        Setting = setting
    }

    #endregion

    #region ObjectDictionary columns

    /// <summary>
    /// Members without a value count on from the member before, and each upper-case alias reuses
    /// the previous value, so Index and INDEX are 0, Subindex and SI are 1, and MinValue and
    /// MIN_VALUE are 19.
    /// </summary>
    public enum ColumnType : uint
    {
        Index,
        INDEX = Index,
        Subindex,
        SI = Subindex,
        Name,
        NAME = Name,
        Comment,
        DESCRIPTION = Comment,
        Category,
        M_O_C = Category,
        DataType,
        DATATYPE = DataType,
        Access,
        ACCESS = Access,
        RxTxMappable,
        RXPDO = RxTxMappable,
        Backup,
        NV = Backup,
        Setting,
        EXT_NV = Setting,
        DefaultData,
        DEFAULT = DefaultData,
        MaxData,
        MAX = MaxData,
        MinData,
        MIN = MinData,
        ObjectCode,
        OBJECT_CODE = ObjectCode,
        CoEReadCallback,
        COE_READ = CoEReadCallback,
        CoEWriteCallback,
        COE_WRITE = CoEWriteCallback,
        TestFlags,
        TEST_FLAGS = TestFlags,
        DefaultValue,
        DEFAULT_VALUE = DefaultValue,
        MaxValue,
        MAX_VALUE = MaxValue,
        MinValue,
        MIN_VALUE = MinValue
    }
    #endregion

    #region CoE data types

    /// <summary>
    /// CoE data type codes (index of the data type object)
    /// </summary>
    public enum DataType : ushort
    {
        NULL = 0x0000,
        UNSIGNED32 = 0x0007
    }
    #endregion
}
