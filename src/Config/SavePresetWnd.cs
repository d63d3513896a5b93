/*
 * Saves the device's current state as one of four named preset slots. The four slot radio buttons
 * are kept in radioBtns, indexed by slot number. When the device reports preset changes, each
 * radio's caption is loaded with that slot's stored name. Choosing a slot sets m_selSlot and
 * copies its caption into the name box through updateChecked. Save checks the name length, asks
 * before replacing, and writes the preset to the selected slot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxvaNor.Communication;

namespace IxvaNor.Config
{
    /// <summary>
    /// Interaction logic for SavePresetWnd.xaml
    /// </summary>
    public partial class SavePresetWnd : Window
    {
        /// <summary>
        /// Sets the size of radioBtns and the bounds used by the loops and the clamp in
        /// updateChecked.
        /// </summary>
        private const int MaxPresets = 4;
        BaseDevicePage m_base = new BaseDevicePage();
        private uint m_selSlot;

        private RadioButton[] radioBtns;

        public SavePresetWnd()
        {
            InitializeComponent();
            radioBtns = new RadioButton[MaxPresets];
            radioBtns[0] = this.radioSlot1;
            radioBtns[1] = this.radioSlot2;
            radioBtns[2] = this.radioSlot3;
            radioBtns[3] = this.radioSlot4;
            // Typing is limited to 31 characters. The same limit is checked again on save, because
            // MaxLength does not restrict text set from code.
            this.textBoxName.MaxLength = 31 ;
            this.textBoxName.Text = Properties.Resources.defaultPresetName ;

            m_base.initialize(new BaseDevicePage.EnableControls(enableControls), new BaseDevicePage.UpdateValuesFromDevice(updateValuesFromDevice));

            // Runs after the callbacks are registered. It marks slot 0, since m_selSlot starts at
            // 0, and replaces the name box with that radio's caption when the caption is a string.
            updateChecked();
        }

        private void enableControls(bool _enable)
        {
            this.labelSInfo.IsEnabled = _enable;
            this.labelSName.IsEnabled = _enable;
            this.textBoxName.IsEnabled = _enable;
            this.labelSPresetslot.IsEnabled = _enable; 
            foreach (RadioButton btn in radioBtns)
            {
                btn.IsEnabled = _enable;
            }
            this.buttonSave.IsEnabled = _enable;
        }

        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            Device dev = m_base.Device;
            if (dev != null)
            {
                // Preset names are fetched only when the change includes the Presets flag.
                if ((_type & Device.ParamsChangedType.Presets) != Device.ParamsChangedType.Presets)
                {
                    return;
                }

                // Update preset names on the radio buttons
                try
                {
                    // The name box is not refreshed here; it takes a slot's new caption only the
                    // next time updateChecked runs.
                    for (uint i = 0; i < MaxPresets; i++)
                    {
                        radioBtns[i].Content = dev.getPresetName(i);
                    }
                }
                catch (Exception ex)
                {
                    // If any name fails to load, the error is shown and the whole window closes.
                    MyMessageBox.Show(ex.Message, Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                    Close();
                }
            }
        }

        private void updateChecked()
        {
            // Because m_selSlot is unsigned, only the upper bound needs clamping; for example 7
            // becomes 3.
            if (m_selSlot > (MaxPresets - 1))
            {
                m_selSlot = (MaxPresets - 1);
            }

            for (uint i = 0; i < MaxPresets; i++)
            {
                radioBtns[i].IsChecked = (m_selSlot == i);
            }

            // Set name in textbox
            this.textBoxName.Text = radioBtns[m_selSlot].Content as string ;
            this.textBoxName.Focus();
            this.textBoxName.SelectAll();
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // An empty name or one longer than 31 characters is rejected, and the message is built
            // around that limit.
            if (this.textBoxName.Text.Length <= 0 || this.textBoxName.Text.Length > 31)
            {
                int maxLen = 31;
                MyMessageBox.Show(Properties.Resources.msgSetPresetNamePart1 + maxLen + Properties.Resources.msgSetPresetNamePart2, Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                return;
            }
            if (MyMessageBox.Show(Properties.Resources.msgReplacePreset, Properties.Resources.msgTitleWarning, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes)
            {
                Device dev = ((App)Application.Current).CurrentDevice;
                if (dev != null)
                {
                    try
                    {
                        dev.savePreset(m_selSlot, this.textBoxName.Text);
                    }
                    catch
                    {
                        // A failed save shows a fixed resource message, not the exception text.
                        MyMessageBox.Show(Properties.Resources.msgSavePreset, Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                    }
                }
                // After the user confirms, the window closes even if no device is connected or the
                // save failed.
                Close();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each slot handler stores its zero-based index, matching that button's position in
        /// radioBtns.
        /// </summary>
        private void radioSlot1_Checked(object sender, RoutedEventArgs e)
        {
            m_selSlot = 0;
            updateChecked();
        }

        private void radioSlot2_Checked(object sender, RoutedEventArgs e)
        {
            m_selSlot = 1;
            updateChecked();
        }

        private void radioSlot3_Checked(object sender, RoutedEventArgs e)
        {
            m_selSlot = 2;
            updateChecked();
        }

        private void radioSlot4_Checked(object sender, RoutedEventArgs e)
        {
            m_selSlot = 3;
            updateChecked();
        }
    }
}
