/*
 * Bit flags in a 64-bit enum, each member a distinct single bit from 0x1 to 0x8000, so any set of
 * them combines with bitwise OR and is tested with a mask or HasFlag.
 */
using System;

namespace ET9300Utilities.ApplicationHandler.Tests
{
    [Flags]
    public enum TestFlags : ulong
    {
        none = 0x0,
        rP_optional = 0x1,
        rS_optional = 0x2,
        rO_optional = 0x4,
        wP_optional = 0x8,
        wS_optional = 0x10,
        wO_optional = 0x20,
        PartialObject = 0x40,
        DefaultShallBeOnline = 0x80,
        IgnoreBitLength = 0x100,
        CompleteAccessMandatory = 0x200,
        PaddingOrDefined = 0x400,
        PdoMappingFlagOptional = 0x800,
        IgnoreObject = 0x1000,
        IgnoreBitOffset = 0x2000,
        RxPdoMappingFlagOptional = 0x4000,
        TxPdoMappingFlagOptional = 0x8000
    }
}
