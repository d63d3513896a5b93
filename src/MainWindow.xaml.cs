/*
 * Applies the configured UI language, shows the full-frame page maximized, and on load runs device
 * selection. The window closes when no device is found or the selection is canceled.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Windows.Controls;
using IxvaNor.Properties;

namespace IxvaNor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        public MainWindow()
        {
            string lang = global::IxvaNor.App.getLanguage();
            try
            {
                // An unknown culture name throws and is ignored, which keeps the default resource
                // culture. The culture is set before InitializeComponent so the pages built
                // afterwards use it.
                System.Globalization.CultureInfo lang_info = new System.Globalization.CultureInfo(lang);
                if (lang_info != null)
                    global::IxvaNor.Properties.Resources.Culture = lang_info;
            }
            catch { }
            InitializeComponent();
            this.Navigate(new FullFramePage());
            this.WindowState = WindowState.Maximized;
        }


        private void NavigationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeComponent();

            App app = (App)Application.Current;

            // Clearing these gestures removes the keyboard shortcuts of the browse commands, so
            // keys cannot move through the journal.
            NavigationCommands.BrowseBack.InputGestures.Clear();
            NavigationCommands.BrowseForward.InputGestures.Clear();
            NavigationCommands.BrowseHome.InputGestures.Clear();
            NavigationCommands.BrowseStop.InputGestures.Clear();

            // Any result other than these two keeps the window open.
            App.SelectionResult result = app.selectDeviceByDialog(AppConfig.DeviceSelectionShowAlways);
            if (result == App.SelectionResult.NoDeviceFound)
            {
                MyMessageBox.Show(Properties.Resources.msgNoDeviceFoundOnAppStartup,
                    Properties.Resources.msgTitleInfo, MyMessageBox.Type.Ok);
                Close();
            }
            else if (result == App.SelectionResult.Canceled)
            {
                Close();
            }
        }
    }
}
