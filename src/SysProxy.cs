using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Renmenia
{
    // Turns the Windows system proxy on and off
    public class SysProxy
    {
        private const string INTERNET_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const int INTERNET_OPTION_REFRESH = 37;
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

        [DllImport("wininet.dll")]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public void SetProxy(string address)
        {
            WriteSettings(1, address);
        }

        public void RemoveProxy()
        {
            WriteSettings(0, null);
        }

        private static void WriteSettings(int enable, string address)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(INTERNET_SETTINGS))
            {
                regKey.SetValue("ProxyEnable", enable);
                if (address != null)
                    regKey.SetValue("ProxyServer", address);
            }
            // WinINet reads the registry again only when told to
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }
    }
}
