// Stand-in for the maker's licensing library (ZalreRia.HardwareLicensing), which is not to be had:
// only the types and members that the deployment and the wizard name.
using System;

namespace ZalreRia.HardwareLicensing.DataTypes
{
    public enum DeviceType
    {
        None,
        I110,
        TD110,
        ISGG,
        ISGG2,
        TALBETOR,
        TALBETOR2,
        Emp10,
        Emp13,
        ISeries,
        ISeries2,
        Indi7,
        Indi,
        I12Plus,
        I13Plus,
        I15Plus,
        I16Plus
    }

    [Flags]
    public enum LicensedOptions
    {
        none = 0,
        IR = 1,
        Locked = 2
    }

    [Flags]
    public enum LicensedOptions2 : long
    {
        none = 0
    }

    public enum LanguagePack
    {
        None = 0
    }
}
