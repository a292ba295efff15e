// Stand-in for the Kies host's assembly: the host's settings in the registry, under one key of the current user
// (Mono keeps it in ~/.mono/registry/CurrentUser/software/samsung/kies/values.xml).
using System.Globalization;
using Microsoft.Win32;

namespace Kies.Common.Util
{
    public static class RegistryManager
    {
        private const string KIES_KEY = @"Software\Samsung\Kies";

        public static string GetValue(string subKey, string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath(subKey)))
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue).ToString();
            }
        }

        public static void SetValue<T>(string subKey, string name, T value, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath(subKey)))
            {
                key.SetValue(name, value, kind);
            }
        }

        public static string GetRegionTwoLetter()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        private static string KeyPath(string subKey)
        {
            return string.IsNullOrEmpty(subKey) ? KIES_KEY : KIES_KEY + @"\" + subKey;
        }
    }
}
