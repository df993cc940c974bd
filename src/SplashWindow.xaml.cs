/*
 * Runs at startup. The constructor makes this window the application's main window, calls
 * SysProxy.RemoveProxy, shows the version and checks for a TAP adapter. If the adapter is present,
 * every entry of Global.apiURLList goes to Communication.GetMainURLs. If it is missing,
 * InstallTapAdapter offers to launch an installer and then queries the same URLs whatever the
 * answer. GoToLogin logs Global.APP_API_URL and replaces this window with a new LoginWindow.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Management;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Win32;
using System.Threading.Tasks;
using Renmenia.Globals;
using Renmenia.Models;
using Renmenia.Views;

namespace Renmenia
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// Flipped by Click_Check and Click_Uncheck; only the uncheck path also writes to the
        /// registry.
        /// </summary>
        bool IsRemember = false;

        public SplashWindow()
        {

            InitializeComponent();
            Application.Current.MainWindow = this;
            Global.SplashWindow = this;
            SysProxy proxy = new SysProxy();
            proxy.RemoveProxy();
            tbVersion.Text = "Version " + Global.Version;
            this.Title = Global.GetTitle();

            // The adapter test runs inside the constructor, so a missing adapter brings up the
            // install prompt before the window is shown.
            if (!CheckAdapter()) { InstallTapAdapter(); }
            else
            {
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    Communication.GetMainURLs(Global.apiURLList[i]);
                }
            }
        }

        public void goErrorWindow()
        {
            Global.ErrorWindow = new ErrorWindow();
            Global.ErrorWindow.Show();
            this.Close();
        }

        private void LoginTemp(object sender, RoutedEventArgs e)
        {
            BtnTransparent.Visibility = Visibility.Visible;

            String UUID = GetUUID();
        }
        /// <summary>
        /// Uses the same WMI query as RegisterWindow.GetUUID: it returns the first
        /// Win32_ComputerSystemProduct UUID, or an empty string if WMI lists none.
        /// </summary>
        internal static string GetUUID()
        {
            string s = string.Empty;
            using (ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            foreach (ManagementObject mo in moc)
            {
                s = mo.Properties["UUID"].Value.ToString();
                break;
            }
            return s;
        }

        public static string GetLocalIPAddress_back()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());

            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /// <summary>
        /// Extracts the first dotted quad from the downloaded text, returning an empty string on a
        /// WebException or when nothing matches.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            string IP4Address = "";

            try
            {
                byte[] a;
                using (WebClient client = new WebClient())
                {
                    client.Credentials = CredentialCache.DefaultCredentials;
                    a = client.DownloadData("http://www.net.cn/static/customercare/yourip.asp"); //Create a byte array to hold the response data to a 'thread'.
                }
                string result = System.Text.Encoding.Default.GetString(a); //Convert the byte to a string with the default encoding.
                IP4Address = Regex.Match(result, @"(\d{1,3}\.){3}\d{1,3}").ToString(); //Get rid of all the tags so we've just got the IP
            }
            catch (WebException)
            {
            }
            return IP4Address;
        }



        /// <summary>
        /// Chooses the fastest adapter with a full 12-hex-digit physical address. Ties keep the
        /// earlier adapter, and if none qualifies the result is an empty string.
        /// </summary>
        private string GetMacAddress()
        {
            string macAddresses = string.Empty;

            long maxSpeed = -1;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string tempMac = nic.GetPhysicalAddress().ToString();
                if (nic.Speed > maxSpeed
                    && !string.IsNullOrEmpty(tempMac)
                    && tempMac.Length >= 12)
                {
                    maxSpeed = nic.Speed;
                    macAddresses = tempMac;
                }
            }

            return macAddresses;
        }

        /// <summary>
        /// The label hides itself after three seconds, through a background sleep and a dispatcher
        /// call back to the UI thread.
        /// </summary>
        private void DisplayIncorrect()
        {
            IncorrectPasswordLabel.Visibility = Visibility.Visible;

            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(3000);
                this.Dispatcher.Invoke(() =>
                {
                    IncorrectPasswordLabel.Visibility = Visibility.Hidden;
                });
            });
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }


        /// <summary>
        /// Cancelling the close keeps the splash instance alive and only hides it. While this
        /// handler is attached, the Close() calls in GoToLogin and goErrorWindow also just hide the
        /// window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        private void CloseButton_Checked(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) this.Dispatcher.BeginInvoke(new Action(() => this.DragMove()));
        }




        /// <summary>
        /// Unchecking saves "No" for IsRemember under the APP_NAME settings key, while Click_Check
        /// changes only the field.
        /// </summary>
        private void Click_Uncheck(object sender, RoutedEventArgs e)
        {
            RegistryTools.SaveSetting(Global.APP_NAME, "IsRemember", "No");
            IsRemember = false;
        }

        private void Click_Check(object sender, RoutedEventArgs e)
        {
            IsRemember = true;
        }

        //install
        private static string getOSInfo()
        {
            //Get Operating system information.
            OperatingSystem os = Environment.OSVersion;
            //Get version information about the os.
            Version vs = os.Version;

            //Variable to hold our return value
            string operatingSystem = "";

            // Win32Windows is the 9x family, whose names come from the minor version (0, 10, 90).
            if (os.Platform == PlatformID.Win32Windows)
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
            else if (os.Platform == PlatformID.Win32NT)
            {
                // In the NT family, major 5 splits into 2000 and XP, and major 6 splits by minor
                // version (0 Vista, 1 "7", 2 "8", 3 or higher "8.1"). Major 10 maps to "10", and
                // other majors give an empty result. Version 6.1 with Service Pack 1 becomes
                // "Windows 7 Service Pack 1".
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
                        if (vs.Minor == 0)
                            operatingSystem = "Vista";
                        else if (vs.Minor == 1)
                            operatingSystem = "7";
                        else if (vs.Minor == 2)
                            operatingSystem = "8";
                        else
                            operatingSystem = "8.1";
                        break;
                    case 10:
                        operatingSystem = "10";
                        break;
                    default:
                        break;
                }
            }
            //Make sure we actually got something in our OS check
            //We don't want to just return " Service Pack 2" or " 32-bit"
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

        /// <summary>
        /// Chooses the installer by substring. Any description containing "7", such as "Windows 7
        /// Service Pack 1", selects the Win7 build. Everything else, including the empty string
        /// returned for an unrecognized version, selects the Win10 build from TapPath.
        /// </summary>
        public void InstallAdapter()
        {
            if (getOSInfo().Contains("7"))
            {
                RunCommand(Global.TapPath + @"\tap_windows_9.24.2_Win7.exe");
            }
            else
            {
                RunCommand(Global.TapPath + @"\tap_windows_9.24.2_Win10.exe");
            }
        }

        /// <summary>
        /// Starts the file hidden, with no shell and with output and error redirected, which
        /// requires UseShellExecute to be false. It neither waits for the process nor reads its
        /// output, and it returns an empty string once started. Process.Start throws if the file
        /// cannot be launched.
        /// </summary>
        public string RunCommand(string filename, string arguments = "")
        {
            var process = new Process();

            process.StartInfo = new ProcessStartInfo
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = filename,
                Arguments = arguments,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            process.Start();

            return "";
        }




        /// <summary>
        /// Returns true only if some adapter's Description equals "TAP-Windows Adapter V9" exactly,
        /// including case and any suffix. An exception while listing adapters is shown in a message
        /// box and counts as not installed.
        /// </summary>
        private bool CheckAdapter()
        {
            bool tapExisted = false;

            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.Description == "TAP-Windows Adapter V9")
                    {
                        tapExisted = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return tapExisted;
        }

        /// <summary>
        /// Re-checks the adapter, then asks with OK/Cancel. OK launches the installer without
        /// waiting for it, and either answer queries the API URLs immediately, so installer and URL
        /// requests can overlap. If the re-check finds the adapter, neither the prompt nor the URL
        /// queries happen.
        /// </summary>
        private void InstallTapAdapter()
        {
            bool isTapInstalled = CheckAdapter();


            if (!isTapInstalled)
            {
                MessageBoxResult messageBoxResult = MessageBox.Show((string)Application.Current.Resources["notice_install_adapter"], Global.APP_NAME, MessageBoxButton.OKCancel);
                if (messageBoxResult == MessageBoxResult.OK)
                {
                    InstallAdapter();
                }
                for (int i = 0; i < Global.apiURLList.Count; i++)
                {
                    Communication.GetMainURLs(Global.apiURLList[i]);
                }
            }

        }
        //install


        public void GoToLogin()
        {
            // Writes the chosen API base URL to the console before replacing this window with a
            // new LoginWindow.
            Console.WriteLine("Selected Server: {0}", Global.APP_API_URL);
            Global.LoginWindow = new LoginWindow();
            Global.LoginWindow.Show();
            this.Close();
        }
    }

}
