/*
 * Dialog that collects a new tag's type, channel and eight-digit ID, checks them against the
 * existing tags, and on success stores them in public fields before closing with DialogResult
 * true. The caller passes the current tag list and the device type; RD06 gets a single type
 * choice. Invalid input shows a warning and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PritaLia.Model;
using System.Text.RegularExpressions;

namespace PritaLia
{
    /// <summary>
    /// InputTagWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InputTagWindow : Window
    {
        /// <summary>
        /// The existing tags used for the duplicate check. When it is null, the check is skipped.
        /// </summary>
        private List<TAG> TagList = null;

        public int _TypeId = 0;

        public int _Channel = 0;

        public string _TagId = "";

        public InputTagWindow(List<TAG> tags, DeviceType deviceType)
        {
            InitializeComponent();

            // RD06 relabels the first choice and hides the other two.
            if (deviceType == DeviceType.RD06)
            {
                rbtnType0.Content = "Tag";
                rbtnType0.IsChecked = true;

                rbtnType1.Visibility = Visibility.Hidden;
                rbtnType2.Visibility = Visibility.Hidden;
            }
            else
            {
                rbtnType0.Content = "Tag07/Tag07B/Tag08/Tag08L/Tag09";
                rbtnType0.IsChecked = true;

                rbtnType1.Visibility = Visibility.Visible;
                rbtnType2.Visibility = Visibility.Visible;
            }

            TagList = tags;
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            string channel = this.txtChannel.Text.Trim();
            string tagId = this.txtTagID.Text.Trim();
            // Accepts one to three digits with a value from 1 to 100: "007" gives 7, while "0",
            // "101" and "1000" are rejected.
            if (string.IsNullOrEmpty(channel) || !Regex.IsMatch(channel, "^\\d{0,3}$")
                || Convert.ToInt32(channel) <= 0 || Convert.ToInt32(channel) > 100)
            {
                MessageBox.Show(Properties.Resources.l_126, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            // The ID must be exactly eight digits. Leading zeros are kept because it stays a
            // string.
            if (string.IsNullOrEmpty(tagId) || !Regex.IsMatch(tagId, "^\\d{8}$"))
            {
                MessageBox.Show(Properties.Resources.l_127, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            // Rejects the input if any existing tag has the same channel number ("03" and "3" are
            // one channel) or the same tag ID.
            if (TagList != null && TagList.Count(a => (int.TryParse(a.Channel, out int c) && c == Convert.ToInt32(channel)) || a.TagID == tagId) > 0)
            {
                MessageBox.Show(Properties.Resources.l_128, Properties.Resources.l_095, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            // The third choice maps to 4 and the second to 2; otherwise the first choice gives 0.
            if (rbtnType2.IsChecked == true)
            {
                this._TypeId = 4;
            }
            else if (rbtnType1.IsChecked == true)
            {
                this._TypeId = 2;
            }
            else
            {
                this._TypeId = 0;
            }

            this._Channel = Convert.ToInt32(channel);
            this._TagId = tagId;

            // Setting DialogResult closes a window shown with ShowDialog, which then returns true
            // with the values in _TypeId, _Channel and _TagId.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
