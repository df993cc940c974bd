/*
 * Supplies the login window's commands: two open help pages in the default browser, and one
 * replaces the login window with a registration window. The class holds no bindable state.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Timers;
using Renmenia.Models;
using MySql.Data.MySqlClient;
using System.ComponentModel;
using FontAwesome.WPF;

namespace Renmenia.ViewModels
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        public LoginViewModel()
        {
        }

        //忘记密码按钮
        public ICommand ForgotPasswordCommand
        {
            get
            {
                // A new ActionCommand is built on every get, and its second delegate returns true.
                // Starting a URL with Process.Start needs UseShellExecute, which ProcessStartInfo
                // defaults to true only on .NET Framework.
                return new ActionCommand
                    (
                        action: () =>
                        {
                            // forgot password
                            Process.Start(new ProcessStartInfo("https://helpdesk.example/portal/zh/kb/articles/password"));
                        },
                        () => true
                    );
            }
        }

        //注册新用户
        public ICommand SignupCommand
        {
            get
            {
                return new ActionCommand
                    (
                        action: () =>
                        {
                            // Signup VPN account
                            Global.RegisterWindow = new RegisterWindow();
                            // The registration window is shown before the login window closes, so
                            // a window stays open; under WPF's default shutdown mode, closing the
                            // last window ends the application.
                            Global.RegisterWindow.Show();
                            Global.LoginWindow.Close();
                        },
                        () => true
                    );
            }
        }

        //客服支持按钮
        public ICommand ShowSupportCommand
        {
            get
            {
                return new ActionCommand
                    (
                        action: () =>
                        {
                            // check support
                            Process.Start(new ProcessStartInfo("https://helpdesk.example"));
                        },
                        () => true
                    );
            }
        }
        /// <summary>
        /// Declared to satisfy INotifyPropertyChanged; nothing in this class raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }


}
