// Stand-in for WPFLocalizeExtension, written from ElriNor's calls: the culture, and the lookup of
// a key in an assembly's embedded .resx dictionary.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;
    }
}

namespace WPFLocalizeExtension.Extensions
{
    using WPFLocalizeExtension.Engine;

    public class LocExtension
    {
        /// <summary>
        /// Reads "Assembly:Dictionary:Key" from the assembly's embedded dictionary of that name, for
        /// LocalizeDictionary's culture with the usual resource fallback.
        /// </summary>
        public static T GetLocalizedValue<T>(string key)
        {
            var parts = key.Split(':');
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0])
                ?? Assembly.Load(parts[0]);
            var suffix = "." + parts[1] + ".resources";
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.Ordinal));
            if (resource == null)
            {
                return default(T);
            }
            var manager = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly);
            return (T)manager.GetObject(parts[2], LocalizeDictionary.Instance.Culture);
        }
    }
}
