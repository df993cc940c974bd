using System;
using System.Threading.Tasks;
using System.Windows;
using Renmenia.Globals;
using Renmenia.ViewModels;

namespace Renmenia
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            Application.Current.MainWindow = this;
            Global.LoginWindow = this;
            Global.LoginWindowStatus = true;
            // After a log out, the tray icon of the session that ended goes with it
            Global.ConnectWindow?.notifyIcon.Dispose();

            this.Title = Global.GetTitle();
            DataContext = new LoginViewModel();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A remembered account logs in again from the reply cached by the last login
            if (RegistryTools.GetSetting(Global.APP_NAME, "IsRemember", "No") == "Yes")
            {
                Remember.IsChecked = true;
                Communication.LoginWithFile();
            }
        }

        public void goErrorWindow()
        {
            this.Dispatcher.Invoke(() =>
            {
                Global.ErrorWindow = new ErrorWindow();
                Global.ErrorWindow.Show();
                this.Close();
            });
        }

        private void ShowSpinner()
        {
            BtnTransparent.Visibility = Visibility.Visible;
            Spinner.Visibility = Visibility.Visible;
            LoginGrid.Opacity = 0.8;
        }

        private void HideSpinner()
        {
            Spinner.Visibility = Visibility.Hidden;
            LoginGrid.Opacity = 1.0;
        }

        private void DisplayIncorrect(string message)
        {
            IncorrectPasswordLabel.Text = message;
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

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            string email = Email.Text.Trim();
            string pwd = Password.Password;
            if (email == "")
            {
                DisplayIncorrect((string)Application.Current.Resources["notice_account_empty"]);
            }
            else if (pwd == "")
            {
                DisplayIncorrect((string)Application.Current.Resources["notice_password_empty"]);
            }
            else
            {
                StartLogin(email, pwd);
            }
        }

        // The temporary login uses the device id as its account
        private void LoginTemp_Click(object sender, RoutedEventArgs e)
        {
            StartLogin(null, "temp");
        }

        private void StartLogin(string email, string pwd)
        {
            ShowSpinner();
            Task.Run(() =>
            {
                Global.LocalIPAddress = RegisterWindow.GetLocalIPAddress();
                String UUID = RegisterWindow.GetUUID();
                Global.isNotCallAPI = true;
                Global.apiFailedCount = 0;
                Communication.GetLogin(email ?? UUID, pwd, Global.LocalIPAddress, UUID);
            });
        }

        public void TryLogin()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (Global.LoginStatus == Global.LOGIN_SUCCESS || Global.LoginStatus == Global.LOGIN_EXPIRED)
                {
                    if (Remember.IsChecked == true)
                        RegistryTools.SaveSetting(Global.APP_NAME, "IsRemember", "Yes");
                    Global.ConnectWindow = new MainWindow();
                    Global.ProfileWindow = new ProfileWindow();
                    Global.ConnectWindow.Show();
                    this.Close();
                }
                else if (Global.LoginStatus == Global.LOGIN_ACCOUNT_INCORRECT)
                {
                    DisplayIncorrect((string)Application.Current.Resources["error_account_wrong"]);
                    HideSpinner();
                }
                else if (Global.LoginStatus == Global.LOGIN_PASSWORD_INCORRECT)
                {
                    DisplayIncorrect((string)Application.Current.Resources["error_password_wrong"]);
                    HideSpinner();
                }
                else
                {
                    RegistryTools.SaveSetting(Global.APP_NAME, "IsRemember", "No");
                    HideSpinner();
                }
                BtnTransparent.Visibility = Visibility.Hidden;
            });
        }
    }
}
