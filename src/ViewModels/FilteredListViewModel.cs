/*
 * Backs the connect, profile, subscription and password windows with bindable state and commands,
 * and passes user actions on to Global, ManageConnection and Communication. The constructor
 * registers the first instance in Global.FilteredListviewModel and starts one shared foreground
 * timer. Each tick of that timer polls login status and expiry, tracks connect progress and
 * periodically checks user status. Connect and location commands check expiry and, for OpenVPN,
 * the TAP adapter before asking Communication for an account. Disconnect and logout stop the local
 * timers and tear down the tunnel by the path for Global.VPN_PROTOCOL. Navigation commands set
 * Application.Current.MainWindow and Global.CURRENT_WINDOW before they show the target window.
 */
using FontAwesome.WPF;
using Newtonsoft.Json;
using Renmenia.Globals;
using Renmenia.Models;
using Renmenia.Views;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Renmenia.ViewModels
{
    /// <summary>
    /// More than one instance can be built, but only the one created while
    /// Global.FilteredListviewModel is null gets RecentsList and MyMruList. Later instances leave
    /// both null until logout clears the global reference.
    /// </summary>
    public class FilteredListViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A one-second display timer created by StartServerUseTimer. The connect, disconnect and
        /// select-location paths stop it and set it to null, so the next start always builds a new
        /// one.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Measures time on the current server for Timer_Tick. It is replaced by a new Stopwatch on
        /// each start rather than reset.
        /// </summary>
        private Stopwatch stopWatch;
        private long downloadspeed;
        private long uploadspeed;
        /// <summary>
        /// The last IPv4 counters read by GetNetSpeed, kept only between its own steps.
        /// </summary>
        private IPv4InterfaceStatistics interfaceStats;
        /// <summary>
        /// Exists only while a reconnect is pending. ConnectCommand creates it when the user
        /// connects while already connected, and ConnectTimer_Tick stops and clears it once it
        /// reaches the connect branch.
        /// </summary>
        private DispatcherTimer ConnectTimer;
        private string changePasswordMsg;
        /// <summary>
        /// Unlike most setters here, this one skips the change notification when the value is
        /// unchanged, so rebinding the same tab raises no event.
        /// </summary>
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                if (value == selectedTabIndex) return;
                selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }
        int selectedTabIndex = 0;

        /// <summary>
        /// Created with the key "recent_server_list" and a size of 4, but only by the instance that
        /// registers itself in the constructor.
        /// </summary>
        public MruList MyMruList = null;
        private int versionCheckCycle = 0;
        /// <summary>
        /// Baselines for GetNetSpeed. They start at zero, so the first call reports every byte
        /// counted since the interface counters began, not the amount since a previous call.
        /// </summary>
        private long previousbytessend = 0, previousbytesreceived = 0;

        private string _NetDownloadSpeed;
        public string NetDownloadSpeed
        {
            get => _NetDownloadSpeed;
            set
            {
                _NetDownloadSpeed = value;
                OnPropertyChanged(nameof(NetDownloadSpeed));
            }
        }
        private string _NetUploadSpeed;
        public string NetUploadSpeed
        {
            get => _NetUploadSpeed;
            set
            {
                _NetUploadSpeed = value;
                OnPropertyChanged(nameof(NetUploadSpeed));
            }
        }
        /// <summary>
        /// A read-only pass-through to Global with no change notification, so a bound view sees a
        /// new value only when the binding is read again.
        /// </summary>
        public string Username
        {
            get => Global.LoggedShowInUser;
        }

        public string updateCommand_text
        {
            get => Global.Update_text;
        }

        public string AppnameVersion
        {
            get => "15.10.10";
        }

        public string ExpiryDate
        {
            get => _expiryDate;
            set
            {
                _expiryDate = value;
                OnPropertyChanged(nameof(ExpiryDate));
            }
        }
        public string PaidStatus
        {
            get => _paidStatus;
            set
            {
                _paidStatus = value;
                OnPropertyChanged(nameof(PaidStatus));
            }
        }

        public string Notice
        {
            get => _notice;
            set
            {
                _notice = value;
                OnPropertyChanged(nameof(Notice));
            }
        }

        /// <summary>
        /// Read by ConnectCommand and SelectLocationCommand to choose between waiting, reconnecting
        /// and connecting. Writing through the ConnectionStatus property also copies the value to
        /// the notify icon.
        /// </summary>
        private ConnectionStatus connectionStatus = ConnectionStatus.Disconnected;
        bool isShowAccountWindow = true;
        bool isShowIncorrectField = false;
        bool _IsShowWaitForChangingPassword = false;
        string _expiryDate;
        string _paidStatus;
        string _notice;

        /// <summary>
        /// Holds "OFF" until TurnOnFlashingBackground sets "ON". The view binds to the string
        /// value.
        /// </summary>
        string _FlashingBackground = "OFF";
        

        /// <summary>
        /// Registration happens only once, but every instance takes Global.LocationDB. Every
        /// instance also refreshes the connect window list when a server refresh is flagged.
        /// </summary>
        public FilteredListViewModel()
        {
            if (Global.FilteredListviewModel == null)
            {
                Global.FilteredListviewModel = this;
                RecentsList = new ObservableCollection<LocationData>();
                MyMruList = new MruList("recent_server_list", 4);

            }

            LocationDataStore = Global.LocationDB;
            if (Global.IsServerRefresh) Global.ConnectWindow.RefreshListView();

            // The foreground timer is global and built only when none exists, so later instances
            // do not add a second tick handler. LogoutCommand stops and clears it, so the next
            // login builds a fresh one wired to the new instance.
            if (Global.ForegroundCheckTimer == null)
            {
                Global.ForegroundCheckTimer = new DispatcherTimer(DispatcherPriority.Normal);
                // This TimeSpan constructor takes 100-nanosecond ticks. For example, an
                // IntervalTicks of 10,000,000 gives a one-second interval.
                Global.ForegroundCheckTimer.Interval = new TimeSpan(Global.IntervalTicks);
                Global.ForegroundCheckTimer.Tick += ForegroundCheckTimer_Tick;
                Global.ForegroundCheckTimer.Start();
            }
            ExpiryDate = Global.ExpiredDate;
        }
        /// <summary>
        /// Runs on the UI dispatcher. Each tick refreshes expiry, notice and paid status, then
        /// counts connected and connecting ticks and enforces the expiry time. apiCount and
        /// connectingCount count ticks, so their limits of 60 and 15 are measured in timer
        /// intervals, not in seconds.
        /// </summary>
        private void ForegroundCheckTimer_Tick(object sender, EventArgs e)
        {
            Global.CheckAndSetForeground();
            ExpiryDate = Global.ExpiredDate;
            Notice = Global.Notice;
            // LOGIN_SUCCESS hides the paid status and LOGIN_EXPIRED shows it; any other value keeps the
            // previous one.
            if (Global.LoginStatus == Global.LOGIN_SUCCESS)
                PaidStatus = "Hidden";
            else if (Global.LoginStatus == Global.LOGIN_EXPIRED)
                PaidStatus = "Visible";


            // After 60 connected ticks the counter goes back to zero and the user status is
            // checked on the server. isNotCallAPI and apiFailedCount are reset before the call,
            // the same way as before every other Communication call in this class.
            if (Global.IsConnect && Global.ConnectWindow.apiCount >= 60)
            {
                Global.ConnectWindow.apiCount = 0;
                Console.WriteLine("Called Force disconnect api");
                Global.isNotCallAPI = true;
                Global.apiFailedCount = 0;

                Communication.CheckUserStatus(Global.LoggedUserId);
            }

            Global.CheckAndSetForeground();

            // While a connect is in progress, connectingCount rises by one per tick. When it
            // reaches 15, the attempt is abandoned with an error box and the disconnected view,
            // and the rest of the tick is skipped. For example, with a one-second interval that is
            // about 15 seconds.
            if (Global.IsConnecting)
            {
                if(Global.IsConnect)
                {
                    Global.ConnectWindow.ShowConnectedStatus();
                }
                if (Global.ConnectWindow.connectingCount >= 15)
                {
                    MessageBox.Show((string)Application.Current.Resources["error_connect"], "Renmenia 15.10.10", MessageBoxButton.OK);
                    Global.ConnectWindow.connectingCount = 0;
                    Global.ConnectWindow.ShowDisconnectStatus();
                    return;
                }
                // OpenVPN progress is polled only for that protocol; the other protocol is not
                // checked here.
                if (Global.VPN_PROTOCOL.Equals("OpenVPN"))
                    Global.ConnectWindow.CheckOpenVPNConnect();

                Global.ConnectWindow.connectingCount++;
            }

            // Each connected tick increments apiCount, which feeds the 60-tick status check above,
            // and redraws the connected time.
            if (Global.IsConnect)
            {
                Global.ConnectWindow.apiCount++;
                Console.WriteLine("Connected Count: " + Global.ConnectWindow.apiCount.ToString());
                Global.ConnectWindow.ShowConnectedTime();
                // Only LOGIN_EXPIRED accounts are held to EXPIRE_TIME. Once now passes it,
                // the tunnel is torn down by the protocol's own path and the rest of the tick is
                // skipped.
                if (Global.LoginStatus == Global.LOGIN_EXPIRED)
                {
                    DateTime now = DateTime.Now;
                    if (DateTime.Compare(now, Global.EXPIRE_TIME) > 0)
                    {
                        if (Global.VPN_PROTOCOL.Equals("OpenVPN"))
                        {
                            Global.ConnectWindow.DisconnectOpenVPN();
                        }
                        else
                        {
                            Global.ConnectWindow.V2rayuse_do();
                            ManageConnection.DisconnectAndRemove();
                        }
                        Global.ConnectWindow.ShowDisconnectStatus();
                        return;
                    }
                }
            }

            // Reached only if neither early return above fired.
            if (Global.IsConnecting && Global.VPN_PROTOCOL.Equals("OpenVPN"))
                Global.ConnectWindow.CheckOpenVPNConnect();
        }

        /// <summary>
        /// Starts the per-second display of time spent on the server. Timer_Tick formats the
        /// stopwatch into UseServerTime, and the stop logic lives in the commands that clear timer
        /// and stopWatch.
        /// </summary>
        internal void StartServerUseTimer()
        {
            timer = new DispatcherTimer();
            timer.Tick += Timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            stopWatch = new Stopwatch();
            stopWatch.Start();
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The escaped colons are required in a custom TimeSpan format. hh shows hours within a
            // day, so 3,725 seconds shows as 01:02:05, while 25 hours shows as 01:00:00 because
            // days are dropped.
            TimeSpan elapsed = TimeSpan.FromMinutes(stopWatch.Elapsed.TotalMinutes);
            UseServerTime = elapsed.ToString("hh\\:mm\\:ss");
            // The time is pushed to the connect window only after a server refresh and only while
            // connected. Otherwise only the bound property changes.
            if (Global.IsServerRefresh && connectionStatus == ConnectionStatus.Connected)
                Global.ConnectWindow.ShowConnectedTime(UseServerTime);
        }

        /// <summary>
        /// Shows the kilobytes sent and received since the previous call. Only the first interface
        /// returned by GetAllNetworkInterfaces is read. For example, 3,145,728 bytes sent since
        /// the previous call shows as "3072 KB/s".
        /// </summary>
        public void GetNetSpeed()
        {
            // Reads the first adapter only. If the system reports no interfaces, this index
            // throws.
            interfaceStats = NetworkInterface.GetAllNetworkInterfaces()[0].GetIPv4Statistics();
            // The division by 1024 is integer division and truncates, so 1,500 bytes shows as 1.
            // The difference covers whatever time has passed since the previous call, so the
            // figure is a rate per second only when callers call once a second.
            uploadspeed = (interfaceStats.BytesSent - previousbytessend) / 1024;
            downloadspeed = (interfaceStats.BytesReceived - previousbytesreceived) / 1024;
            // These become the baselines for the next call, so each reading covers only the
            // traffic since the last one.
            previousbytessend = interfaceStats.BytesSent;
            previousbytesreceived = interfaceStats.BytesReceived;

            NetDownloadSpeed = Math.Round((double)downloadspeed, 2).ToString() + " KB/s";
            NetUploadSpeed = Math.Round((double)uploadspeed, 2).ToString() + " KB/s";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter in this class passes nameof explicitly, so the CallerMemberName default is
        /// not relied on. With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setter notifies even when the value is unchanged, and forwards it to
        /// Global.NotifyIconViewModel only when that view model exists.
        /// </summary>
        public ConnectionStatus ConnectionStatus
        {
            get
            {
                return connectionStatus;
            }
            set
            {
                connectionStatus = value;

                if (Global.NotifyIconViewModel != null)
                    Global.NotifyIconViewModel.ConnectionStatus = value;
                OnPropertyChanged(nameof(ConnectionStatus));
            }
        }

        public ObservableCollection<LocationData> LocationList { get; set; }

        private LocationDB _locationData;

        /// <summary>
        /// Set from Global.LocationDB in the constructor. Setting it raises PropertyChanged so the
        /// location list rebinds.
        /// </summary>
        public LocationDB LocationDataStore { get => _locationData; set { _locationData = value; OnPropertyChanged(nameof(LocationDataStore)); } }

        private string _locationFilter;
        /// <summary>
        /// While the openvpn process is still running and a reconnect from the connected state is
        /// flagged, each tick calls OnlyDisconnect and leaves the timer running. Once the process
        /// is gone, the tick either connects or offers the adapter install, then stops and discards
        /// the timer.
        /// </summary>
        private void ConnectTimer_Tick(object sender, EventArgs e)
        {
            if (FilteredListViewModel.IsProcess("openvpn.exe") && Global.IsConnectingInConnectedStatus)
                ManageConnection.OnlyDisconnect();
            else
            {
                if (NetAdapters())
                {
                    ManageConnection.Connect();
                    Console.WriteLine("进行到FilteredListViewModel.cs--198");
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show("Please install TAP-Windows Provider V9 Netowrk apdaters", "Notice", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        ManageConnection.InstallAdapter();
                    }
                }
                // The timer is stopped before the field is cleared so that no further tick reaches
                // this handler. ConnectCommand builds a new one on the next reconnect.
                ConnectTimer.Stop();
                ConnectTimer = null;
            }
        }
               

        /// <summary>
        /// The ".exe" test ignores case and then drops the last four characters, because
        /// GetProcessesByName takes names without an extension. For example, "OpenVPN.EXE" becomes
        /// "OpenVPN". The method returns true when at least one matching process exists.
        /// </summary>
        public static bool IsProcess(string processName)
        {
            if (processName.ToLower().IndexOf(".exe") >= 0) processName = processName.Substring(0, processName.Length - 4);
            if (System.Diagnostics.Process.GetProcessesByName(processName).Length > 0) return true;
            else return false;
        }

        /// <summary>
        /// Uses the same name stripping as IsProcess, then compares the name with the foreground
        /// window's process name. This comparison is case-sensitive.
        /// </summary>
        private static bool IsProcessForeground(string processName)
        {
            if (processName.ToLower().IndexOf(".exe") >= 0) processName = processName.Substring(0, processName.Length - 4);
            if (processName == GetForegroundProcessName()) return true;
            else return false;
        }

        #region WIN API Functions and Constants
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        #endregion

        /// <summary>
        /// Gets the process id that owns the foreground window and scans every running process for
        /// it. It returns "Unknown" when no process matches, for example when the owner has already
        /// exited.
        /// </summary>
        private static string GetForegroundProcessName()
        {
            IntPtr hwnd = GetForegroundWindow();
            uint pid;
            GetWindowThreadProcessId(hwnd, out pid);
            foreach (Process p in System.Diagnostics.Process.GetProcesses())
            {
                if (p.Id == pid) return p.ProcessName;
            }
            return "Unknown";
        }

        private bool NetAdapters()
        {
            bool bFound = false;

            try
            {
                foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {

                    Debug.WriteLine(netInterface.Description);
                    if (netInterface.Description == "TAP-Windows Adapter V9")
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return true;
        }

        /// <summary>
        /// The getter builds a new ActionCommand on every read, and its can-execute always returns
        /// true. The order of checks is: selected server, then expiry, then the OpenVPN adapter and
        /// account request, then the branch on connectionStatus.
        /// </summary>
        public ICommand ConnectCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {

                       // Global.ServerLocation is set by SelectLocationCommand. Without a selected
                       // server nothing else runs.
                       if (Global.ServerLocation == null)
                       {
                           MessageBox.Show("请先选择要连接的服务器", "注意", MessageBoxButton.OK);
                       }
                       else
                       {

                           // Only LOGIN_EXPIRED accounts are checked. Once the current time is
                           // past EXPIRE_TIME, the user is sent to a new subscription window and
                           // the connect attempt ends.
                           if (Global.LoginStatus == Global.LOGIN_EXPIRED)
                           {
                               DateTime now = DateTime.Now;
                               if (DateTime.Compare(now, Global.EXPIRE_TIME) > 0)
                               {
                                   // MainWindow is pointed at the subscription window before the
                                   // connect window closes. If the application shuts down when its
                                   // main window closes, this order keeps it running.
                                   Global.CURRENT_WINDOW = Global.SUBSCR_WIN;
                                   Global.SubscrWindow = new SubscriptionWindow();
                                   Application.Current.MainWindow = Global.SubscrWindow;
                                   Global.SubscrWindow.Show();
                                   Global.ConnectWindow.Close();
                                   return;
                               }
                           }

                           // For OpenVPN a missing adapter ends the command after the install
                           // prompt. Otherwise the account is requested and execution continues
                           // into the status branch below, because this block has no return after
                           // the request.
                           if (Global.VPN_PROTOCOL.Equals("OpenVPN"))
                           {
                               if (!CheckAdapter()) {
                                   InstallTapAdapter();
                                   return;
                               }

                               Global.ConnectWindow.ShowConnectingStatus(Global.ServerLocation.Location);
                               Global.isNotCallAPI = true;
                               Global.apiFailedCount = 0;
                               Communication.GetAccount(Global.LoggedUserId, Global.VPN_PROTOCOL, GetUUID());

                           }

                           // While a connect is already in progress, the command only resets the
                           // speed and location display and asks the user to wait.
                           if (connectionStatus == ConnectionStatus.Connecting)
                           {
                               CNConnectStatus = "连接中";
                               NetDownloadSpeed = "0";
                               NetUploadSpeed = "0";
                               this.SelectedLocation = "正在连接，请耐心等待";
                               MessageBox.Show("正在连接，请耐心等待", "注意", MessageBoxButton.OK);
                           }
                           else if (connectionStatus == ConnectionStatus.Connected)
                           {
                               // While connected, the flag makes ConnectTimer_Tick keep
                               // disconnecting until the openvpn process has exited, and then
                               // connect again.
                               Global.IsConnectingInConnectedStatus = true;

                               ManageConnection.DisconnectAndRemove();

                               UseServerTime = "";
                               SelectedLocation = "";
                               SelectedFlag = null;

                               if (timer != null)
                               {
                                   timer.Stop();
                                   timer = null;
                               }

                               if (stopWatch != null)
                               {
                                   stopWatch.Stop();
                                   stopWatch = null;
                               }
                               // Polls once per second. The tick handler ends the polling itself
                               // after it connects.
                               ConnectTimer = new DispatcherTimer(DispatcherPriority.Normal);
                               ConnectTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
                               ConnectTimer.Tick += ConnectTimer_Tick;
                               ConnectTimer.Start();
                           }
                           else
                           {
                               // When disconnected, this clears the reconnect flag, connects at
                               // once and blanks the side panel so nothing stale shows while
                               // connecting.
                               Global.IsConnectingInConnectedStatus = false;
                               if (NetAdapters())
                               {
                                   ManageConnection.Connect();
                                   Console.WriteLine("进行到FilteredListViewModel.cs--293");
                                   SelectedTabIndex = 0;
                                   //连接时不显示右边
                                   SelectedFlag = null;
                                   SelectedLocation = "";
                                   UseServerTime = "";
                                   NetDownloadSpeed = "0";
                                   NetUploadSpeed = "0";

                               }
                               else
                               {
                                   MessageBoxResult result = MessageBox.Show("Please install TAP-Windows Provider V9 Netowrk apdaters", "Notice", MessageBoxButton.OKCancel);

                                   if (result == MessageBoxResult.OK)
                                   {
                                       ManageConnection.InstallAdapter();
                                   }
                               }
                           }
                       }
                   },
                   () => true
                   );
            }
        }
        /// <summary>
        /// Stops the display timer and stopwatch, then shows the disconnected view before the
        /// tunnel is torn down. OpenVPN uses the connect window's own disconnect, and the other
        /// protocol also removes the connection through ManageConnection.
        /// </summary>
        public ICommand DisconnectCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       if (timer != null)
                       {
                           timer.Stop();
                           timer = null;
                       }

                       if (stopWatch != null)
                       {
                           stopWatch.Stop();
                           stopWatch = null;
                       }
                       Global.ConnectWindow.ShowDisconnectStatus();
                       if (Global.VPN_PROTOCOL.Equals("OpenVPN"))
                       {
                           Global.ConnectWindow.DisconnectOpenVPN();
                       }
                       else
                       {
                           Global.ConnectWindow.V2rayuse_do();
                           ManageConnection.DisconnectAndRemove();
                       }
                   },
                   () => true
                   );
            }
        }
        /// <summary>
        /// Setting IsServerRefresh is what later lets Timer_Tick, the constructor and
        /// SelectLocationCommand update the connect window. The server list request also carries
        /// the machine UUID from GetUUID.
        /// </summary>
        public ICommand RefreshServerCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       Global.IsServerRefresh = true;
                       String uuid = GetUUID();
                       Communication.GetServerList(Global.LoggedInUser, Global.Password, Global.LocalIPAddress, uuid);
                   },
                   () => true
                   );
            }
        }

        /// <summary>
        /// Opens Global.Update_url with Process.Start, using whatever it is set to at the time the
        /// command runs.
        /// </summary>
        public ICommand updateCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo(Global.Update_url));
                   },
                   () => true
                   );
            }
        }
        public ICommand ShowSupportCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo("https://support.vpnservice.example"));
                   },
                   () => true
                   );
            }
        }
        /// <summary>
        /// Reads the UUID property of the first Win32_ComputerSystemProduct instance from WMI and
        /// stops there. If WMI returns no instances, the result stays an empty string. Both the
        /// class and the collection are disposed by the using blocks.
        /// </summary>
        internal static String GetUUID()
        {

            string uuid = string.Empty;
            using (ManagementClass mclass = new ManagementClass("Win32_ComputerSystemProduct"))
            using (ManagementObjectCollection moc = mclass.GetInstances())
            foreach (ManagementObject mo in moc)
            {
                uuid = mo.Properties["UUID"].Value.ToString();
                break;
            }
            return uuid;
        }

        /// <summary>
        /// Points MainWindow at the profile window before closing the connect window, the same
        /// order used by the subscription switches.
        /// </summary>
        public ICommand ViewProfileCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       Application.Current.MainWindow = Global.ProfileWindow;
                       Global.CURRENT_WINDOW = Global.SETTING_WIN;
                       Global.ProfileWindow.Show();
                       Global.ConnectWindow.Close();

                   },
                   () => true
                   );
            }
        }

        /// <summary>
        /// The command parameter must be a Window, because the cast throws for any other object.
        /// The connect window is shown again and the calling window is closed.
        /// </summary>
        public ICommand BackToConnectCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (o) =>
                    {
                        Application.Current.MainWindow = Global.ConnectWindow;
                        Global.CURRENT_WINDOW = Global.MAIN_WIN;
                        Global.ConnectWindow.Show();
                        ((Window)o).Close();


                    },
                    (o) => true
                    );
            }
        }
        /// <summary>
        /// Shows the profile window and hides the subscription window, which must already exist in
        /// Global.SubscrWindow.
        /// </summary>
        public ICommand BackToSettingCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (o) =>
                    {
                        Global.ProfileWindow.Show();
                        Global.SubscrWindow.Hide();
                    },
                    (o) => true
                    );
            }
        }

        /// <summary>
        /// The same swap as BackToSettingCommand, but hides the record window instead.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (o) =>
                    {
                        Global.ProfileWindow.Show();
                        Global.RecordWindow.Hide();
                    },
                    (o) => true
                    );
            }
        }
        /// <summary>
        /// The parameter must be a Window. It is hidden rather than closed, so it can be shown
        /// again later.
        /// </summary>
        public ICommand BackToProfileCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (o) =>
                    {
                        Global.ProfileWindow.Show();
                        ((Window)o).Hide();
                    },
                    (o) => true
                    );
            }
        }
        /// <summary>
        /// Uses the non-generic RelayCommand with no can-execute. It hides the side menu and stops
        /// the display timer first, then checks expiry. Only then does it pick the server, unless a
        /// connect is already in progress.
        /// </summary>
        public ICommand SelectLocationCommand
        {
            get
            {
                return new RelayCommand(
                    (x) =>
                    {
                        Global.ConnectWindow.HideSideMenu();

                        if (timer != null)
                        {
                            timer.Stop();
                            timer = null;
                        }

                        if (stopWatch != null)
                        {
                            stopWatch.Stop();
                            stopWatch = null;
                        }
                        // Same expiry rule as ConnectCommand. It also clears IsFromSetting, which
                        // ShowRecordCommand sets to true.
                        if (Global.LoginStatus == Global.LOGIN_EXPIRED)
                        {
                            DateTime now = DateTime.Now;
                            if (DateTime.Compare(now, Global.EXPIRE_TIME) > 0)
                            {
                                Global.IsFromSetting = false;
                                Global.CURRENT_WINDOW = Global.SUBSCR_WIN;
                                Global.SubscrWindow = new SubscriptionWindow();
                                Application.Current.MainWindow = Global.SubscrWindow;
                                Global.SubscrWindow.Show();
                                Global.ConnectWindow.Close();
                                return;
                            }
                        }

                        if (connectionStatus != ConnectionStatus.Connecting)
                        {

                            // x is expected to be the LocationData of the clicked item. Any other
                            // value leaves ServerLocation null.
                            Global.ServerLocation = x as LocationData;

                            if (Global.IsServerRefresh)
                            {
                                Global.ConnectWindow.ShowConnectingStatus(Global.ServerLocation.Location);
                            }

                            // V2Ray requests an account straight away. The OpenVPN path first
                            // drops an existing tunnel and checks the TAP adapter, and asks for an
                            // account only when the adapter is present.
                            if (Global.VPN_PROTOCOL.Equals("V2Ray"))
                            {
                                Global.isNotCallAPI = true;
                                Global.apiFailedCount = 0;
                                Communication.GetAccount(Global.LoggedUserId, Global.VPN_PROTOCOL, GetUUID());
                            }
                            else
                            {
                                if (Global.IsConnect)
                                {
                                    Global.ConnectWindow.DisconnectOpenVPN();

                                }    

                                if(!CheckAdapter())
                                {
                                    InstallTapAdapter();
                                }
                                else
                                {
                                    Global.ConnectWindow.ShowConnectingStatus(Global.ServerLocation.Location);
                                    Global.isNotCallAPI = true;
                                    Global.apiFailedCount = 0;
                                    Communication.GetAccount(Global.LoggedUserId, Global.VPN_PROTOCOL, GetUUID());
                                }
                                
                            }
                        }
                        else
                        {
                            MessageBox.Show("正在连接，请断开当前连接再试", "Notice", MessageBoxButton.OK);
                        }
                    }
                    );
            }
        }
        /// <summary>
        /// Tears down any connection and clears the stored credentials. It then sets the remember
        /// flag to "No" in the registry and empties the saved user file. Finally it stops the
        /// shared foreground timer and replaces the connect and profile windows with a new login
        /// window.
        /// </summary>
        public ICommand LogoutCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (o) =>
                    {
                        // DisconnectAndRemove runs here whether or not Global.IsConnect is set,
                        // and again for a connected non-OpenVPN tunnel below.
                        ManageConnection.DisconnectAndRemove();

                        if (Global.IsConnect)
                        {
                            if (Global.VPN_PROTOCOL.Equals("OpenVPN"))
                            {
                                Global.ConnectWindow.DisconnectOpenVPN();
                            }
                            else
                            {
                                Global.ConnectWindow.V2rayuse_do();
                                ManageConnection.DisconnectAndRemove();
                                Global.ConnectWindow.ShowDisconnectStatus();
                            }
                        }
                        Global.LoggedInUser = "";
                        Global.Password = "";
                        Global.IsServerRefresh = false;
                        Global.IsLogout = true;
                        RegistryTools.SaveSetting("Renmenia 15.10.10", "IsRemember", "No");

                        // The path is relative to the process working directory. File.WriteAllText
                        // throws if the Temp folder does not exist there.
                        File.WriteAllText(Path.Combine("Temp", "user.txt"), "");
                        Global.ForegroundCheckTimer.Stop();
                        Global.ForegroundCheckTimer = null;
                        Global.LoginWindow = new LoginWindow();
                        Global.LoginWindow.Show();
                        Global.ConnectWindow.Hide();
                        Global.ProfileWindow.Hide();
                        Global.ConnectWindow = null;
                        Global.ProfileWindow = null;
                        // Clearing this lets the next FilteredListViewModel register itself and
                        // recreate RecentsList and MyMruList.
                        Global.FilteredListviewModel = null;
                    },
                    (o) => true
                    );
            }
        }
        /// <summary>
        /// Only hides the window passed as the parameter. The actual change goes through
        /// UpdatePasswordCommand.
        /// </summary>
        public ICommand ChangePasswordCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (o) =>
                    {
                        ((Window)o).Hide();
                    },
                    (o) => true
                    );
            }
        }
        public ICommand CheckoutCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo("https://www.vpnservice.example/checkout.php"));
                   },
                   () => true
                   );
            }
        }
        public bool IsShowAccountWindow
        {
            get => isShowAccountWindow;
            set
            {
                isShowAccountWindow = value;
                OnPropertyChanged(nameof(IsShowAccountWindow));
            }
        }
        public bool IsShowIncorrectField
        {
            get => isShowIncorrectField;
            set
            {
                isShowIncorrectField = value;
                OnPropertyChanged(nameof(IsShowIncorrectField));
            }
        }
        public bool IsShowWaitForChangingPassword
        {
            get => _IsShowWaitForChangingPassword;
            set
            {
                _IsShowWaitForChangingPassword = value;
                OnPropertyChanged(nameof(IsShowWaitForChangingPassword));
            }
        }
        /// <summary>
        /// Checks in order: empty fields, mismatch, then old password against Global.Password.
        /// Testing for null first keeps the Equals call below from dereferencing null. Only when
        /// all checks pass does the change run on a thread pool thread.
        /// </summary>
        public ICommand UpdatePasswordCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       // While a change is in progress, further clicks are ignored.
                       if (IsShowWaitForChangingPassword) return;
                       IsShowIncorrectField = false;
                       if (CurrentPassword == null || NewPassword == null || ConfirmNewPassword == null)
                       {
                           ChangePasswordMsg = "Please enter values.";
                           IsShowIncorrectField = true;
                       }
                       else if (!NewPassword.Equals(ConfirmNewPassword))
                       {
                           ChangePasswordMsg = "Password not matching.";
                           IsShowIncorrectField = true;
                       }
                       else if (CurrentPassword != Global.Password)
                       {
                           ChangePasswordMsg = "Old Password is not correct.";
                           IsShowIncorrectField = true;
                       }
                       else
                       {
                           IsShowWaitForChangingPassword = true;

                           // Both stores are updated even when the first one fails, and the change
                           // counts as a success only if both return true.
                           Task.Run(() =>
                           {
                               // Do any work on the server that will take some time
                               bool pwdChanged = true;

                               SubscriptionDB subscription = new SubscriptionDB();
                               if (!subscription.ChangePassword(NewPassword))
                               {
                                   pwdChanged = false;
                               }

                               UserDB user = new UserDB();
                               if (!user.ChangePassword(NewPassword))
                               {
                                   pwdChanged = false;
                               }
                               IsShowWaitForChangingPassword = false;

                               // The outcome is applied on the UI dispatcher. Global.Password is
                               // updated only on success, so the old-password check above keeps
                               // matching the stored value.
                               Application.Current.Dispatcher.Invoke(() =>
                               {
                                   if (pwdChanged)
                                   {
                                       Global.Password = NewPassword;
                                       ChangePasswordMsg = "Password is updated.";
                                   }
                                   else ChangePasswordMsg = "Error!";
                                   // IsShowIncorrectField doubles as the visibility flag for any
                                   // message, so the success text is also shown through it.
                                   IsShowIncorrectField = true;
                                   if (IsShowIncorrectField)
                                   {
                                       // This runs inside Dispatcher.Invoke, so CurrentDispatcher
                                       // here is the UI dispatcher, captured for the delayed hide.
                                       Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                                       Task task = Task.Factory.StartNew(() =>
                                       {
                                           // Sleeping on a background task keeps the UI
                                           // responsive. After 3,000 ms the message is hidden on
                                           // the UI thread.
                                           Thread.Sleep(3000);
                                           dispatcher.Invoke(() =>
                                           {
                                               IsShowIncorrectField = false;
                                           });
                                       });
                                   }
                               });
                           });
                       }
                   },
                   () => true
                   );
            }
        }
        public string ChangePasswordMsg
        {
            get => changePasswordMsg;
            set
            {
                changePasswordMsg = value;
                OnPropertyChanged(nameof(ChangePasswordMsg));
            }
        }
        /// <summary>
        /// These are plain auto-properties without change notification. The view writes them and
        /// UpdatePasswordCommand reads them.
        /// </summary>
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmNewPassword { get; set; }



        public ObservableCollection<LocationData> RecentsList { get; set; }

        private void TurnOnFlashingBackground()
        {
            FlashingBackground = "ON";

        }
        /// <summary>
        /// The setter skips unchanged values, so repeated "ON" writes raise only one notification.
        /// </summary>
        public string FlashingBackground
        {
            get
            {
                return _FlashingBackground;
            }
            set
            {
                if (FlashingBackground == value)
                {
                    return; // No need to refresh the page again and again
                }
                _FlashingBackground = value;
                OnPropertyChanged(nameof(FlashingBackground));
            }
        }

        public string SubscriptionType
        {
            get => Global.SubscriptionType;
        }
        public string SubscriptionStatement
        {
            get => Global.SubscriptionStatement;
        }

        public bool IsSubscriptionCancelled
        {
            get => Global.IsSubScriptionCancelled;
        }

        public ICommand ShowContactUSCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo("https://www.vpnservice.example/contact-us.php"));
                   },
                   () => true
                   );
            }
        }
        public ICommand ShowFAQCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo("https://www.vpnservice.example/FAQs.php"));
                   },
                   () => true
                   );
            }
        }
        public ICommand ShowPrivacyCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo("https://www.vpnservice.example/privacy-policy.php"));
                   },
                   () => true
                   );
            }
        }
        public ICommand ShowTermsOfUseCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo("https://www.vpnservice.example/terms.php"));
                   },
                   () => true
                   );
            }
        }
        public ICommand UpdateVersionCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                   },
                   () => true
                   );
            }
        }
        /// <summary>
        /// Builds a new subscription window on each use and makes it the main window, hiding the
        /// profile window rather than closing it.
        /// </summary>
        public ICommand ShowRechargeCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       Global.CURRENT_WINDOW = Global.SUBSCR_WIN;
                       Global.SubscrWindow = new SubscriptionWindow();
                       Application.Current.MainWindow = Global.SubscrWindow;
                       Global.SubscrWindow.Show();
                       Global.ProfileWindow.Hide();

                   },
                   () => true
                   );
            }
        }
        /// <summary>
        /// Like ShowRechargeCommand, but for a new ProtocolWindow.
        /// </summary>
        public ICommand SelectProtocolCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       Global.CURRENT_WINDOW = Global.PROTOCOL_WIN;
                       Global.ProtocolWindow = new ProtocolWindow();
                       Application.Current.MainWindow = Global.ProtocolWindow;
                       Global.ProtocolWindow.Show();
                       Global.ProfileWindow.Hide();

                   },
                   () => true
                   );
            }
        }
        /// <summary>
        /// Does nothing until Global.APP_API_URL is set. IsFromSetting marks that the record window
        /// was opened from the profile window.
        /// </summary>
        public ICommand ShowRecordCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       if (Global.APP_API_URL == null) return;
                       Global.IsFromSetting = true;
                       Global.CURRENT_WINDOW = Global.RECORD_WIN;
                       Global.RecordWindow = new RecordWindow();
                       Application.Current.MainWindow = Global.RecordWindow;
                       Global.RecordWindow.Show();
                       Global.ProfileWindow.Hide();

                   },
                   () => true
                   );
            }
        }
        /// <summary>
        /// Same APP_API_URL guard, then the usual reset of isNotCallAPI and apiFailedCount before
        /// the Communication call.
        /// </summary>
        public ICommand ShowQiandaoCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       if (Global.APP_API_URL == null) return;

                       Global.isNotCallAPI = true;
                       Global.apiFailedCount = 0;
                       Communication.GetQianDao(Global.LoggedUserId);
                   },
                   () => true
                   );
            }
        }
        public ICommand ShowUpdateCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo(Global.UPDATE_URL));
                   },
                   () => true
                   );
            }
        }
        public ICommand ShowShareCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo(Global.SHARE_URL));
                   },
                   () => true
                   );
            }
        }
        public ICommand ShowRatingCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo(Global.RATING_URL));
                   },
                   () => true
                   );
            }
        }
        public ICommand ShowAgentCommand
        {
            get
            {
                return new ActionCommand(
                   () =>
                   {
                       System.Diagnostics.Process.Start(new ProcessStartInfo(Global.AGENT_URL));
                   },
                   () => true
                   );
            }
        }

        bool autoStart = false;
        /// <summary>
        /// Notifies only when the value actually changes.
        /// </summary>
        public bool AutoStart
        {
            get { return autoStart; }
            set
            {
                if (autoStart != value)
                {
                    autoStart = value;
                    OnPropertyChanged(nameof(AutoStart));
                }
            }
        }

        public string LocationFilter
        {
            get => _locationFilter;
            set
            {
                _locationFilter = value;
                OnPropertyChanged(nameof(LocationFilter));
            }
        }
        /// <summary>
        /// A new predicate is built on each read, but it reads _locationFilter when it is
        /// evaluated, not when it is built. A null filter becomes "", which matches every item
        /// because IndexOf returns 0. For example, "jap" matches "Japan" because case is ignored.
        /// Items that are not LocationData make the cast throw.
        /// </summary>
        public Predicate<object> LocationFilterPredicate
        {
            get => new Predicate<object>((item) => ((LocationData)item).Location.IndexOf(_locationFilter ?? "",
                StringComparison.InvariantCultureIgnoreCase) > -1);
        }

        private BitmapImage _SelectedFlag = null;
        /// <summary>
        /// Set to null by the connect and reconnect paths so the side panel shows no flag while
        /// connecting.
        /// </summary>
        public BitmapImage SelectedFlag { get => _SelectedFlag; set
            {
                _SelectedFlag = value;
                OnPropertyChanged(nameof(SelectedFlag));
            }

        }

        private String _SelectedLocation;
        private String _UseServerTime;
        private String _CNConnectStatus;

        /// <summary>
        /// The connect paths reuse this text to show the waiting message or clear the panel.
        /// </summary>
        public String SelectedLocation    
        {
            get => _SelectedLocation;
            set
            {
                _SelectedLocation = value;
                OnPropertyChanged(nameof(SelectedLocation));
            }
        }
        public String UseServerTime
        {
            get => _UseServerTime;
            set
            {
                _UseServerTime = value;
                OnPropertyChanged(nameof(UseServerTime));
            }

        }

        public String CNConnectStatus
        {
            get => _CNConnectStatus;
            set
            {
                _CNConnectStatus = value;
                OnPropertyChanged(nameof(CNConnectStatus));
            }
        }

        bool isNewVersion = false;
        public bool IsNewVersion
        {
            get
            {
                return isNewVersion;
            }
            set
            {
                isNewVersion = value;
                OnPropertyChanged(nameof(IsNewVersion));
            }
        }
        string versionStatement = "";
        public string VersionStatement
        {
            get
            {
                return versionStatement;
            }
            set
            {
                versionStatement = value;
                OnPropertyChanged(nameof(VersionStatement));
            }
        }
        string versionText = "";
        public string VersionText
        {

            get
            {
                return versionText;
            }
            set
            {
                versionText = value;
                OnPropertyChanged(nameof(VersionText));
            }

        }

        /// <summary>
        /// Maps Environment.OSVersion to a short Windows name and returns "" for platforms or
        /// versions it does not know. For example, NT 6.1 gives "Windows 7", followed by the
        /// service pack text when there is one, as in "Windows 7 Service Pack 1".
        /// </summary>
        private static String getOSInfo()
        {
            OperatingSystem os = System.Environment.OSVersion;
            Version vs = os.Version;

            String operatingSystem = "";

            if (os.Platform == PlatformID.Win32Windows)
            {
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
                    // Under major version 6, any minor version of 3 or more is reported as 8.1.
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
                    // Any NT major version 10 is reported as "10", whatever its minor or build.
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
        /// Chooses the installer by whether the OS name contains "7". For example, "Windows 7"
        /// picks the Win7 file, while "Windows 10" or an empty name picks the Win10 file.
        /// </summary>
        public void InstallAdapter()
        {
            if (getOSInfo().Contains("7"))
            {
                RunCommand(Global.TapPath + "\\tap_windows_9.24.2_Win7.exe","");
            }

            else
            {
                RunCommand(Global.TapPath + "\\tap_windows_9.24.2_Win10.exe","");
            }
        }
        /// <summary>
        /// Starts the program hidden, without the shell. Turning shell execute off is required for
        /// redirecting the output and error streams, which are then read asynchronously. The method
        /// returns as soon as the process starts, without waiting for it to exit.
        /// </summary>
        public string RunCommand(string filename, string arguments = "")
        {
            Process p = new Process();

            //添加启动参数    
            p.StartInfo = new ProcessStartInfo
            {
                UseShellExecute = false,//不使用DOS窗口
                CreateNoWindow = true,//不显示程序窗口
                WindowStyle = ProcessWindowStyle.Hidden,//使DOS窗口隐出
                FileName = filename,//调用命令类型
                Arguments = arguments,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return "";

        }
        /// <summary>
        /// Looks for an interface whose description exactly equals "TAP-Windows Adapter V9". If the
        /// enumeration throws, the error is shown in a box and the method returns whatever it found
        /// before the failure, which is false if nothing matched.
        /// </summary>
        private bool CheckAdapter()
        {
            bool bFound = false;

            try
            {
                foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    Debug.WriteLine(netInterface.Description);
                    if (netInterface.Description == "TAP-Windows Adapter V9")
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return bFound;
        }

        /// <summary>
        /// Checks the adapter again, then asks the user with the text from the
        /// "notice_install_adapter" resource. The installer runs only after OK.
        /// </summary>
        private void InstallTapAdapter()
        {
            if (!CheckAdapter())
            {

                MessageBoxResult result = MessageBox.Show((string)Application.Current.Resources["notice_install_adapter"], "Renmenia 15.10.10", MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    InstallAdapter();    
                }

            }
        }
    }
}
