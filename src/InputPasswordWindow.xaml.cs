/*
 * Modal dialog that accepts only a six-digit password. On success it stores the value in the
 * public _Password field and closes with DialogResult true; Cancel closes with false. _Password
 * stays empty unless ShowDialog returns true.
 */
using System.Windows;

using System.Text.RegularExpressions;

namespace PritaLia
{
    /// <summary>
    /// InputPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InputPasswordWindow : Window
    {
        public string _Password = "";

        public InputPasswordWindow()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            string sPassword = txtPassword.Password;

            if (string.IsNullOrEmpty(sPassword) || !Regex.IsMatch(sPassword, @"^\d{6}$"))
            {
                MessageBox.Show(Properties.Resources.l_122, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                // Returning here keeps the dialog open for another try.
                return;
            }

            _Password = sPassword;

            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
