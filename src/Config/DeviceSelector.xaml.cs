/*
 * A modal window that lists device descriptions and lets the user pick one. The caller reads
 * Canceled and SelectedItem after it closes. The window counts as canceled unless a choice is
 * confirmed with OK or a double-click, and OK is enabled only while an item is selected.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxvaNor.Config
{
    /// <summary>
    /// Interaction logic for DeviceSelector.xaml
    /// </summary>
    public partial class DeviceSelector : Window
    {
        /// <summary>
        /// Starts as true and becomes false only in selectAndClose, so closing the window any other
        /// way reports it as canceled.
        /// </summary>
        private bool m_canceled;
        private Communication.Device.Description m_selectedItem;

        public bool Canceled
        {
            get
            {
                return m_canceled;
            }
        }

        /// <summary>
        /// Stays null unless a selection was confirmed.
        /// </summary>
        public Communication.Device.Description SelectedItem
        {
            get
            {
                return m_selectedItem;
            }
        }

        public DeviceSelector(List<Communication.Device.Description> _devices)
        {
            InitializeComponent();

            // Being canceled is the default result.
            m_canceled = true;

            listBoxDevices.Items.Clear();
            foreach (Communication.Device.Description desc in _devices)
            {
                listBoxDevices.Items.Add(desc);
            }
            // The first device is preselected, so OK is usable at once when the list is not empty.
            if (_devices.Count > 0)
                listBoxDevices.SelectedIndex = 0;

            updateControls();
        }

        private void updateControls()
        {
            if (listBoxDevices.Items.Count > 0 && listBoxDevices.SelectedIndex >= 0)
                buttonOK.IsEnabled = true;
            else
                buttonOK.IsEnabled = false;
        }

        private void selectAndClose()
        {
            // Reads the selection before Close, while the list still holds its items.
            m_selectedItem = (Communication.Device.Description)listBoxDevices.SelectedItem;
            m_canceled = false;
            Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            selectAndClose();
        }

        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            m_canceled = true;
            Close();
        }

        private void listBoxDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
        }

        /// <summary>
        /// A double-click with nothing selected does nothing. Otherwise it confirms the current
        /// selection just as OK does.
        /// </summary>
        private void listBoxDevices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            updateControls();
            if (listBoxDevices.Items.Count > 0 && listBoxDevices.SelectedIndex >= 0)
                selectAndClose();

        }
    }
}
