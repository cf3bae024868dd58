/*
 * Checks a license key and serial number pair, loads the deployment settings XML found under
 * DeployRoot, and turns the key's language and licensed option flags into a language culture and a
 * set of configuration names in ConfigurationSet. It then scans the manifest XML files and keeps
 * each package whose Configuration and Language attributes fit those values, adding up reboot and
 * time estimates and sorting the kept packages by InstallOrder. Reading BackupList rebuilds a map
 * from source folders to backup folders, using fixed DeployRoot folders and the task paths of kept
 * and NoCleanup packages. The order is: set DeployRoot, LicenseKey and SerialNumber, then
 * Initialize, which ends by calling GetPackages; only after that is BackupList meaningful. The
 * settings field and ConfigurationSet carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ZalreRia.RuntimeDeployment.DataTypes;
using ZalreRia.HardwareLicensing.LicenseKeyGenerator;
using ZalreRia.HardwareLicensing.DataTypes;
using NLog;

namespace ZalreRia.RuntimeDeployment
{
    /// <summary>
    /// Nothing in this class clears Configurations, Packages, NoCleanup or Estimate before adding
    /// to them, so running Initialize or GetPackages a second time on the same object adds to what
    /// the first run left.
    /// </summary>
    public class RuntimeDeployment
    {
        #region class implementation

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used for three things: validating the key against the serial, reading the key version,
        /// and decoding its language and option fields.
        /// </summary>
        private readonly LicenseKeyGenerator licenseKeyGenerator;

        /// <summary>
        /// Null until Initialize loads it. The Parse methods read it, and for version 2 keys
        /// Initialize may replace it with a local copy.
        /// </summary>
        private XDocument settings;
        /// <summary>
        /// Resolved against DeployRoot first, and for version 2 keys also against the current
        /// directory.
        /// </summary>
        private const string settingsXmlSubpath = @"system\deploymentSettings.xml";

        /// <summary>
        /// Every constructor creates it and nothing replaces it, so it is the single place where
        /// all results of this class collect.
        /// </summary>
        public ConfigurationSet ConfigurationSet { get; }
        /// <summary>
        /// AddRootedBackupPath removes DeployRoot.Length + 1 characters from the front of paths, so
        /// it assumes DeployRoot has no trailing separator.
        /// </summary>
        public string DeployRoot { get; set; }
        public string LicenseKey { get; set; }
        public string SerialNumber { get; set; }

        // backup list is generated on get (outside of Initialize, so that GenerateBackupList can be rerun later if needed)
        public Dictionary<string, string> BackupList
        {
            // The list is rebuilt in ConfigurationSet.BackupList on every read, so GetPackages
            // must have run first.
            get
            {
                GenerateBackupList();
                return ConfigurationSet.BackupList;
            }
        }

        #endregion
        // constructor #1
        public RuntimeDeployment()
        {
            // DeployRoot, LicenseKey and SerialNumber stay null here, so the caller must set them
            // before calling Initialize().
            ConfigurationSet = new ConfigurationSet();
            licenseKeyGenerator = new LicenseKeyGenerator();
        }
        

        // constructor #2
        public RuntimeDeployment(string deployroot)
        {
            ConfigurationSet = new ConfigurationSet();
            licenseKeyGenerator = new LicenseKeyGenerator();
            // The key and serial can be supplied later through Initialize(licensekey,
            // serialnumber).
            DeployRoot = deployroot;
        }

        // constructor #3
        public RuntimeDeployment(string deployroot, string licensekey, string serialnumber)
        {
            ConfigurationSet = new ConfigurationSet();
            licenseKeyGenerator = new LicenseKeyGenerator();
            DeployRoot = deployroot;
            LicenseKey = licensekey;
            SerialNumber = serialnumber;
            // The bool result is discarded, so a failure shows only in the log and in a
            // ConfigurationSet that stays unfilled.
            Initialize();
        }

        public bool Initialize(string licensekey, string serialnumber)
        {
            LicenseKey = licensekey;
            SerialNumber = serialnumber;

            return Initialize();
        }

        /// <summary>
        /// Returns false at the first step that fails. Whatever earlier steps already wrote to
        /// ConfigurationSet stays there.
        /// </summary>
        public bool Initialize()
        {
            // the license key could be version 1 or version 2, 
            // so check the version via our validation IP, and parse appropriately
            if (licenseKeyGenerator.ValidateLicenseKey(LicenseKey, SerialNumber) == true)
            {
                // the deployment settings could be on the inserted media, or might have 
                // been updated on the user's disk, so check that first
                try
                {
                    // Path.Combine throws on a null DeployRoot, and this catch turns that into a
                    // logged false as well.
                    settings = XDocument.Load(Path.Combine(DeployRoot, settingsXmlSubpath));
                }
                catch (Exception e)
                {
                    logger.Error("Error loading deployment settings xml data: " + e.ToString());
                    return false;
                }

                // the settings should have entries for both version 1 and version 2 keys.
                // get the version of our key, and parse it with the appropriate method.
                switch (licenseKeyGenerator.GetLicenseKeyVersion(LicenseKey))
                {
                    // A version 1 key is read as a language pack enum plus LicensedOptions flags,
                    // matched against the languageKeys and configurationKeys sections.
                    case 1:
                        if (!ParseLanguagePack())
                        {
                            logger.Error("Error parsing version 1 key language-culture");
                            return false;
                        }
                        if (!ParseLicensedOptions())
                        {
                            logger.Error("Error parsing version 1 key licensed options");
                            return false;
                        }
                        break;
                    case 2:
                        // In the off-chance the DeploymentSettings.xml does not support v2 keys,
                        // but a valid v2 key is provided, use the local DeploymentSettings.xml file.
                        if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), settingsXmlSubpath)))
                        {
                            // The local file is used only when it exists and the DeployRoot
                            // settings have no configurationKeys2/configurationKey entries.
                            // Otherwise the DeployRoot settings stay, even if they lack version 2
                            // sections, and the parse steps below then fail.
                            if (!settings.Descendants("configurationKeys2").Descendants("configurationKey").Any())
                            {
                                logger.Info("Using local settings because deployment source does not natively support version 2 keys");
                                try
                                {
                                    settings = XDocument.Load(Path.Combine(Directory.GetCurrentDirectory(), settingsXmlSubpath));
                                }
                                catch (Exception e)
                                {
                                    logger.Error("Error loading deployment settings xml data: " + e.ToString());
                                    return false;
                                }
                            }
                        }
                        // Language comes before options, and both before GetPackages, because
                        // package selection reads LanguageCulture and Configurations.
                        if (!ParseLcid())
                        {
                            logger.Error("Error parsing version 2 key language-culture. DeploymentSettings.xml may not support v2 keys");
                            return false;
                        }
                        if (!ParseLicensedOptions2())
                        {
                            logger.Error("Error parsing version 2 key licensed options. DeploymentSettings.xml may not support v2 keys");
                            return false;
                        }
                        break;
                    default:
                        logger.Error("Unable to get license key version");
                        return false;
                }
                // Runs only after the key has been parsed, since GetPackages filters on the values
                // just written.
                if (!GetPackages())
                {
                    logger.Error("Error parsing package list");
                    return false;
                }
            }
            else
            {
                logger.Error("Invalid serial/key pair");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches the name of the key's language pack enum value against the text of a languageKey
        /// element and copies that element's LanguageCulture attribute. First throws if nothing
        /// matches, and a missing attribute throws too; the catch turns either into false, leaving
        /// LanguageCulture empty.
        /// </summary>
        private bool ParseLanguagePack()
        {
            // userInterfaceLanguage NOT lcid!, in form of something like sv-SE or en-US
            ConfigurationSet.LanguageCulture = string.Empty;
            try
            {
                LanguagePack lpack = licenseKeyGenerator.GetLanguagePack(LicenseKey);

                ConfigurationSet.LanguageCulture =
                    settings.Descendants("languageKeys").Descendants("languageKey").First(x => x.Value == lpack.ToString()).Attribute("LanguageCulture").Value.ToString();
            }
            catch
            {
                logger.Error("Error looking up language setting for version 1 key");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the version 1 path, LanguageCulture is not cleared first, so a failed lookup
        /// leaves whatever value it held before.
        /// </summary>
        private bool ParseLcid()
        {
            try
            {
                // The LCID is formatted as uppercase hexadecimal and compared as text with
                // languageKey values under languageKeys2.
                var lcid = licenseKeyGenerator.GetLcid(LicenseKey).ToString("X");
                // sometimes string returned has leading 0 stripped from it
                // so add it back in, if need be.
                while (lcid.Length < 4)
                {
                    // Pads on the left to four digits. For example, 0x41D formats as "41D" and
                    // becomes "041D". Values of four or more digits are left as they are.
                    lcid = string.Format("{0}{1}", "0", lcid);
                }

                ConfigurationSet.LanguageCulture =
                    settings.Descendants("languageKeys2").Descendants("languageKey").First(x => x.Value == lcid).Attribute("LanguageCulture").Value.ToString();
            }
            catch
            {
                logger.Error("Error looking up language setting for version 2 key");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Version 1 mapping: the enum flag name is the element text, and the configuration name
        /// added is the element's Name attribute.
        /// </summary>
        private bool ParseLicensedOptions()
        {
            try
            {
                LicensedOptions so = licenseKeyGenerator.GetLicensedOptions(LicenseKey);

                // IsLocked is reset to false on this path, but DisableIR is only ever set to true,
                // never back to false.
                ConfigurationSet.IsLocked = false;
                if (so.HasFlag(LicensedOptions.Locked))
                {
                    ConfigurationSet.IsLocked = true;
                }

                if (!so.HasFlag(LicensedOptions.IR))
                {
                    ConfigurationSet.DisableIR = true;
                }

                // Visits every value defined in LicensedOptions. A flag that is set but has no
                // configurationKey with matching text is skipped silently.
                foreach (LicensedOptions option in Enum.GetValues(typeof(LicensedOptions)))
                {
                    // none is excluded because HasFlag with a zero value is always true.
                    if (option != LicensedOptions.none && so.HasFlag(option) &&
                        settings.Descendants("configurationKeys").Descendants("configurationKey").Any(x => x.Value == option.ToString()))
                    {
                        ConfigurationSet.Configurations.Add(
                            settings.Descendants("configurationKeys").Descendants("configurationKey").First(x => x.Value == option.ToString()).Attribute("Name").Value.ToString());
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Version 2 reverses the lookup: every configurationKey under configurationKeys2 is read,
        /// and its text is parsed as a LicensedOptions2 name. Enum.Parse throws on text that is not
        /// a name or number of that enum, which fails the whole parse and so Initialize.
        /// </summary>
        private bool ParseLicensedOptions2()
        {
            try
            {
                LicensedOptions2 so = licenseKeyGenerator.GetLicensedOptions2(LicenseKey);

                // check if the hardware is to be locked
                if (settings.Descendants("configurationKeys2").Descendants("configurationKey").Where(x => (string)x.Attribute("Name") == "Locked").Any())
                {
                    // The Any check above guarantees an element exists, so FirstOrDefault does not
                    // return null here.
                    var lockedValue = settings.Descendants("configurationKeys2").Descendants("configurationKey").Where(x => (string)x.Attribute("Name") == "Locked").FirstOrDefault().Value;
                    // On this path IsLocked is only set to true, never reset.
                    if (so.HasFlag((LicensedOptions2)Enum.Parse(typeof(LicensedOptions2), lockedValue)))
                    {
                        ConfigurationSet.IsLocked = true;
                    }
                }

                // check if the IR feature is to be disabled
                if (settings.Descendants("configurationKeys2").Descendants("configurationKey").Where(x => (string)x.Attribute("Name") == "IR").Any())
                {
                    var irValue = settings.Descendants("configurationKeys2").Descendants("configurationKey").Where(x => (string)x.Attribute("Name") == "IR").FirstOrDefault().Value;
                    // IR is treated as an entitlement: when its flag is missing, the feature is
                    // disabled.
                    if (!so.HasFlag((LicensedOptions2)Enum.Parse(typeof(LicensedOptions2), irValue)))
                    {
                        ConfigurationSet.DisableIR = true;
                    }
                }

                // The Locked and IR entries are also visited by this loop, so when their flags are
                // set, their names are added to Configurations as well.
                if (settings.Descendants("configurationKeys2").Descendants("configurationKey").Any())
                {
                    foreach (var option in settings.Descendants("configurationKeys2").Descendants("configurationKey"))
                    {
                        // Enum.Parse also accepts comma-separated names. For example, text "A, B"
                        // yields both flags, and HasFlag then requires both.
                        if (so.HasFlag((LicensedOptions2)Enum.Parse(typeof(LicensedOptions2), option.Value)))
                        {
                            // A configurationKey without a Name attribute throws here, and the
                            // method returns false.
                            ConfigurationSet.Configurations.Add(option.Attribute("Name").Value.ToString());
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        #region GetPackages

        /// <summary>
        /// Needs DeployRoot, LanguageCulture and Configurations to be set already. If a manifest
        /// fails to load, it returns false, and packages added from earlier manifests stay in
        /// ConfigurationSet.Packages.
        /// </summary>
        public bool GetPackages()
        {
            var log = new StringBuilder();

            if (!Directory.Exists(Path.Combine(DeployRoot, "manifests")))
            {
                logger.Error("ERROR: Deployment manifest directory not found");
                return false;
            }

            // Reads only the top folder, in no set order. The final sort by InstallOrder decides
            // the result order.
            var manifests = Directory.GetFiles(Path.Combine(DeployRoot, "manifests"));

            // Collects a copy of each selected package and is written to the temp folder at the
            // end.
            var validationDocument = new XElement("PackageGroup", new XAttribute("Name", "Validation Packages"));

            foreach (var m in manifests)
            {
                // string.EndsWith is case-sensitive here, so a file named with .XML is skipped.
                if (m.EndsWith(".xml"))
                {
                    var manifest = new XDocument();
                    try
                    {
                        manifest = XDocument.Load(m);
                    }
                    catch (Exception e)
                    {
                        logger.Error("Error loading package manifest data" + e.ToString());
                        return false;
                    }

                    var packages = manifest.Descendants("Package");

                    if (packages.Count() > 0)
                    {
                        foreach (var p in packages)
                        {
                            if (p.Attributes("Name").Any())
                            {
                                log.AppendLine(string.Format("Found available package: {0}", p.Attributes("Name").First().Value));
                            }
                            if (ConfigurationSet == null)
                            {
                                logger.Error("parseConfigurations returned null");
                                return false;
                            }

                            // A package without a Configuration attribute passes the configuration
                            // test by default.
                            var configurations = new string[] { "any" };

                            if (p.Attributes("Configuration").Any())
                            {
                                // Split on '+' means all listed configurations are required. For
                                // example, "SR+IR" is selected only if both SR and IR are
                                // entitled.
                                configurations = p.Attributes("Configuration").First().Value.Split('+');
                            }

                            // language support has two new attributes, "Language" and "Exclude".  "Language" is an string, corresponding to 
                            // one of the vendor-provided language packs.  The value "any" is also supported.  Multiple languages are supported,
                            // delimited by ","
                            string packageLanguage;
                            if (!p.Attributes("Language").Any())
                            {
                                packageLanguage = "any";
                            }
                            else
                            {
                                packageLanguage = p.Attributes("Language").First().Value;
                            }

                            // configurations with "!" should be compared to the list of the entitled configurations, 
                            // parsed from the license key.  If present, have to ignore, since we do not want, if 
                            // the configuration is "!SR", to include package, if SR is entitled.  
                            for (int i = 0; i < configurations.Count(); i++)
                            {
                                configurations[i] = configurations[i].Trim();

                                // A negated entry becomes "exclude" when the configuration is
                                // entitled and "any" when it is not. For example, with SR
                                // entitled, "!SR" becomes "exclude", which counts below only if
                                // Configurations contains the string exclude, so the package is
                                // normally dropped.
                                if (configurations[i].StartsWith("!"))
                                {
                                    var ti = configurations[i].Substring(1);
                                    if (ConfigurationSet.Configurations.Contains(ti.Trim()))
                                    {
                                        configurations[i] = "exclude";
                                    }
                                    else
                                    {
                                        configurations[i] = "any";
                                    }
                                }
                            }
                            // Entries are lowercased but not trimmed, so "en-US, sv-SE" yields "
                            // sv-se", which never matches a culture.
                            var includedLanguages = new List<string>(); var excludedLanguages = new List<string>();
                            foreach (string p_l in packageLanguage.Split(','))
                            {
                                if (p_l.StartsWith("!"))
                                {
                                    excludedLanguages.Add(p_l.ToLower().Substring(1));
                                }
                                else
                                {
                                    includedLanguages.Add(p_l.ToLower());
                                }
                            }

                            int counter = 0;
                            // Once any plain language is listed, exclusions are ignored. For
                            // example, "en-us,!sv-se" selects only for en-us. A list of only
                            // exclusions selects for every culture not in it. If this test fails,
                            // counter stays 0, and since Split always returns at least one entry,
                            // the count check below fails.
                            if (includedLanguages.Contains("any") || includedLanguages.Contains(ConfigurationSet.LanguageCulture.ToLower()) ||
                                (includedLanguages.Count == 0 && !excludedLanguages.Contains(ConfigurationSet.LanguageCulture.ToLower())))
                            {

                                foreach (var c in configurations)
                                {
                                    // Configuration names are compared case-sensitively, while
                                    // "any" is matched in any case.
                                    if (ConfigurationSet.Configurations.Contains(c) || (c.ToLower() == "any"))
                                    {
                                        counter++;
                                    }
                                }
                            }

                            // Every entry must match, so one unmatched entry drops the package.
                            if (counter == configurations.Count())
                            {
                                // check for an InstallOrder, if not found, add the max value, which gives it the lowest priority
                                if (!p.Attributes("InstallOrder").Any())
                                {
                                    // This changes the manifest element in memory. The int cast in
                                    // the sort parses InstallOrder, so any existing value must be
                                    // an integer.
                                    p.Add(new XAttribute("InstallOrder", Int32.MaxValue.ToString()));
                                }

                                // check for reboot, so master knows to defer
                                if (p.Attributes("RebootRequired").Any())
                                {
                                    // Only "true" or "yes", in any case, set the flag, and nothing
                                    // here clears it.
                                    if (p.Attributes("RebootRequired").First().Value.ToLower() == "true" ||
                                        p.Attributes("RebootRequired").First().Value.ToLower() == "yes")
                                    {
                                        ConfigurationSet.RebootRequired = true;
                                    }
                                }

                                if (p.Attributes("EstimatedTime").Any())
                                {
                                    // Uses TimeSpan format, so "00:15:00" adds fifteen minutes. An
                                    // unparsable value throws out of GetPackages uncaught.
                                    TimeSpan t = TimeSpan.Parse(p.Attributes("EstimatedTime").First().Value);
                                    ConfigurationSet.Estimate = ConfigurationSet.Estimate.Add(t);
                                }

                                ConfigurationSet.Packages.Add(p);

                                if (p.Attributes("Name").Any())
                                {
                                    log.AppendLine(string.Format("Package selected for deployment: {0}", p.Attributes("Name").First().Value));
                                }

                                // The element already has a parent in its manifest, so LINQ to XML
                                // adds a clone. Packages keeps the original element.
                                validationDocument.Add(p);
                            }
                            else if (p.Attributes("NoCleanup").Any())
                            {
                                if (p.Attributes("NoCleanup").First().Value.ToLower() == "true")
                                {
                                    ConfigurationSet.NoCleanup.Add(p);
                                }
                            }
                        }
                    }
                }
            }

            logger.Info(log);

            // Overwritten on every call. A save failure is not caught here.
            validationDocument.Save(Path.Combine(Path.GetTempPath(), "ValidationPackages.xml"));

            // OrderBy is stable, so equal orders keep manifest and document order. For example,
            // orders 10, missing and 5 come out as 5, 10, then the Int32.MaxValue default.
            ConfigurationSet.Packages = ConfigurationSet.Packages.OrderBy(e => (int)e.Attribute("InstallOrder")).ToList<XElement>();

            logger.Info("Actual deployment estimated time: " + ConfigurationSet.Estimate.ToString());
            // The int cast truncates, so an estimate of 1:29:50 is shown as 89 minutes.
            logger.Info("Display deployment estimated time: " + ((int)ConfigurationSet.Estimate.TotalMinutes).ToString());

            return true;
        }
        #endregion

        // generates backuplist for use by OptimizerSingle
        // all backups are relative to the backup root, including those in the root (\Deploy, etc)
        // so that the backupRoot can be safely moved and/or renamed without changing the Dictionary.
        private void GenerateBackupList()
        {
            var log = new StringBuilder();

            log.AppendLine("BEGIN Generating backup package list");


            // target and source lists are dictionaries, containing a tuple of file source and destination, which 
            // will be passed to the OptmizerSingle during the optimization process

            ConfigurationSet.BackupList.Clear();
            // Dictionary.Add throws on a duplicate key. Clearing first is what lets each read of
            // BackupList rebuild the map.
            ConfigurationSet.BackupList.Add(
                Path.Combine(DeployRoot, @"manifests"),
                Path.Combine(ConfigurationSet.BackupRoot, @"Deploy\manifests"));

            ConfigurationSet.BackupList.Add(
                Path.Combine(DeployRoot, @"system"),
                Path.Combine(ConfigurationSet.BackupRoot, @"Deploy\system"));

            // manifests and system are always listed. autodep and predeploy are listed only if
            // they exist.
            if (Directory.Exists(Path.Combine(DeployRoot, @"autodep")))
            {
                ConfigurationSet.BackupList.Add(
                    Path.Combine(DeployRoot, @"autodep"),
                    Path.Combine(ConfigurationSet.BackupRoot, @"Deploy\autodep"));
            }

            if (Directory.Exists(Path.Combine(DeployRoot, @"predeploy")))
            {
                ConfigurationSet.BackupList.Add(
                    Path.Combine(DeployRoot, @"predeploy"),
                    Path.Combine(ConfigurationSet.BackupRoot, @"Deploy\predeploy"));
            }

            // Finds task elements at any depth, first in selected packages and then in NoCleanup
            // packages. Both kinds of package get backed up.
            foreach (var p in ConfigurationSet.Packages)
            {
                foreach (var t in p.Descendants("task"))
                {
                    AddBackupTask(t);
                }
            }

            foreach (var p in ConfigurationSet.NoCleanup)
            {
                foreach (var t in p.Descendants("task"))
                {
                    AddBackupTask(t);
                }
            }


            log.AppendLine("Found optimization backup tasks: ");
            foreach (var pair in ConfigurationSet.BackupList)
            {
                log.AppendLine(string.Format("{0} :: {1}", pair.Key, pair.Value));
            }

            log.AppendLine("END Generating backup package list");
            logger.Info(log);
        }

        private void AddBackupTask(XElement task)
        {
            // A task without a Type attribute throws a NullReferenceException that leaves through
            // the BackupList getter. Type names are compared case-sensitively, and only the first
            // Executable or Source of a task is used.
            if (task.Attribute("Type").Value == "Install" || task.Attribute("Type").Value == "Uninstall")
            {
                if (task.Descendants("Executable").Any())
                {
                    AddRootedBackupPath(task.Descendants("Executable").FirstOrDefault().Value);
                }
            }

            if (task.Attribute("Type").Value == "Copy")
            {
                if (task.Descendants("Source").Any())
                {
                    AddRootedBackupPath(task.Descendants("Source").FirstOrDefault().Value);
                }
            }
        }

        private void AddRootedBackupPath(string path)
        {
            string newTarget;
            string lastPath = "";
            string toBackup = "";

            // A rooted path leaves toBackup empty, which the loop below turns into a logged error.
            if (!Path.IsPathRooted(path))
            {
                toBackup = Path.Combine(DeployRoot, path);
            }

            // Climb parent folders until the path ends in "packages". lastPath then holds the
            // folder directly below "packages". For example,
            // DeployRoot\packages\apps\Vendor\App\setup.msi ends with lastPath =
            // DeployRoot\packages\apps. A rooted path, or one that climbs to a drive root where
            // GetParent returns null, throws here; it is logged and not backed up.
            while (!toBackup.ToLower().EndsWith(@"packages"))
            {
                lastPath = toBackup;
                try
                {
                    // The stop test is a text suffix after lowercasing, so a folder like
                    // mypackages or PACKAGES also ends the climb.
                    toBackup = Directory.GetParent(toBackup).FullName;
                }
                catch
                {
                    logger.Error(string.Format("Storage Optimizer: Error rooting backup path: {0} (hint: the path should begin with \"packages\\\"", path));
                    return;
                }
            }

            // now we have \OSBDEPLOY0000\packages\apps\Vendor\App, if the original task.Source
            // was "packages\apps\Vendor\App\AppInstaller.msi
            // so now we need to rip off the deployRoot, and we have:
            // deployRoot + \packages\apps\Vendor\App
            // add a dictionary entry (source, target)

            // gets the path relative to the deployRoot
            string rd = lastPath.Substring(DeployRoot.Length + 1, lastPath.Length - (DeployRoot.Length + 1));
            // gets outdir
            newTarget = Path.Combine(DeployRoot, rd);

            // gets the backup root location, as an expanded path
            toBackup = Path.Combine(ConfigurationSet.BackupRoot, "Deploy", rd);

            // avoid duplicates
            if (!ConfigurationSet.BackupList.Contains(new KeyValuePair<string, string>(newTarget, toBackup)))
            {

                // Key and value both come from rd. For example, lastPath DeployRoot\packages\apps
                // gives rd "packages\apps", key DeployRoot\packages\apps and value
                // BackupRoot\Deploy\packages\apps. Because both come from the same rd, a repeated
                // key always brings an equal pair, and skipping equal pairs keeps Add from seeing
                // a duplicate key.
                ConfigurationSet.BackupList.Add(newTarget, toBackup);
            }

        }
    }
}
