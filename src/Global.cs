/*
 * Holds process-wide state as static members: fixed constants such as login result codes, URLs and
 * file names, plus mutable session data that the windows and network code read and write. Windows
 * register themselves here, so other code reaches them through these properties; RegisterWindow
 * and SplashWindow, for example, assign their own instance in their constructors. Some values,
 * such as LocalIPAddress and the API retry fields, are written from background tasks that the
 * windows start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Renmenia.Models;
using Renmenia.ViewModels;
using Renmenia.Views;

namespace Renmenia
{
    public static class Global
    {
        /// <summary>
        /// APP_NAME repeats this version as a separate literal. SplashWindow shows Version while
        /// window titles use APP_NAME, so changing one leaves the other unchanged.
        /// </summary>
        public const string Version = "15.10.10";
        public const string Version_code = "820";
        #region string constant

        public const string Source_pc = "pc_renmenia";
        #endregion
        #region int constant

        /// <summary>
        /// These are the codes stored in LoginStatus. RegisterWindow.ShowStatus and CheckLogin
        /// branch on them, and CheckLogin treats LOGIN_EXPIRED like LOGIN_SUCCESS by opening the
        /// main window.
        /// </summary>
        public const int LOGIN_SUCCESS = 201;
        public const int LOGIN_ACCOUNT_INCORRECT = 202;
        public const int LOGIN_PASSWORD_INCORRECT = 203;
        public const int LOGIN_EXPIRED = 204;
        public const int LOGIN_NETWORK_ERROR = 205;
        #endregion

        public static DispatcherTimer ForegroundCheckTimer;

        public const string SUPPORT_URL = "https://helpdesk.example";
        public const string HELP_URL = "https://helpdesk.example/portal/zh/newticket";
        public const string CONF_DIR_NAME = "Temp";
        public const string WIN_7 = "7";
        public const string WIN_8 = "8";

        public const string APP_NAME = "Renmenia 15.10.10";
        public const string VPN_CONNECTION_NAME = "Renmenia";
        public const string PROTOCOL_V2RAY = "V2Ray";
        public const string PROTOCOL_OPENVPN = "OpenVPN";
        public const string CONF_FILE_NAME = "Temp\\access-va.ovpn";
        public const string CONF_AUTH_FILE_NAME = "auth.txt";
        public const string WIN_10 = "10";
        public const string APP_HELP_URL = "https://links.example/t/help";
        public const string URL_FORGOT_PASSWORD = "https://helpdesk.example/portal/zh/kb/articles/password";
        public const string URL_SUPPORT = "https://helpdesk.example/portal/zh/home";

        public const int MAIN_WIN = 0;
        public const int SETTING_WIN = 1;
        public const int SUBSCR_WIN = 2;
        public const int RECORD_WIN = 3;
        public const int PROTOCOL_WIN = 4;
        public const int LOGIN_WIN = 4;

        public static string RECHARGE_URL { get; set; }
        public static string QIANDAO_URL { get; set; }
        public static string SHARE_URL { get; set; }
        public static string RATING_URL { get; set; }
        public static string UPDATE_URL { get; set; }
        public static string AGENT_URL { get; set; }
        public static string IMAGE_URL { get; set; }
        public static string IMAGE_LINK { get; set; }
        public static int LINK_TIME { get; set; }
        public static DateTime EXPIRE_TIME { get; set; }
        public static string NOTICE_TEXT { get; set; }
        public static int LoginStatus { get; set; }
        public static string ExpiredDate { get; set; }
        public static string LoggedUserPort { get; set; }
        public static string LoggedUserId { get; set; }
        public static int UserLevel { get; set; }
        public static string VpnUsername { get; set; }
        public static string VpnPassword { get; set; }
        public static string V2rayConfig { get; set; }
        public static string LoggedUUID { get; set; }
        public static string Notice { get; set; }
        public static string Update { get; set; }
        public static string Update_text { get; set; }
        public static string Update_url { get; set; }
        public static bool LoginWindowStatus { get; set; }
        /// <summary>
        /// Both paths are built from the current working directory, not the executable's folder.
        /// With a working directory of C:\App, TapPath is C:\App\Tap and TempPath is C:\App\Temp,
        /// and SplashWindow launches the TAP installers from TapPath.
        /// </summary>
        public static string TapPath { get { return Directory.GetCurrentDirectory() + @"\Tap"; } }
        public static string TempPath { get { return Directory.GetCurrentDirectory() + @"\Temp"; } }
        public static string APP_API_URL { get; set; }
        public static int CURRENT_WINDOW { get; set; }

        /// <summary>
        /// Backing field for ServerLocation. The property adds no logic, so a read returns exactly
        /// the last assigned LocationData, or null until one is set.
        /// </summary>
        private static LocationData _ServerLocation;
        public static LocationData ServerLocation
        {
            set
            {
                _ServerLocation = value;
            }
            get
            {
                return _ServerLocation;
            }
        }
        public static string LoggedInUser { get; set; }
        public static string LoggedShowInUser { get; set; }
        public static string LocalIPAddress { get; set; }
        public static string Password { get; set; }

        public static String ConnectUserName { get; set; }
        public static String ConnectPassword { get; set; }

        public static bool IsTest = false;

        public static List<LocationData> Locations = new List<LocationData>();

        public static bool IsServerRefresh = false;
        public static bool IsConnectingInConnectedStatus = false;
        public static List<String> DNS;
        public static string Domain;
        public static List<ProductData> ProductList = new List<ProductData>();

        public static string VPN_PROTOCOL = PROTOCOL_V2RAY;


        /// <summary>
        /// Scans every running process and calls SetForegroundWindow on the main window handle of
        /// each one whose ProcessName equals APP_NAME under CompareTo's culture-sensitive
        /// comparison. ProcessName omits ".exe", so "Renmenia 15.10.10.exe" matches. If no process
        /// matches, nothing happens.
        /// </summary>
        internal static void SetForeground()
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                if (process.ProcessName.CompareTo(APP_NAME) == 0)
                {
                    SetForegroundWindow(process.MainWindowHandle);
                }
            }
        }
        /// <summary>
        /// Treats the HKCU value "Show" as a one-shot request: when it equals 1 it is reset to 0
        /// before the main window is shown, so later checks do nothing until it is set to 1 again.
        /// A missing value skips the branch, and a value of a type other than DWORD makes the (int)
        /// cast throw InvalidCastException.
        /// </summary>
        internal static void CheckAndSetForeground()
        {
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion", true);
            if (regkey.GetValue("Show") != null && (int)regkey.GetValue("Show") == 1)
            {
                regkey.SetValue("Show", 0);
                ShowMainWindow();
            }
            regkey.Close();
        }

        /// <summary>
        /// RegisterWindow and SplashWindow make themselves Application.Current.MainWindow in their
        /// constructors, so after either one is created this shows that window. SetForeground then
        /// brings the app's process to the front.
        /// </summary>
        internal static void ShowMainWindow()
        {
            Application.Current.MainWindow.Show();
            SetForeground();
        }


        public static bool IsFromSetting = false;
        public static bool IsLogout = false;
        public static bool IsConnect = false;
        public static bool IsConnecting = false;
        public static List<RecordData> RecordsData { get; set; }
        public static LocationDB LocationDB { get; set; }

        public static FilteredListViewModel FilteredListviewModel { get; set; }
        public static string SubscriptionType { get; internal set; }
        public static string SubscriptionStatement { get; internal set; }
        public static NotifyIconViewModel NotifyIconViewModel { get; internal set; }
        public static SubscriptionDB SubScriptionDB { get; internal set; }

        /// <summary>
        /// Candidate API endpoints. SplashWindow passes each one, in list order, to
        /// Communication.GetMainURLs at startup.
        /// </summary>
        public static List<string> apiURLList = new List<string> {"https://links.example", "http://203.0.113.1:3306", "http://203.0.113.2:3306", "http://203.0.113.3:3306", "http://203.0.113.4:3306", "http://203.0.113.5:3306", "http://203.0.113.6:3306", "http://203.0.113.7:3306" };

        public static bool AccountInactive { get; internal set; }
        public static bool IsSubScriptionCancelled = false;
        public static string GetTitle()
        {
            return APP_NAME;
        }

        /// <summary>
        /// These are the Win32 nCmdShow values for ShowWindow: 0 hides a window, and 5 activates it
        /// and shows it at its current size.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        [DllImport("User32", EntryPoint = "ShowWindow")]
        static extern int ShowWindow(int hwnd, int nCmdShow);
        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        static extern bool SetForegroundWindow(IntPtr handle);

        #region Windows
        /// <summary>
        /// These are set as windows are created or navigated to; for example, GoToMain sets
        /// ConnectWindow and ProfileWindow, and GoBack sets LoginWindow. An entry keeps pointing at
        /// a window after that window closes, until it is reassigned.
        /// </summary>
        public static SplashWindow SplashWindow { get; internal set; }
        public static LoginWindow LoginWindow { get; internal set; }
        public static RegisterWindow RegisterWindow { get; internal set; }
        public static ErrorWindow ErrorWindow { get; internal set; }
        public static MainWindow ConnectWindow { get; internal set; }
        public static ProfileWindow ProfileWindow { get; internal set; }
        public static RecordWindow RecordWindow { get; internal set; }
        public static SubscriptionWindow SubscrWindow { get; internal set; }
        public static ProtocolWindow ProtocolWindow { get; internal set; }

        #endregion
        public static VersionHelper VersionHelper = new VersionHelper();

        /// <summary>
        /// One second expressed in ticks: TimeSpan.TicksPerSecond is 10,000,000 ticks of 100 ns
        /// each.
        /// </summary>
        public static long IntervalTicks = TimeSpan.TicksPerSecond;
        public static long VPNConnectCheckIntervalSec = 1;
        public const int VPN_CONNECT_LIMIT_TIME = 40;

        /// <summary>
        /// RegisterWindow resets these to true and 0 before each registration or login request
        /// starts.
        /// </summary>
        public static bool isNotCallAPI = true;
        public static int apiFailedCount = 0;

    }
}
