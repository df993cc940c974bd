using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Renmenia.Models;

namespace Renmenia
{
    /// <summary>
    /// Interaction logic for ProfileWindow.xaml
    /// </summary>
    public partial class ProfileWindow : Window
    {
        public ProfileWindow()
        {
            InitializeComponent();
            this.Title = Global.GetTitle();
            DataContext = Global.FilteredListviewModel;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        // Each time the window opens, the subscription is read again from its database
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible) return;
            DataContext = Global.FilteredListviewModel;
            string user = Global.LoggedInUser;
            Task.Run(() =>
            {
                Global.SubScriptionDB = new SubscriptionDB();
                Global.SubScriptionDB.LoadSubscription(user);
                this.Dispatcher.Invoke(() =>
                {
                    // The subscription properties only read Global, so the bindings are renewed
                    DataContext = null;
                    DataContext = Global.FilteredListviewModel;
                });
            });
        }

        public void ShowQianDao()
        {
            this.Dispatcher.Invoke(() =>
            {
                QianDaoNotice.Text = Global.NOTICE_TEXT;
                Global.FilteredListviewModel.ExpiryDate = Global.ExpiredDate;
            });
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
    }
}
