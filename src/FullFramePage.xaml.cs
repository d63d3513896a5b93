/*
 * Drives the full-screen device page: it embeds three sub-pages in frames, mirrors the device's
 * keying mode and preset names into the controls, and sends button and radio actions to the
 * current device. A BaseDevicePage holds the device reference and gets two callbacks: one enables
 * or disables the controls, and one refreshes them from the device. Choosing a keying mode writes
 * the mode parameter, clears the key-settings frame history and shows the matching settings page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;
using IxvaNor.Config;
using IxvaNor.Properties;

namespace IxvaNor
{
    public partial class FullFramePage : Page
    {
        /// <summary>
        /// Shared device helper. Its Device can be null, so most handlers below check it first.
        /// </summary>
        private BaseDevicePage m_base = new BaseDevicePage();

        //Konstruktor
        public FullFramePage()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the controls that both callbacks touch already
            // exist.
            m_base.initialize(enableControls, updateValuesFromDevice);
            frameGarbage.Navigate(new GarbagePage());
            framePostCorrection.Navigate(new PostCorrectionPage());
            frameHwStatus.Navigate(new HardwareStatusPage());
        }

        /// <summary>
        /// The collapse, exit and change-device buttons are not set here, so this method never
        /// disables them.
        /// </summary>
        private void enableControls(bool _enable)
        {
            radioModeChroma.IsEnabled = _enable;
            radioModeLuma.IsEnabled = _enable;
            radioModeDisabled.IsEnabled = _enable;
            buttonResetAll.IsEnabled = _enable;
            buttonLoad.IsEnabled = _enable;
            buttonSave.IsEnabled = _enable;
            buttonConfig.IsEnabled = _enable;
            labelSMode.IsEnabled = _enable;
            labelSPresets.IsEnabled = _enable;
            buttonPreset1.IsEnabled = _enable;
            buttonPreset2.IsEnabled = _enable;
            buttonPreset3.IsEnabled = _enable;
            buttonPreset4.IsEnabled = _enable;
            buttonSavePreset.IsEnabled = _enable;
        }

        /// <summary>
        /// The argument is a bit set, so one call can refresh both presets and parameters. Nothing
        /// happens while no device is attached.
        /// </summary>
        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            if (m_base.Device != null)
            {
                if ((_type & Device.ParamsChangedType.Presets) != 0)
                {
                    // Buttons 1 to 4 show the zero-based slots 0 to 3. New names change the text
                    // widths, so the buttons are refitted right after.
                    buttonPreset1.Content = m_base.Device.getPresetName(0);
                    buttonPreset2.Content = m_base.Device.getPresetName(1);
                    buttonPreset3.Content = m_base.Device.getPresetName(2);
                    buttonPreset4.Content = m_base.Device.getPresetName(3);
                    updateBtnSizes();
                }
                if ((_type & Device.ParamsChangedType.Params) != 0)
                {
                    // Any mode value other than chroma or luma, including unknown ones, checks the
                    // Disabled button.
                    if (m_base.Device.getParameter(KeyParameter.KEY_KEYING_MODE_ID) == KeyParameter.KEY_KEYING_MODE_CHROMA)
                    {
                        radioModeChroma.IsChecked = true;
                    }
                    else if (m_base.Device.getParameter(KeyParameter.KEY_KEYING_MODE_ID) == KeyParameter.KEY_KEYING_MODE_LUMA)
                    {
                        radioModeLuma.IsChecked = true;
                    }
                    else
                    {
                        radioModeDisabled.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// RemoveBackEntry returns null once the back stack is empty, which ends the loop. Without
        /// this, every mode switch would add a journal entry for the previous key page.
        /// </summary>
        private void clearKeSettingsFrameHistory()
        {
            if (frameKeySettings.CanGoBack || frameKeySettings.CanGoForward)
            {
                System.Windows.Navigation.JournalEntry je = frameKeySettings.RemoveBackEntry();
                while (je != null)
                    je = frameKeySettings.RemoveBackEntry();
            }
        }

        private void radioModeChroma_Checked(object sender, RoutedEventArgs e)
        {
            // The mode is written first and the full parameter set is sent last, so the device
            // gets the new mode together with the current values.
            m_base.setParameter(KeyParameter.KEY_KEYING_MODE_ID, KeyParameter.KEY_KEYING_MODE_CHROMA);
            clearKeSettingsFrameHistory();
            frameKeySettings.Navigate(new ChromaKeyPage());
            m_base.Device.sendAllCurrentParams();
        }

        private void radioModeLuma_Checked(object sender, RoutedEventArgs e)
        {
            m_base.setParameter(KeyParameter.KEY_KEYING_MODE_ID, KeyParameter.KEY_KEYING_MODE_LUMA);
            clearKeSettingsFrameHistory();
            frameKeySettings.Navigate(new LumaKeyPage());
            m_base.Device.sendAllCurrentParams();
        }

        private void radioModeDisabled_Checked(object sender, RoutedEventArgs e)
        {
            m_base.setParameter(KeyParameter.KEY_KEYING_MODE_ID, KeyParameter.KEY_KEYING_MODE_DISABLED);
            // Disabling keying also turns the alpha matte off when a device is present. Unlike the
            // other two modes, no parameter set is sent here.
            if(m_base.Device != null)
                m_base.Device.setAlphaMatte(false);
            clearKeSettingsFrameHistory();
            frameKeySettings.Navigate(new DisabledKeyPage());
        }
        
        /// <summary>
        /// Clears the window's journal before switching to the tabbed layout, so back navigation
        /// cannot return here. It also drops the maximized state set in MainWindow's constructor.
        /// </summary>
        private void buttonCollapse_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack || NavigationService.CanGoForward)
            {
                System.Windows.Navigation.JournalEntry je = NavigationService.RemoveBackEntry();
                while (je != null)
                    je = NavigationService.RemoveBackEntry();
            }
            NavigationService.Navigate(new TabbedPage());
            Window wnd = Window.GetWindow(this);
            wnd.WindowState = WindowState.Normal;
        }

        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            Window mainWnd = Application.Current.MainWindow;
            mainWnd.Close();
        }

        /// <summary>
        /// Reset and load run only on a Yes answer and with a device present. Saving asks for no
        /// confirmation.
        /// </summary>
        private void buttonResetAll_Click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.Show(Properties.Resources.msgResetSettings, Properties.Resources.msgTitleWarning, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes)
            {
                if (m_base.Device != null)
                    m_base.Device.resetToDefault();
            }
        }

        private void buttonLoad_Click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.Show(Properties.Resources.msgLoadSettings, Properties.Resources.msgTitleWarning, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes)
            {
                if (m_base.Device != null)
                    m_base.Device.loadPresets();
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (m_base.Device != null)
                m_base.Device.savePresets();
        }

        /// <summary>
        /// ShowDialog is modal and owned by the main window, so it returns only after the dialog
        /// closes.
        /// </summary>
        private void buttonConfig_Click(object sender, RoutedEventArgs e)
        {
            AdvancedConfig adConfig = new AdvancedConfig();
            adConfig.Owner = Application.Current.MainWindow;
            adConfig.ShowDialog();
        }

        /// <summary>
        /// Passes true where startup passes AppConfig.DeviceSelectionShowAlways. Only the no-device
        /// result is reported here.
        /// </summary>
        private void buttonChangeDev_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            if (app.selectDeviceByDialog(true) == App.SelectionResult.NoDeviceFound)
            {
                MyMessageBox.Show(Properties.Resources.msgDeviceNotFound, Properties.Resources.msgTitleInfo, MyMessageBox.Type.Ok);
            }
        }

        /// <summary>
        /// Shared by the four preset buttons. It loads the zero-based slot only after a Yes answer
        /// and only when a device is present.
        /// </summary>
        private void applyPreset(uint _slot)
        {
            if (MyMessageBox.Show(Properties.Resources.msgLoadPreset, Properties.Resources.msgTitleWarning, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes)
            {
                if (m_base.Device != null)
                    m_base.Device.loadPreset(_slot);
            }
        }

        private void buttonPreset1_Click(object sender, RoutedEventArgs e)
        {
            applyPreset(0);
        }

        private void buttonPreset2_Click(object sender, RoutedEventArgs e)
        {
            applyPreset(1);
        }

        private void buttonPreset3_Click(object sender, RoutedEventArgs e)
        {
            applyPreset(2);
        }

        private void buttonPreset4_Click(object sender, RoutedEventArgs e)
        {
            applyPreset(3);
        }

        private void buttonSavePreset_Click(object sender, RoutedEventArgs e)
        {
            SavePresetWnd wnd = new SavePresetWnd();
            wnd.Owner = Application.Current.MainWindow;
            wnd.ShowDialog();
        }

        /// <summary>
        /// Fits the four preset buttons into the first column of grid3. Buttons narrower than 80
        /// keep their natural width. Wider ones take their natural width if it fits within their
        /// share of the remaining space. The rest split what is left in proportion to their natural
        /// widths.
        /// </summary>
        private void updateBtnSizes()
        {
            // Before the page is laid out the column has no width; the SizeChanged handlers size
            // the buttons once it has.
            if (grid3.ColumnDefinitions[0].ActualWidth == 0)
                return;

            System.Collections.Generic.List<System.Windows.Controls.Button> calcWidthBtns = new System.Collections.Generic.List<Button>();
            System.Collections.Generic.List<System.Windows.Controls.Button> minWidthBtns = new System.Collections.Generic.List<Button>();

            calcWidthBtns.Add(buttonPreset1);
            calcWidthBtns.Add(buttonPreset2);
            calcWidthBtns.Add(buttonPreset3);
            calcWidthBtns.Add(buttonPreset4);

            double maxWidth = grid3.ColumnDefinitions[0].ActualWidth - stackPresets.Margin.Left - stackPresets.Margin.Right;
            double totalWidth = 0;

            foreach (Button btn in calcWidthBtns)
            {
                // A NaN Width makes the size automatic, so measuring against unbounded space gives
                // each button's natural width in DesiredSize. Button margins come off the
                // available width.
                btn.Width = double.NaN;
                btn.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                maxWidth -= btn.Margin.Left + btn.Margin.Right;
            }

            minWidthBtns.Clear();
            foreach (Button btn in calcWidthBtns)
            {
                // Narrow buttons are fixed and leave the pool. Wider ones are summed into
                // totalWidth as the base for their shares.
                if (btn.DesiredSize.Width < 80)
                {
                    maxWidth -= btn.DesiredSize.Width;
                    btn.Width = btn.DesiredSize.Width;
                }
                else
                {
                    minWidthBtns.Add(btn);
                    totalWidth += btn.DesiredSize.Width;
                }
            }

            calcWidthBtns.Clear();
            double width;
            foreach (Button btn in minWidthBtns)
            {
                // maxWidth and totalWidth shrink as buttons are settled, so each later share is
                // taken from what remains.
                width = maxWidth * (btn.DesiredSize.Width / totalWidth);
                if (btn.DesiredSize.Width <= width)
                {
                    width = btn.DesiredSize.Width;
                    if (width < 80)
                        width = 80;
                    btn.Width = width;
                    maxWidth -= width;
                    totalWidth -= btn.DesiredSize.Width;
                }
                else
                    calcWidthBtns.Add(btn);
            }

            // Ascending order lets small buttons take the 80 floor first. Example: 440 is left
            // after margins and the natural widths are 60, 100, 200 and 300. The 60 is fixed,
            // leaving 380 over a total of 600. No wider button fits its share (63, 127, 190). The
            // 100 gets 63, raised to 80; the 200 gets 300*200/500=120; the 300 gets the last 180.
            calcWidthBtns.Sort((Button a, Button b) => { return a.DesiredSize.Width.CompareTo(b.DesiredSize.Width); });

            foreach (Button btn in calcWidthBtns)
            {
                width = maxWidth * (btn.DesiredSize.Width / totalWidth);
                // The floor applies only while at least 80 remains, so the last buttons can end up
                // below 80.
                if (width < 80 && maxWidth >= 80)
                    width = 80;
                btn.Width = width;
                maxWidth -= width;
                totalWidth -= btn.DesiredSize.Width;
            }
        }
        
        private void stackPresets_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateBtnSizes();
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateBtnSizes();
        }
    }
}
