/*
 * Gathers the settings for one deployment run: culture, configuration names, package and
 * no-cleanup XML elements, boolean switches, a time estimate and a backup folder with a
 * string-to-string backup map. The constructor gives every member a non-null default, so callers
 * can add to the collections directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace ZalreRia.RuntimeDeployment.DataTypes
{
    public class ConfigurationSet
    {

        public string LanguageCulture { get; set; }
        public List<string> Configurations { get; set; }
        public List<XElement> Packages { get; set; }
        public List<XElement> NoCleanup { get; set; }
        public bool Autologon { get; set; }
        public bool RecoverSpace { get; set; }
        public bool RebootRequired { get; set; }
        public bool IsLocked { get; set; }
        public bool DisableIR { get; set; }
        public bool IsAutomated { get; set; }
        public TimeSpan Estimate { get; set; }
        public string BackupRoot { get; set; }
        public Dictionary<string, string> BackupList { get; set; }

        public ConfigurationSet()
        {
            LanguageCulture = string.Empty;
            Configurations = new List<string>();
            Packages = new List<XElement>();
            NoCleanup = new List<XElement>();
            Autologon = false;
            // Unlike the other switches, RecoverSpace starts true, so callers must clear it to
            // turn it off.
            RecoverSpace = true;
            RebootRequired = false;
            IsLocked = false;
            DisableIR = false;
            IsAutomated = false;
            Estimate = new TimeSpan();
            // A fresh GUID gives each instance its own path under the temp folder; the constructor
            // does not create the folder.
            BackupRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            BackupList = new Dictionary<string, string>();
        }
    }
}
