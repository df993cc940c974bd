/*
 * Provides a logging window that is never really closed: OnClosing cancels every close and hides
 * the window, so the same instance can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Renmenia
{
    /// <summary>
    /// Interaction logic for the logging window
    /// </summary>
    public partial class WindowLogging : Window
    {
        public WindowLogging()
        {
            InitializeComponent();

        }

        private void Logging_Activated(object sender, EventArgs e)
        {
        }

        override protected void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }


    }
}
