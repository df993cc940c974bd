/*
 * Static helpers that drive the connection state shown in the UI: they set ConnectionStatus and
 * the flashing flag on Global.FilteredListviewModel, swap the tray icon, and scan network adapters
 * for the virtual adapter. On each timer tick, ConnectedCheckTimer_Tick calls CheckConnection,
 * whose background task may set the shared connected flag. The tick handler reads that flag and
 * counts ticks against Global.VPN_CONNECT_LIMIT_TIME before it reports failure. Other helpers
 * rewrite the selected location's configuration file, start commands as hidden processes, set DNS
 * on the active adapter through WMI, and look up processes by name.
 */
using Microsoft.Win32;
using Renmenia.Properties;
using Renmenia.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.Eventing.Reader;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Image = System.Drawing.Image;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Threading.Timer;
using System.Runtime.InteropServices;
using MySql.Data.MySqlClient;
using System.Windows.Media;
using System.Drawing;

namespace Renmenia.Models
{
    public static class ManageConnection
    {
        /// <summary>
        /// ConnectedCheckTimer_Tick stops this timer on success or once the tick limit has been
        /// passed.
        /// </summary>
        static DispatcherTimer ConnectedCheckTimer;
        /// <summary>
        /// Ticks counted without a connection. Because of the pre-increment, failure is reported on
        /// the first tick where count exceeds the limit; e.g. with a limit of 30, the 31st
        /// unsuccessful tick fails.
        /// </summary>
        static int count = 0;
        /// <summary>
        /// Written by the task that CheckConnection starts and read on the tick, so it crosses
        /// threads. CheckConnection only ever sets it to true; Connect writes false and then true.
        /// </summary>
        static bool connected = false;

        /// <summary>
        /// These user32 imports are used by GetForegroundProcessName to find the process that owns
        /// the foreground window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId
                    (IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// Sets the status to Connecting with flashing on, then straight to Connected with flashing
        /// off, and leaves connected true.
        /// </summary>
        public static void Connect()
        {
            connected = false;
            Global.FilteredListviewModel.ConnectionStatus = ConnectionStatus.Connecting;
            Global.FilteredListviewModel.FlashingBackground = "ON";

            connected = true;
            Global.FilteredListviewModel.ConnectionStatus = ConnectionStatus.Connected;
            Global.FilteredListviewModel.FlashingBackground = "OFF";
            Console.WriteLine("这里是真正的连接Connect()");
        }

        public static void InstallAdapter()
        {
            // RunCommand returns right after starting the process, so the installation may still
            // be running when this method returns.
            RunCommand("TapInstall.bat");
        }

        /// <summary>
        /// Extension method that wraps a System.Drawing icon for WPF by creating a bitmap source
        /// from its native handle, using the full icon area and default size options.
        /// </summary>
        public static System.Windows.Media.ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            System.Windows.Media.ImageSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

            return imageSource;
        }

        /// <summary>
        /// Marks the status Disconnected and sets the tray icon to the disabled resource. Unlike
        /// OnlyDisconnect it has no try/catch, so a missing window or view model throws to the
        /// caller.
        /// </summary>
        public static void DisconnectAndRemove()
        {
            Global.FilteredListviewModel.ConnectionStatus = ConnectionStatus.Disconnected;
            string locpath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\Image\\";
            Global.ConnectWindow.notifyIcon.Icon = Properties.Resources.V2RaySDisable;
            Console.WriteLine("这里是断开连接DisconnectAndRemove()");
        }

