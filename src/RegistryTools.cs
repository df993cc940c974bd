using Microsoft.Win32;

namespace Renmenia
{
    // Settings of the client under HKEY_CURRENT_USER\Software\<app>
    public static class RegistryTools
    {
        public static void SaveSetting(string app, string key, string value)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"Software\" + app))
            {
                regKey.SetValue(key, value);
            }
        }

        public static string GetSetting(string app, string key, string defaultValue = "")
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\" + app))
            {
                return regKey?.GetValue(key, defaultValue)?.ToString() ?? defaultValue;
            }
        }
    }
}
