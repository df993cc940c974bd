/*
 * Drives a subscription purchase window where the user picks a plan (month, quarter, half year or
 * year), a payment method and a device count, and the window shows plan titles, per-month prices
 * in US or Chinese currency, and a total. The selections live in three fields, which setPrice and
 * ClickSubscribe read: checkStatus as the ProductList index, checkMethod as the payment method,
 * and deviceIndex from the device combo box. Subscribing opens the chosen product's payment URL,
 * waits, asks for confirmation and then starts a payment check keyed by the machine's hardware
 * UUID. Navigation goes through Global's shared window references, and closing only hides this
 * window.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Renmenia.Globals;

namespace Renmenia.Views
{
    /// <summary>
    /// SubscriptionWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SubscriptionWindow : Window
    {
        /// <summary>
        /// Index into Global.ProductList for the selected plan: 0 month, 1 quarter, 2 half year, 3
        /// year. It starts on half year, matching the constructor's ProductList[2] total.
        /// </summary>
        private int checkStatus = 2;
        /// <summary>
        /// Payment method code: 0 card, 1 PayPal, 2 Alipay, 3 Bitpay, 4 Kakaopay, 5 Danapay. It
        /// picks the URL in ClickSubscribe and the currency in setPrice.
        /// </summary>
        private int checkMethod = 0;
        /// <summary>
        /// Base amount that setPrice adds the device surcharge to; nothing in this class changes
        /// it.
        /// </summary>
        private int totalPrice = 150;
        /// <summary>
        /// Zero-based selection of cbDevices, which setPrice uses as the number of extra devices.
        /// </summary>
        private int deviceIndex = 0;
        /// <summary>
        /// True only while the constructor sets the initial device selection, so setPrice does not
        /// write TbTotalPrice before the constructor does.
        /// </summary>
        private bool isFirst = true;
        public SubscriptionWindow()
        {
            // InitializeComponent must run first so the named controls exist before any of them is
            // set below.
            InitializeComponent();
            // Registers this instance as the shared subscription window that other windows show
            // and hide.
            Global.SubscrWindow = this;
            Global.CURRENT_WINDOW = Global.SUBSCR_WIN;

            this.Title = Global.GetTitle();

            //Subscription 화면에서 cbDevices의 선택항목을 변경할때 SELECTION_CHANGED 이벤트가 발생되므로 여기 위치에 옮겨주었다.
            cbDevices.SelectedIndex = 0;
            isFirst = false;

            InitProductTitle();
            InitUSPrice();
            InitDeviceCount();
            // Starts with the half-year PriceDetail text, which matches checkStatus 2 and the US
            // prices set just above.
            TbTotalPrice.Text = Global.ProductList[2].PriceDetail;
        }

        /// <summary>
        /// The titles are filled in reverse order: tbProduct1 shows ProductList[3] (year) and
        /// tbProduct4 shows ProductList[0] (month), while the price and device labels use ascending
        /// order.
        /// </summary>
        void InitProductTitle()
        {
            tbProduct1.Text = Global.ProductList[3].Title;
            tbProduct2.Text = Global.ProductList[2].Title;
            tbProduct3.Text = Global.ProductList[1].Title;
            tbProduct4.Text = Global.ProductList[0].Title;
        }

        /// <summary>
        /// Shows per-month prices in US currency; the payment method handlers switch between this
        /// and InitCNPrice.
        /// </summary>
        void InitUSPrice()
        {
            TbMonthSubPrice.Text = Global.ProductList[0].MonthPriceUS;
            TbQuarterSubPrice.Text = Global.ProductList[1].MonthPriceUS;
            TbHalfSubPrice.Text = Global.ProductList[2].MonthPriceUS;
            TbYearSubPrice.Text = Global.ProductList[3].MonthPriceUS;
        }

        /// <summary>
        /// Only Click_Alipay calls this, so Chinese prices appear only while checkMethod is 2.
        /// </summary>
        void InitCNPrice()
        {
            TbMonthSubPrice.Text = Global.ProductList[0].MonthPriceCN;
            TbQuarterSubPrice.Text = Global.ProductList[1].MonthPriceCN;
            TbHalfSubPrice.Text = Global.ProductList[2].MonthPriceCN;
            TbYearSubPrice.Text = Global.ProductList[3].MonthPriceCN;
        }

        /// <summary>
        /// These labels receive each product's Devices text, in ascending product order.
        /// </summary>
        void InitDeviceCount()
        {
            TbMonthPrice.Text = Global.ProductList[0].Devices;
            TbQuarterPrice.Text = Global.ProductList[1].Devices;
            TbHalfYearPrice.Text = Global.ProductList[2].Devices;
            TbYearPrice.Text = Global.ProductList[3].Devices;
        }

        /// <summary>
        /// Every Close call on this window, including those in goErrorWindow and GoToRecord, ends
        /// here and only hides it, so the instance in Global.SubscrWindow stays reusable.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true; // don't close the window, otherwise really long loading time to reopen!
            Hide();
        }

        /// <summary>
        /// A left-button press starts a window drag; other buttons are ignored.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Recomputes the total from totalPrice, deviceIndex and checkStatus, in 元 for Alipay and
        /// 美金 for any other method. Only Changed_device calls it, and the plan and method handlers
        /// overwrite TbTotalPrice with PriceDetail instead.
        /// </summary>
        private void setPrice()
        {
            if (checkMethod == 2)
            {
                // deviceIndex is zero-based, so the first entry (one device) adds nothing.
                // Example: Alipay, third entry (2), checkStatus 2 (half year) gives 2*5*6 = 60 and
                // a total of 150+60 = 210元.
                int devicePrice = deviceIndex * 5;
                // checkStatus is the product index, 0 (month) to 3 (year)
                if (checkStatus == 1)
                    devicePrice = devicePrice * 3;
                else if (checkStatus == 2)
                    devicePrice = devicePrice * 6;
                else if (checkStatus == 3)
                    devicePrice = devicePrice * 12;

                int sum = totalPrice + devicePrice;
                if (!isFirst)
                    TbTotalPrice.Text = sum.ToString() + "元";
            }
            else
            {
                // Same scaling without the factor 5. Example: deviceIndex 2 with checkStatus 3
                // gives 24 and a total of 174美金.
                int devicePrice = deviceIndex;
                if (checkStatus == 1)
                    devicePrice = devicePrice * 3;
                else if (checkStatus == 2)
                    devicePrice = devicePrice * 6;
                else if (checkStatus == 3)
                    devicePrice = devicePrice * 12;

                int sum = totalPrice + devicePrice;
                if (!isFirst)
                    TbTotalPrice.Text = sum.ToString() + "美金";
            }
        }

        /// <summary>
        /// status is one higher than checkStatus (1 month to 4 year). All four borders are reset to
        /// grey first so only the chosen one stays highlighted, and any other value leaves all of
        /// them grey.
        /// </summary>
        private void setBorderStyle(int status)
        {
            BorderYear.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e3e3e3"));
            BorderHalfYear.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e3e3e3"));
            BorderQuarter.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e3e3e3"));
            BorderMonth.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e3e3e3"));

            if (status == 1)
            {
                BorderMonth.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f5593d"));
            }
            else if (status == 2)
            {
                BorderQuarter.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f5593d"));
            }
            else if (status == 3)
            {
                BorderHalfYear.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f5593d"));
            }
            else if (status == 4)
            {
                BorderYear.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f5593d"));
            }

        }
        /// <summary>
        ///  Click Subscribe1 button event 
        /// </summary>
        private void ClickYearSubscr(object sender, RoutedEventArgs e)
        {
            // Each plan handler highlights its border, stores the ProductList index and shows that
            // product's PriceDetail, which replaces any device-adjusted total from setPrice.
            setBorderStyle(4);
            checkStatus = 3;
            TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }
        /// <summary>
        /// Click Subscribe2 button event 
        /// </summary>
        private void ClickHalfYearSubscr(object sender, RoutedEventArgs e)
        {
            setBorderStyle(3);
            checkStatus = 2;
            TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }
        /// <summary>
        /// Click Subscribe3 button event 
        /// </summary>
        private void ClickQuarter(object sender, RoutedEventArgs e)
        {
            setBorderStyle(2);
            checkStatus = 1;
            TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }
        /// <summary>
        ///  Click Subscribe4 button event 
        /// </summary>
        private void ClickMonthSubscr(object sender, RoutedEventArgs e)
        {
            setBorderStyle(1);
            checkStatus = 0;
            TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }

        /// <summary>
        /// Click Subscribe button event 
        /// </summary>
        private void ClickSubscribe(object sender, RoutedEventArgs e)
        {
            // Without a base URL nothing is opened and no payment check starts.
            if (Global.APP_API_URL == null)
                return;

            // Each method joins the base URL with the selected product's path for that provider
            // and starts it as a process. A checkMethod outside 0 to 5 opens nothing but still
            // goes on to the wait and the question.
            if (checkMethod == 0)
            {
                Process.Start(new ProcessStartInfo(Global.APP_API_URL + Global.ProductList[checkStatus].URLCard));
            }
            else if (checkMethod == 1)
            {
                Process.Start(new ProcessStartInfo(Global.APP_API_URL + Global.ProductList[checkStatus].URLPaypal));
            }
            else if (checkMethod == 2)
            {
                Process.Start(new ProcessStartInfo(Global.APP_API_URL + Global.ProductList[checkStatus].URLAlipay));
            }
            else if (checkMethod == 3)
            {
                Process.Start(new ProcessStartInfo(Global.APP_API_URL + Global.ProductList[checkStatus].URLBitpay));
            }
            else if (checkMethod == 4)
            {
                Process.Start(new ProcessStartInfo(Global.APP_API_URL + Global.ProductList[checkStatus].URLKakaopay));
            }
            else if (checkMethod == 5)
            {
                Process.Start(new ProcessStartInfo(Global.APP_API_URL + Global.ProductList[checkStatus].URLDanapay));
            }

            // Blocks the calling UI thread for five seconds before the confirmation dialog, so the
            // window does not respond during that time.
            Thread.Sleep(5 * 1000);

            // The prompt text comes from the application resource "confirm_pay"; Cancel ends the
            // handler without any further action.
            MessageBoxResult result = MessageBox.Show((string)App.Current.Resources["confirm_pay"], "", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                // The hardware UUID identifies this machine to CheckPayStatus.
                string uuid = GetUUID();

                // Both Global values are set before the check starts, so it begins with a failure
                // count of 0.
                Global.isNotCallAPI = true;
                Global.apiFailedCount = 0;

                Communication.CheckPayStatus(uuid);
            }
        }

        public void goErrorWindow()
        {
            // A new error window is created on each call, and then this one is hidden through
            // Window_Closing.
            Global.ErrorWindow = new ErrorWindow();
            Global.ErrorWindow.Show();
            this.Close();
        }

        public void GoToRecord()
        {
            // Clearing IsFromSetting makes a later Back from this window return to ConnectWindow.
            Global.IsFromSetting = false;
            Global.CURRENT_WINDOW = Global.RECORD_WIN;
            Global.RecordWindow = new RecordWindow();
            Global.RecordWindow.Show();
            Global.SubscrWindow.Close();
        }
        /// <summary>
        /// Get Unique ID from device
        /// </summary>
        internal static string GetUUID()
        {
            // Stays empty if WMI returns no Win32_ComputerSystemProduct instance.
            string uuid = string.Empty;

            // Only the first instance's UUID property is read; the using blocks dispose the WMI
            // class and the collection.
            using (ManagementClass manageClass = new ManagementClass("Win32_ComputerSystemProduct"))
            using (ManagementObjectCollection manageCollection = manageClass.GetInstances())
            foreach (ManagementObject manageObject in manageCollection)
            {
                uuid = manageObject.Properties["UUID"].Value.ToString();
                break;
            }

            return uuid;
        }

        // Back to the previous page
        private void BackToSettingPage(object sender, RoutedEventArgs e)
        {
            // IsFromSetting picks the window to return to, ProfileWindow or ConnectWindow; either
            // way this window is hidden, not closed.
            if (Global.IsFromSetting)
            {
                Global.ProfileWindow.Show();
                Global.CURRENT_WINDOW = Global.SETTING_WIN;
                Global.SubscrWindow.Hide();
            }
            else
            {
                Global.ConnectWindow.Show();
                Global.CURRENT_WINDOW = Global.MAIN_WIN;
                Global.SubscrWindow.Hide();
            }
        }
        // Select Card Payment Method - USD
        private void Click_Card(object sender, RoutedEventArgs e)
        {
            // Each method handler sets checkMethod, switches the per-month prices to that method's
            // currency and resets the total to the current plan's PriceDetail.
            checkMethod = 0;
            InitUSPrice();
            // TbTotalPrice is null until InitializeComponent has connected it, so this skips the
            // update when the handler runs earlier, during loading.
            if (TbTotalPrice != null)
                TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }
        // Select Alipay Payment Method - RMB
        private void Click_Alipay(object sender, RoutedEventArgs e)
        {
            checkMethod = 2;
            InitCNPrice();
            if (TbTotalPrice != null)
                TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }
        // Select Paypal Payment Method - USD
        private void Click_Paypal(object sender, RoutedEventArgs e)
        {
            checkMethod = 1;
            InitUSPrice();
            if (TbTotalPrice != null)
                TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }
        // Select Device Number
        private void Changed_device(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // The constructor's assignment of 0 also reaches here while isFirst is still true, so
            // setPrice computes but does not display.
            deviceIndex = cb.SelectedIndex;
            setPrice();
        }
        // Select Kakao Payment Method - USD
        private void Click_Kakaopay(object sender, RoutedEventArgs e)
        {
            checkMethod = 4;
            InitUSPrice();
            if (TbTotalPrice != null)
                TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }

        // Select Bitpay Payment Method - USD
        private void Click_Bitpay(object sender, RoutedEventArgs e)
        {
            // Bitpay is code 3 and Kakaopay code 4 even though their handlers appear in the other
            // order; ClickSubscribe relies on these codes.
            checkMethod = 3;
            InitUSPrice();
            if (TbTotalPrice != null)
                TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }

        // Select Danapay Payment Method - USD 
        private void Click_Danapay(object sender, RoutedEventArgs e)
        {
            checkMethod = 5;
            InitUSPrice();
            if (TbTotalPrice != null)
                TbTotalPrice.Text = Global.ProductList[checkStatus].PriceDetail;
        }
    }
}
