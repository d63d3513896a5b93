/*
 * A window that hosts a ConfigPage in its frame, which it loads when built, and closes when its
 * close button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxvaNor.Config
{
    public partial class AdvancedConfig : Window
    {
        public AdvancedConfig()
        {
            InitializeComponent();
            frameConfig.Navigate(new ConfigPage());
        }
        
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
