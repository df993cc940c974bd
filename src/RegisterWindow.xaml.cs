/*
 * Drives the account-registration window. Register_Click validates the typed fields on the UI
 * thread, then a background task gathers the public IPv4 address and the machine UUID and calls
 * Communication.TryRegister. Results come back through ShowStatus and CheckLogin, which move onto
 * the UI thread with Dispatcher.Invoke and branch on Global.LoginStatus. A successful registration
 * starts Communication.GetLogin, and a successful login opens MainWindow through GoToMain.
 * BtnTransparent is hidden after every result, while the spinner and dimming are undone only by
 * the failure branches and GoToMain.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

using System.Net.Sockets;
using System.Windows.Controls.Primitives;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Renmenia.Globals;
using Renmenia.Models;
using Renmenia.Views;
using System.Net.Http;


namespace Renmenia
{
    /// <summary>
    /// Interaction logic for RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : Window
    {

        bool IsRemember = false;


        /// <summary>
        /// The window becomes Application.Current.MainWindow, so Global.ShowMainWindow shows this
        /// window while registration is on screen.
        /// </summary>
        public RegisterWindow()
        {
            InitializeComponent();
            Application.Current.MainWindow = this;
            Global.RegisterWindow = this;

            Global.LoginWindowStatus = false;

            this.Title = Global.GetTitle();

        }

        public void goErrorWindow()
        {
            Global.ErrorWindow = new ErrorWindow();
            Global.ErrorWindow.Show();
            this.Close();
        }
        /// <summary>
        /// Reads the UUID property of the first Win32_ComputerSystemProduct instance from WMI and
        /// stops there. It returns an empty string when WMI reports no instance.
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

        /// <summary>
        /// Runs on the UI thread through CheckLogin's Dispatcher.Invoke, so the 300 ms sleep
        /// freezes the interface briefly. Both windows are created before the main one is shown,
        /// and the spinner and opacity are reset after Close, on a window no longer displayed.
        /// </summary>
        public void GoToMain()
        {
            Global.ConnectWindow = new MainWindow();
            Global.ProfileWindow = new ProfileWindow();
            System.Threading.Thread.Sleep(300);
            Global.ConnectWindow.Show();
            this.Close();

            Spinner.Visibility = System.Windows.Visibility.Hidden;
            LoginGrid.Opacity = 1.0;
        }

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
        /// Picks the adapter with the highest reported Speed whose physical address string has at
        /// least 12 characters (six bytes as hex). Given a 1,000,000,000 bps Ethernet adapter and a
        /// 300,000,000 bps Wi-Fi adapter, Ethernet wins. On equal speeds the first listed adapter
        /// is kept, and if none qualifies the result is an empty string.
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
        /// Shows the message label, and a background task hides it three seconds later through the
        /// dispatcher. Each call starts its own timer, so with two calls one second apart the label
        /// disappears two seconds after the second call.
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



        private void CloseButton_Checked(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Starts a window drag only while the left button is held. The DragMove call is queued
        /// through BeginInvoke rather than made inside the mouse handler.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) this.Dispatcher.BeginInvoke(new Action(() => this.DragMove()));
        }

        private void Click_Check(object sender, RoutedEventArgs e)
        {
            IsRemember = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: empty username, username under 5
        /// characters after trimming (" abcd " fails, since "abcd" has 4), empty password or
        /// confirmation, then a mismatch. Only the username is trimmed, and passwords are compared
        /// as typed.
        /// </summary>
        private void Register_Click(object sender, RoutedEventArgs e)
        {
            string userName = UserName.Text.Trim();
            string pwd = Password.Text;
            string email = Email.Text;
            string mobile = Mobile.Text;
            string code = Code.Text;
            if (userName == "")
            {
                IncorrectPasswordLabel.Text = (string)Application.Current.Resources["notice_account_empty"];
                DisplayIncorrect();
            }
            else if (userName.Length < 5)
            {
                IncorrectPasswordLabel.Text = (string)Application.Current.Resources["notice_account_length"];
                DisplayIncorrect();
            }
            else if (Password.Text == "" || CPassword.Text == "")
            {
                IncorrectPasswordLabel.Text = (string)Application.Current.Resources["notice_password_empty"];
                DisplayIncorrect();
            }
            else if (Password.Text != CPassword.Text)
            {
                IncorrectPasswordLabel.Text = (string)Application.Current.Resources["notice_password_match"];
                DisplayIncorrect();
            }
            else
            {
                // Marks the request as in progress. ShowStatus and CheckLogin hide BtnTransparent
                // again when a result arrives.
                BtnTransparent.Visibility = Visibility.Visible;
                Spinner.Visibility = System.Windows.Visibility.Visible;
                LoginGrid.Opacity = 0.8;

                Spinner.Opacity = 1.0;
                // The network lookups and the registration call run off the UI thread, so every
                // control value was copied into locals beforehand.
                Task.Run(() =>
                {
                    Global.LocalIPAddress = GetLocalIPAddress();
                    String UUID = GetUUID();
                    Global.isNotCallAPI = true;
                    Global.apiFailedCount = 0;
                    Communication.TryRegister(userName, pwd, email, mobile, code, UUID);
                });



            }



        }

        /// <summary>
        /// Can be called from any thread, because Dispatcher.Invoke runs the body on the UI thread
        /// and blocks the caller until it finishes. Registration reuses the login codes: success
        /// logs in right away with the same credentials on a background task, 202 reports a
        /// duplicated account, and 203 reports a registration error. For any other code only the
        /// overlay is hidden and the spinner stays.
        /// </summary>
        public void ShowStatus(string username, string password)
        {
            this.Dispatcher.Invoke(() =>
                {
                    if (Global.LoginStatus == Global.LOGIN_SUCCESS)
                    {
                        Task.Run(() =>
                        {
                            Global.LocalIPAddress = GetLocalIPAddress();
                            String UUID = GetUUID();
                            Global.isNotCallAPI = true;
                            Global.apiFailedCount = 0;
                            Communication.GetLogin(username, password, Global.LocalIPAddress, UUID);
                        });
                    }
                    else if (Global.LoginStatus == Global.LOGIN_ACCOUNT_INCORRECT)
                    {
                        IncorrectPasswordLabel.Text = (string)Application.Current.Resources["error_account_duplicated"];
                        DisplayIncorrect();
                        Spinner.Visibility = System.Windows.Visibility.Hidden;
                        LoginGrid.Opacity = 1.0;
                    }
                    else if (Global.LoginStatus == Global.LOGIN_PASSWORD_INCORRECT)
                    {
                        IncorrectPasswordLabel.Text = (string)Application.Current.Resources["error_register"];
                        DisplayIncorrect();
                        Spinner.Visibility = System.Windows.Visibility.Hidden;
                        LoginGrid.Opacity = 1.0;
                    }
                    BtnTransparent.Visibility = Visibility.Hidden;
                });

        }
        /// <summary>
        /// LOGIN_SUCCESS and LOGIN_EXPIRED both open the main window, and a wrong account or
        /// password shows its message and restores the form. Any other code, such as
        /// LOGIN_NETWORK_ERROR, stores "No" for the IsRemember registry setting and restores the
        /// form without a message.
        /// </summary>
        public void CheckLogin()
        {
            this.Dispatcher.Invoke(() =>
                {
                    if (Global.LoginStatus == Global.LOGIN_SUCCESS || Global.LoginStatus == Global.LOGIN_EXPIRED)
                    {
                        GoToMain();
                    }
                    else if (Global.LoginStatus == Global.LOGIN_ACCOUNT_INCORRECT)
                    {
                        IncorrectPasswordLabel.Text = (string)Application.Current.Resources["error_account_wrong"];
                        DisplayIncorrect();
                        Spinner.Visibility = System.Windows.Visibility.Hidden;
                        LoginGrid.Opacity = 1.0;
                    }
                    else if (Global.LoginStatus == Global.LOGIN_PASSWORD_INCORRECT)
                    {
                        IncorrectPasswordLabel.Text = (string)Application.Current.Resources["error_password_wrong"];
                        DisplayIncorrect();
                        Spinner.Visibility = System.Windows.Visibility.Hidden;
                        LoginGrid.Opacity = 1.0;
                    }
                    else
                    {
                        RegistryTools.SaveSetting(Global.APP_NAME, "IsRemember", "No");
                        Spinner.Visibility = System.Windows.Visibility.Hidden;
                        LoginGrid.Opacity = 1.0;
                    }
                    BtnTransparent.Visibility = Visibility.Hidden;
                });
        }

        private void GoBack(object sender, RoutedEventArgs e)
        {
            Global.LoginWindow = new LoginWindow();
            Global.LoginWindow.Show();
            this.Close();
        }
    }

}