        /// <summary>
        /// Same steps as DisconnectAndRemove, but any exception is written to the console and
        /// swallowed, and the final console line is always written.
        /// </summary>
        public static void OnlyDisconnect()
        {
            try
            {
                Global.FilteredListviewModel.ConnectionStatus = ConnectionStatus.Disconnected;
                string locpath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\Image\\";
                Global.ConnectWindow.notifyIcon.Icon = Properties.Resources.V2RaySDisable;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            Console.WriteLine("这里是OnlyDisconnect()");
        }

        //关闭时的 OnlyDisconnect 
        public static void WhenCloseDisconnect()
        {
            // The protocol string must match exactly, because Equals is case-sensitive, and
            // Global.IsConnect must be set; otherwise the window's own disconnect is skipped and
            // only the status steps below run.
            if (Global.IsConnect && Global.VPN_PROTOCOL.Equals("OpenVPN"))
            {
                Global.ConnectWindow.DisconnectOpenVPN();
            }
            Global.ConnectWindow.v2rayuse.CheckState = CheckState.Checked;
            Global.ConnectWindow.ShowDisconnectStatus();
            Global.ConnectWindow.V2rayuse_do();
        }

        /// <summary>
        /// Puts the view model into Connecting and loads the flag of Global.ServerLocation. FlagURL
        /// is parsed as a relative URI, so an absolute URL string makes the Uri constructor throw,
        /// and so does a null ServerLocation.
        /// </summary>
        public static void SetConnectingStatus()
        {
            Global.FilteredListviewModel.UseServerTime = "正在连接，请耐心等待";
            Global.FilteredListviewModel.ConnectionStatus = ConnectionStatus.Connecting;
            Global.FilteredListviewModel.SelectedFlag = new BitmapImage(new Uri(Global.ServerLocation.FlagURL, UriKind.Relative));
        }

        /// <summary>
        /// Starts a background check, then reads connected before that check has necessarily
        /// finished, so a newly up adapter may be seen only on a later tick. On success it stops
        /// polling, starts the usage timer and sets the connected tray icon; otherwise it counts
        /// the tick and gives up with ConnectFailed once count exceeds
        /// Global.VPN_CONNECT_LIMIT_TIME.
        /// </summary>
        private static void ConnectedCheckTimer_Tick(object sender, EventArgs e)
        {
            CheckConnection();
            Global.FilteredListviewModel.UseServerTime = "正在连接，请耐心等待";
            Global.FilteredListviewModel.SelectedFlag = new BitmapImage(new Uri(Global.ServerLocation.FlagURL, UriKind.Relative));
            if (connected)
            {
                Global.FilteredListviewModel.ConnectionStatus = ConnectionStatus.Connected;
                Global.FilteredListviewModel.StartServerUseTimer();
                Global.FilteredListviewModel.FlashingBackground = "OFF";
                ConnectedCheckTimer.Stop();
                // The connected-status view is shown only during a server refresh; the other
                // success steps run either way.
                if (Global.IsServerRefresh)
                {
                    Global.ConnectWindow.ShowConnectedStatus();
                }
                Global.IsConnectingInConnectedStatus = false;
                Global.ConnectWindow.notifyIcon.Icon = Properties.Resources.V2RayS;
            }
            else if (++count > Global.VPN_CONNECT_LIMIT_TIME)
            {
                ConnectedCheckTimer.Stop();
                Global.FilteredListviewModel.ConnectionStatus = ConnectionStatus.ConnectFailed;
                Global.FilteredListviewModel.FlashingBackground = "OFF";
                Global.IsConnectingInConnectedStatus = false;
            }
        }

        /// <summary>
        /// Starts the file as a hidden process with no shell and both output streams redirected,
        /// then returns at once without waiting for it to exit. The return value is always an empty
        /// string.
        /// </summary>
        public static string RunCommand(string filename, string arguments = "")
        {
            var p = new Process();

            p.StartInfo = new ProcessStartInfo()
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = filename,
                Arguments = arguments,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            p.Start();
            // The asynchronous reads keep the redirected pipes drained; a child that writes a lot
            // of output could otherwise block on a full pipe.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();

            return "";
        }

        /// <summary>
        /// Returns before the scan finishes. The task sets connected to true when any interface
        /// that is up has a description containing the adapter text; it never sets the flag back to
        /// false.
        /// </summary>
        public static void CheckConnection()
        {
            Task.Run(() =>
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (NetworkInterface ni in interfaces)
                    {
                        if (ni.OperationalStatus == OperationalStatus.Up)
                        {
                            IPv4InterfaceStatistics statistics = ni.GetIPv4Statistics();

                            // IndexOf(string) here is culture-sensitive and case-sensitive.
                            if (ni.Description.IndexOf("TAP-Windows") >= 0)
                                connected = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Rewrites Temp\&lt;Location_Id&gt;.ovpn, relative to the working directory, in place.
        /// Every line whose first space-separated word is auth-user-pass is pointed at
        /// Temp\auth.txt, and all other lines are kept. Returns without doing anything when no
        /// location is selected, and throws if the file is missing.
        /// </summary>
        internal static void PrepareConf()
        {

            if (Global.ServerLocation == null)
                return;

            string line;
            List<string> fileContents = new List<string>();
            StreamReader reader = new StreamReader("Temp\\" + Global.ServerLocation.Location_Id.ToString() + ".ovpn");
            while ((line = reader.ReadLine()) != null)
            {
                fileContents.Add(line);
            }
            reader.Close();
            StreamWriter writer;
            for (int i = 0; i < fileContents.Count; i++)
            {
                string str = fileContents[i];
                string[] strArr = str.Split(' ');
                // Only the first token is compared, so auth-user-pass on its own or followed by a
                // path both match. A line with leading spaces does not match, because its first
                // token is empty.
                if (strArr[0].CompareTo("auth-user-pass") == 0)
                {
                    // The C# literal yields two backslashes in the file, so the written line is
                    // auth-user-pass Temp\\auth.txt.
                    fileContents[i] = "auth-user-pass Temp\\\\auth.txt";
                }
            }
            writer = new StreamWriter("Temp\\" + Global.ServerLocation.Location_Id.ToString() + ".ovpn");
            foreach (var text in fileContents)
                writer.WriteLine(text);
            writer.Close();

        }


        /// <summary>
        /// Returns the first interface that is up, is Ethernet or Wi-Fi, and has an IPv4
        /// (InterNetwork) gateway; returns null when none qualifies.
        /// </summary>
        public static NetworkInterface GetActiveEthernetOrWifiNetworkInterface()
        {
            var activeInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(a => a.OperationalStatus == OperationalStatus.Up
                && (a.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || a.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                && a.GetIPProperties().GatewayAddresses.Any(g => g.Address.AddressFamily.ToString() == "InterNetwork"));
            return activeInterface;
        }

        /// <summary>
        /// Applies the DNS list through WMI to each IP-enabled adapter configuration whose Caption
        /// contains the active interface's description. This happens only when that description
        /// contains the adapter text, and nothing happens when no active interface is found.
        /// </summary>
        public static void SetDNS(string[] DnsString)
        {
            var activeInterface = GetActiveEthernetOrWifiNetworkInterface();
            if (activeInterface == null)
                return;

            var networkConfigMng = new ManagementClass("Win32_NetworkAdapterConfiguration");
            var networkConfigs = networkConfigMng.GetInstances();
            foreach (ManagementObject managementObject in networkConfigs)
            {
                if ((bool)managementObject["IPEnabled"])
                {
                    // The description is searched for inside Caption rather than compared as a
                    // whole string.
                    if ((managementObject["Caption"].ToString().Contains(activeInterface.Description)) && activeInterface.Description.Contains("TAP-Windows"))
                    {
                        var newDNS = managementObject.GetMethodParameters("SetDNSServerSearchOrder");
                        if (newDNS != null)
                        {
                            newDNS["DNSServerSearchOrder"] = DnsString;
                            managementObject.InvokeMethod("SetDNSServerSearchOrder", newDNS, null);
                        }
                    }
                }
            }
        }

        /* Check whether the process is running or not.Process Name is without Extension*/
        public static bool IsProcess(string processName)
        {
            // Cuts the last four characters when .exe appears anywhere in the name, ignoring case;
            // e.g. app.EXE becomes app, the form GetProcessesByName expects.
            if (processName.ToLower().IndexOf(".exe") >= 0)
                processName = processName.Substring(0, processName.Length - 4);

            if (System.Diagnostics.Process.GetProcessesByName(processName).Length == 0)
                return false;
            else
                return true;
        }

        /* Check whether the process is in foreground or not. Process Name is with Extension*/
        static bool IsProcessForeground(string processName)
        {
            // After the same extension trim, the name is compared case-sensitively with the
            // foreground process name.
            if (processName.ToLower().IndexOf(".exe") >= 0)
                processName = processName.Substring(0, processName.Length - 4);

            if (processName == GetForegroundProcessName())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Gets the owning process id of the foreground window and scans every process for it;
        /// returns Unknown when no process matches.
        /// </summary>
        static string GetForegroundProcessName()
        {
            IntPtr hwnd = GetForegroundWindow();

            uint pid;
            GetWindowThreadProcessId(hwnd, out pid);

            foreach (Process p in System.Diagnostics.Process.GetProcesses())
            {
                if (p.Id == pid)
                    return p.ProcessName;
            }
            return "Unknown";
        }

        /// <summary>
        /// Maps Environment.OSVersion to a name such as Windows 7, adding the service pack text
        /// when there is one; versions not listed give an empty string. E.g. NT 6.1 gives Windows
        /// 7, and NT 6.3 gives Windows 8.1.
        /// </summary>
        static string getOSInfo()
        {
            //Get Operating system information.
            System.OperatingSystem os = Environment.OSVersion;
            //Get version information about the os.
            Version vs = os.Version;

            //Variable to hold our return value
            string operatingSystem = "";

            if (os.Platform == System.PlatformID.Win32Windows)
            {
                //This is a pre-NT version of Windows
                switch (vs.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        if (vs.Revision.ToString() == "2222A")
                            operatingSystem = "98SE";
                        else
                            operatingSystem = "98";
                        break;
                    case 90:
                        operatingSystem = "Me";
                        break;
                    default:
                        break;
                }
            }
            else if (os.Platform == System.PlatformID.Win32NT)
            {
                switch (vs.Major)
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        break;
                    case 4:
                        operatingSystem = "NT 4.0";
                        break;
                    case 5:
                        if (vs.Minor == 0)
                            operatingSystem = "2000";
                        else
                            operatingSystem = "XP";
                        break;
                    case 6:
                        // Any NT 6 minor version above 2 maps to 8.1.
                        if (vs.Minor == 0)
                            operatingSystem = "Vista";
                        else if (vs.Minor == 1) operatingSystem = "7";
                        else if (vs.Minor == 2) operatingSystem = "8";
                        else operatingSystem = "8.1";
                        break;
                    case 10:
                        operatingSystem = "10";
                        break;
                    default:
                        break;
                }
            }
            //Make sure we actually got something in our OS check
            //We don't want to just return " Service Pack 2"
            //That information is useless without the OS version.
            if (operatingSystem != "")
            {
                //Got something.  Let's prepend "Windows" and get more info.
                operatingSystem = "Windows " + operatingSystem;
                //See if there's a service pack installed.  
                if (os.ServicePack != "")
                {
                    //Append it to the OS name.  i.e. "Windows XP Service Pack 3"
                    operatingSystem += " " + os.ServicePack;
                }
            }
            //Return the information we've gathered.
            return operatingSystem;
        }
    }
}
