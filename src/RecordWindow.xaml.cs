using System.Windows;
using Renmenia.Globals;

namespace Renmenia
{
    /// <summary>
    /// Interaction logic for RecordWindow.xaml
    /// </summary>
    public partial class RecordWindow : Window
    {
        public RecordWindow()
        {
            InitializeComponent();
            this.Title = Global.GetTitle();
            DataContext = Global.FilteredListviewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Global.isNotCallAPI = true;
            Global.apiFailedCount = 0;
            Communication.GetRecords(Global.LoggedUserId);
        }

        public void ShowRecords()
        {
            this.Dispatcher.Invoke(() =>
            {
                RecordList.ItemsSource = Global.RecordsData;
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
