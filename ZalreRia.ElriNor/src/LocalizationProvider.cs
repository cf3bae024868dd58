/*
 * Fetches a translated value of type T through WPFLocalizeExtension, keyed as
 * assembly:provider:key.
 */
using WPFLocalizeExtension.Engine;
using System.Reflection;

public static class LocalizationProvider
    {
        public static T GetLocalizedValue<T>(string key, string provider)
        {
            var delimitedProvider = $":{provider}:";
            // Takes the caller's assembly, so the lookup resolves in whichever assembly invoked
            // this helper.
            var assemblyName = Assembly.GetCallingAssembly().GetName().Name;
            var translation = WPFLocalizeExtension.Extensions.LocExtension.GetLocalizedValue<T>(assemblyName + delimitedProvider + key);
            return translation;
        }
    }
