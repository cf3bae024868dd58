/*
 * Loads settings values from XML files into an ISettingsStore and writes them back, with one file
 * per logged-on user for local settings and one shared file in the base folder for global
 * settings. Reading goes through ReadSettingsFromFile, which applies the user's file first and
 * then the global file, and merges their parse error reports. Writing splits the store's settings
 * by IsGlobal between the two files. The path of the last local file read is kept so that a later
 * write does not put local settings into another user's file. Most I/O and parse failures are
 * absorbed, either into an error report or by leaving settings only in memory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using ZalreRia.ISeriesPlus.Logging;
using ZalreRia.ISeriesPlus.Utilities.Win32;

namespace ZalreRia.ISeriesPlus.Utilities.Settings
{
    /// <summary>
    /// This SettingsRepository reads settings from and writes settings to an XML file.
    /// </summary>
    public class XmlSettingsRepository : ISettingsRepository
    {
        /// <summary>
        /// Name of the root element; reading selects its child elements, and writing creates one
        /// child per setting under it.
        /// </summary>
        internal const String SettingsRootNode = "Settings";
        internal const String SettingsFileName = "settings.xml";

        /// <summary>
        /// Supplies the logged-on user's name, which decides the folder of the local settings file.
        /// </summary>
        private readonly IUserAccountHelper _userAccountHelper;
        private readonly string _settingsBasePath;

        /// <summary>
        /// Local file path seen by the last read, possibly empty; it stays null until the first
        /// read, and a null value lets any write go ahead.
        /// </summary>
        private string _lastReadLocalFile;

        /// <summary>
        /// Constructs an instance of an XmlSettingsRepository.
        /// </summary>
        public XmlSettingsRepository(string baseSettingsPath)
            : this(baseSettingsPath, new UserAccountHelper())
        {
        }

        /// <summary>
        /// Constructs an instance of an XmlSettingsRepository.
        /// </summary>
        /// <param name="baseSettingsPath">The base path where the local and global settings are saved.</param>
        /// <param name="userAccountHelper">The user account helper component to be used.</param>
        protected XmlSettingsRepository(string baseSettingsPath, IUserAccountHelper userAccountHelper)
        {
            _settingsBasePath = baseSettingsPath;
            _userAccountHelper = userAccountHelper;
        }

        /// <summary>
        /// Creates the per-user folder on access. Returns an empty string when no user name is
        /// available or the folder cannot be made, which callers treat as "no local settings".
        /// </summary>
        private String LocalSettingsFilePath
        {
            get
            {
                try
                {
                    String userName = _userAccountHelper.GetNameOfLoggedOnUser();
                    if (!String.IsNullOrEmpty(userName))
                    {
                        String appDir = Path.Combine(_settingsBasePath, userName);
                        if (!Directory.Exists(appDir))
                        {
                            Directory.CreateDirectory(appDir);
                        }
                        return Path.Combine(appDir, SettingsFileName);
                    }
                    else
                    {
                        return String.Empty;
                    }
                }
                catch (UserAccountHelperException)
                {
                    return String.Empty;
                }
                catch (IOException)
                {
                    return String.Empty;
                }
                catch (UnauthorizedAccessException)
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Unlike the local path, this getter catches nothing, so a failure to create the base
        /// folder leaves the calling method with an exception.
        /// </summary>
        private String GlobalSettingsFilePath
        {
            get
            {
                if (!Directory.Exists(_settingsBasePath))
                {
                    Directory.CreateDirectory(_settingsBasePath);
                }
                return Path.Combine(_settingsBasePath, SettingsFileName);
            }
        }

        /// <summary>
        /// Restores all values in the given ISettingsStore that are available in the repository.
        /// Restoring a value will not update the repository.
        /// Any error that occurred during the retrieval process will be returned.
        /// <param name="store">The settings store for retrieval.</param>
        /// <returns>A SettingsParseErrorReport with information specifying settings that could not be read.</returns>
        /// </summary>
        public SettingsParseErrorReport RetrieveSettings(ISettingsStore store)
        {
            return ReadSettingsFromFile(store);
        }

        /// <summary>
        /// Persists all settings in the given ISettingsStore.
        /// </summary>
        /// <param name="store">The settings store that shall be persisted.</param>
        public void StoreSettings(ISettingsStore store)
        {
            WriteSettingsToFile(store);
        }

        /// <summary>
        /// Synchronizes the values in the given ISettingsStore with the ones in the Repository.
        /// Settings that are not in the Repository, nor in the store, will neither be read from, nor written to the Repository.
        /// <param name="store">The store to synchronize.</param>        
        /// </summary>
        public void SynchronizeSettingsStore(ISettingsStore store)
        {
            // Loading first means that values in the file overwrite the store's values, and the
            // following store then writes every setting back, including those that were only in
            // the store; the parse error report is dropped.
            RetrieveSettings(store);
            StoreSettings(store);
        }

        internal static void CreateDirectoryIfNotExisting(String settingsFileName)
        {
            // Only a backslash counts as a separator, so "C:\Data\settings.xml" gives the folder
            // "C:\Data", and a name without a backslash is rejected.
            int lastPathSepIdx = settingsFileName.LastIndexOf('\\');
            if (lastPathSepIdx < 0)
            {
                throw new ArgumentException("A filename including path must be provided as argument.", "settingsFileName");
            }

            String settingPath = settingsFileName.Substring(0, lastPathSepIdx);
            if (!Directory.Exists(settingPath))
            {
                Directory.CreateDirectory(settingPath);
            }
        }

        /// <summary>
        /// The filter picks the local or the global subset. Write failures are swallowed, so the
        /// settings then live only in memory until the next successful write.
        /// </summary>
        protected static void WriteSettingsToFile(ISettingsStore settingsStore, String settingsFileName, Func<ISetting, bool> filter)
        {
            try
            {
                CreateDirectoryIfNotExisting(settingsFileName);
                XmlDocument doc = new XmlDocument();
                XmlElement xmlSettingsElement = doc.CreateElement(SettingsRootNode);
                doc.AppendChild(xmlSettingsElement);
                // Sorting by name gives the same element order on every save, whatever order the
                // store returns settings in.
                StoreSettingsInXmlDocument(doc, xmlSettingsElement, settingsStore,
                    settingsStore.AllStoredSettings.Where(filter).OrderBy(x => x.Name));
                doc.Save(settingsFileName);
            }
            catch (UnauthorizedAccessException)
            {
                // no write access -> transient settings
            }
            catch (IOException)
            {
                // no write access -> transient settings
            }
            catch (SecurityException)
            {
                // no write access -> transient settings
            }
            catch (UserAccountHelperException)
            {
                // unable to get user login name -> transient settings                
            }
        }

        protected static SettingsParseErrorReport ReadSettingsFromXml(ISettingsStore settingsStore, String xml)
        {
            return WrapParsingOperationInReport(() =>
                {
                    // The string is turned into UTF-8 bytes so that XPathDocument can parse it
                    // from a stream, just as it does a file.
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                    {
                        return ReadSettingsFromXPathDocument(new XPathDocument(ms), settingsStore);
                    }
                });
        }

        private static SettingsParseErrorReport ReadSettingsFromFile(ISettingsStore settingsStore, String settingsFileName)
        {
            // XPathDocument parses the whole file in its constructor, so a missing or malformed
            // file fails before any value reaches the store.
            return WrapParsingOperationInReport(() => ReadSettingsFromXPathDocument(new XPathDocument(settingsFileName), settingsStore));
        }

        private static void StoreSettingsInXmlDocument(XmlDocument doc, XmlElement settingsRootElement, ISettingsStore settingsStore, IEnumerable<ISetting> settings)
        {
            foreach (var setting in settings)
            {
                XmlElement settingElement = doc.CreateElement(setting.Name);
                // Invariant culture keeps numbers stable across machines, e.g. 1.5 is written as
                // "1.5" and not "1,5", which matches how the reader parses it.
                settingElement.InnerText = (String)Convert.ChangeType(settingsStore.GetUntypedValueOrDefault(setting), typeof(String), CultureInfo.InvariantCulture);
                settingsRootElement.AppendChild(settingElement);
            }
        }

        private static SettingsParseErrorReport WrapParsingOperationInReport(Func<SettingsParseErrorReport> parseFunc)
        {
            SettingsParseErrorReport errorReport = new SettingsParseErrorReport();
            try
            {
                // On success the parse report is returned as is; otherwise a new report holding
                // only the exception is returned.
                return parseFunc();
            }
            catch (FileNotFoundException ex)
            {
                // FileNotFoundException derives from IOException, so it needs its own catch placed
                // before the IOException one, although both record the error in the same way.
                errorReport.SetError(ex);
            }
            catch (IOException ex)
            {
                errorReport.SetError(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                errorReport.SetError(ex);
            }
            catch (XmlException ex)
            {
                errorReport.SetError(ex);
            }
            catch (UserAccountHelperException ex)
            {
                errorReport.SetError(ex);
            }

            return errorReport;
        }

        private static SettingsParseErrorReport ReadSettingsFromXPathDocument(XPathDocument doc, ISettingsStore settingsStore)
        {
            SettingsParseErrorReport errorReport = new SettingsParseErrorReport();
            String xpath = String.Format(CultureInfo.InvariantCulture, "{0}/*", SettingsRootNode);

            foreach (XPathNavigator node in doc.CreateNavigator().Select(xpath))
            {
                String name = node.Name;
                ISetting setting = settingsStore.GetSettingByName(name);
                if (setting == null)
                {
                    // An element with no matching setting is recorded and skipped, so the rest of
                    // the file still loads.
                    errorReport.AddNonExistingSetting(name);
                }
                else
                {
                    try
                    {
                        String value = node.Value;
                        Type type = setting.Type;
                        // Enums are detected by their base type, because Convert.ChangeType cannot
                        // turn a string into an enum.
                        if (type.BaseType != null && type.BaseType.FullName.Equals("System.Enum"))
                        {
                            // Parsing ignores case, so "red" matches a member named Red; an
                            // unknown name throws ArgumentException and the setting is recorded as
                            // erroneous.
                            object convertedValue = Enum.Parse(type, value, true);
                            settingsStore.StoreUntypedValueWithoutUpdatingRepository(setting, convertedValue);
                        }
                        else
                        {
                            // For example, the text "42" becomes an int 42 for an int setting, and
                            // "abc" throws FormatException, which marks only that setting as
                            // erroneous.
                            object convertedValue = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                            settingsStore.StoreUntypedValueWithoutUpdatingRepository(setting, convertedValue);
                        }
                    }
                    catch (ArgumentException)
                    {
                        errorReport.AddErroneousSetting(name);
                    }
                    catch (FormatException)
                    {
                        errorReport.AddErroneousSetting(name);
                    }
                }
            }

            return errorReport;
        }

        private SettingsParseErrorReport ReadSettingsFromFile(ISettingsStore settingsStore)
        {
            String localSettingsFile = LocalSettingsFilePath;
            SettingsParseErrorReport localParseErrorReport = null;

            Log.InfoFormat("Reading local settings from '{0}'", localSettingsFile);

            // Recorded before anything is read, so the later write can compare the target path
            // with the path that supplied the current values.
            _lastReadLocalFile = localSettingsFile;

            if (!String.IsNullOrEmpty(localSettingsFile))
            {
                if (File.Exists(localSettingsFile))
                {
                    localParseErrorReport = ReadSettingsFromFile(settingsStore, localSettingsFile);
                }
                else
                {
                    // If the user's file does not exist, a path with one folder segment replaced
                    // is tried; that file is read and then deleted, so the next store writes to
                    // the current path.
                    String legacySettingsFile = localSettingsFile.Replace("\\ZalreRia\\", "\\Tobii\\");
                    if (File.Exists(legacySettingsFile))
                    {
                        localParseErrorReport = ReadSettingsFromFile(settingsStore, legacySettingsFile);
                        File.Delete(legacySettingsFile);
                    }
                }
            }

            String globalSettingsFile = GlobalSettingsFilePath;
            Log.InfoFormat("Reading global settings from '{0}'", globalSettingsFile);

            // The global file is read second, so a setting present in both files ends up with the
            // global value; the local report, which may be null, is merged into the global one.
            return ReadSettingsFromFile(settingsStore, globalSettingsFile).MergeWithReport(localParseErrorReport);
        }

        private void WriteSettingsToFile(ISettingsStore settingsStore)
        {
            String localSettingsFile = LocalSettingsFilePath;

            Log.InfoFormat("Persisting local settings to '{0}'", localSettingsFile);

            // An empty path means no user name or folder was available, so only the global file is
            // written.
            if (!String.IsNullOrEmpty(localSettingsFile))
            {
                // Write-back to different file or identical?
                if (_lastReadLocalFile == null || _lastReadLocalFile.ToUpperInvariant() == localSettingsFile.ToUpperInvariant())
                {
                    // Only non-global settings go to the user's file; global ones go to the shared
                    // file below.
                    WriteSettingsToFile(settingsStore, localSettingsFile, s => !s.IsGlobal);
                }
                else
                {
                    Log.WarnFormat("Persisting local settings aborted, current settings not read from target file '{0}', source of current settings '{1}'", localSettingsFile, _lastReadLocalFile);
                }
            }

            String globalSettingsFile = GlobalSettingsFilePath;
            Log.InfoFormat("Persisting global settings to {0}", globalSettingsFile);
            WriteSettingsToFile(settingsStore, GlobalSettingsFilePath, s => s.IsGlobal);
        }
    }
}
