/*
 * Defines two enums, both with zero meaning none: a 16-bit mask whose option bits can be combined,
 * and a byte holding one language pack.
 */
namespace ZalreRia.ISeriesPlus.Proxy
{
    /// <summary>
    /// Each member is a distinct power of two, so Bluetooth | Wlan gives 6.
    /// </summary>
    [System.Flags]
    public enum LicensedOptions : ushort
    {
        None = 0,
        EyeTracker = 1,
        Bluetooth = 2,
        Wlan = 4,
        IR = 8,
        SpeechGeneratingDevice = 16,
        Communicator = 32,
        Compass = 64,
        Metacom = 128,
        Communicator5 = 256,
        Snap = 512,
        Grid3 = 1024,
        LookToLearn = 2048,
        LookToRead = 4096,
        BoardmakerActivityPlayer = 8192,
    }

    /// <summary>
    /// Values run in sequence rather than as bits, so they are not meant to be combined.
    /// </summary>
    public enum LanguagePack : byte
    {
        None = 0,
        US_Eng = 1,
        UK_Eng = 2,
        GER = 3,
        NO = 4,
        SE = 5,
        NL = 6,
        DK = 7,
        FR = 8,
        Spanish = 9,
        IT = 10,
        Brazilian = 11,
        FI = 12,
        JP = 13,
        CN = 14,
    }
}
