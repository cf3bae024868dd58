// Stand-in for the maker's licence key check (ZalreRia.HardwareLicensing). The check stays in
// force: no key and no serial/key pair passes it, and the decoding members, which read only a key
// that passed, refuse every key the same way.
using System;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.HardwareLicensing.LicenseKeyGenerator
{
    public class LicenseKeyGenerator
    {
        public bool ValidateLicenseKey(string licenseKey, string serialNumber)
        {
            return false;
        }

        public int GetLicenseKeyVersion(string licenseKey)
        {
            throw Refused();
        }

        public LanguagePack GetLanguagePack(string licenseKey)
        {
            throw Refused();
        }

        public int GetLcid(string licenseKey)
        {
            throw Refused();
        }

        public LicensedOptions GetLicensedOptions(string licenseKey)
        {
            throw Refused();
        }

        public LicensedOptions2 GetLicensedOptions2(string licenseKey)
        {
            throw Refused();
        }

        private static ArgumentException Refused()
        {
            return new ArgumentException("The licence key is not valid.", "licenseKey");
        }
    }
}
