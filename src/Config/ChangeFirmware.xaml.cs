/*
 * A window for picking a firmware file, comparing its version with the connected device and
 * running the update. m_base supplies the current Device, which is null when none is connected,
 * and calls back through enableControls and updateValuesFromDevice. updateFirmwareInfo sets the
 * labels and status from m_firmware and the device, and updateControls turns the file-dependent
 * controls on or off depending on whether a file is open. The update button asks for confirmation,
 * stops the device comm thread and shows FirmwareUpdateProgress as a modal window. It then handles
 * the result, retrying after a connection error, and closes the window once an update succeeds.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using IxvaNor.Communication;

namespace IxvaNor.Config
{
    public partial class ChangeFirmware : Window
    {
        /// <summary>
        /// Gives access to the connected Device; each use in this window checks it for null.
        /// </summary>
        private BaseDevicePage m_base = new BaseDevicePage();
        /// <summary>
        /// Holds the chosen firmware file; its opened() state gates the version labels and the
        /// update button.
        /// </summary>
        private Firmware m_firmware = new Firmware();

        public ChangeFirmware()
        {
            InitializeComponent();
            // The two delegates are registered first, then the labels are filled from whatever
            // file and device state exists when the window is built.
            m_base.initialize(new BaseDevicePage.EnableControls(this.enableControls), new BaseDevicePage.UpdateValuesFromDevice(this.updateValuesFromDevice));
            updateFirmwareInfo();
        }
        
        /// <summary>
        /// When enabling, updateControls runs afterwards and turns off the file-dependent controls
        /// again if no file is open, so the update button is never enabled without a file.
        /// </summary>
        private void enableControls(bool _enable)
        {
            labelSName.IsEnabled = _enable;
            textBoxName.IsEnabled = _enable;
            buttoSelectFile.IsEnabled = _enable;
            labelSFileinfo.IsEnabled = _enable;
            labelSNewFirmware.IsEnabled = _enable;
            labelNewFirmware.IsEnabled = _enable;
            labelSDate.IsEnabled = _enable;
            labelDate.IsEnabled = _enable;
            labelSFirmware.IsEnabled = _enable;
            labelFirmware.IsEnabled = _enable;
            labelSStatus.IsEnabled = _enable;
            labelStatus.IsEnabled = _enable;
            buttonUpdate.IsEnabled = _enable;
            if (_enable)
            {
                updateControls();
            }
        }

        /// <summary>
        /// Leaves the name box, file button and status labels alone and switches only the parts
        /// that need an open file.
        /// </summary>
        private void updateControls()
        {
            bool opened = m_firmware.opened();
            labelSNewFirmware.IsEnabled = opened;
            labelNewFirmware.IsEnabled = opened;
            labelSDate.IsEnabled = opened;
            labelDate.IsEnabled = opened;
            labelSFirmware.IsEnabled = opened;
            labelFirmware.IsEnabled = opened;
            buttonUpdate.IsEnabled = opened;
        }

        /// <summary>
        /// Ignores _type; any device change refreshes the version info and, when a device is
        /// present, the control states.
        /// </summary>
        private void updateValuesFromDevice(Device.ParamsChangedType _type)
        {
            updateFirmwareInfo();
            if (m_base.Device != null)
            {
                updateControls();
            }
        }

        private void updateFirmwareInfo()
        {            
            // The checks go in order: different hardware, then an equal version, then any
            // component lower, then ready to update.
            if (m_firmware.opened())
            {
                labelNewFirmware.Content = m_firmware.Version;
                KeyCommCore.FirmwareTime time = m_firmware.CreationTime;
                // Month, day, minute and second are padded to two digits, while year and hour are
                // not; for example hour 9, min 5 and sec 7 give "9:05:07".
                string date = time.year + "-" + time.month.ToString("D2") + "-" + time.day.ToString("D2") + ", " + time.hour + ":" + time.min.ToString("D2") + ":" + time.sec.ToString("D2");
                labelDate.Content = date;
                if (m_base.Device != null)
                {
                    labelFirmware.Content = m_base.Device.DeviceVersion;
                    Device.Version.VersionType hardware = m_firmware.Version.hardwareVersion;
                    if (!hardware.Equals(m_base.Device.DeviceVersion.hardwareVersion))
                    {
                        labelStatus.Content = Properties.Resources.msgFirmwareForDifferentHardware;
                        // Closing the file here makes opened() false, so the updateControls call
                        // that follows turns off the update button for firmware built for other
                        // hardware.
                        m_firmware.close();
                    }
                    else if (m_firmware.Version.Equals(m_base.Device.DeviceVersion))
                    {
                        labelStatus.Content = Properties.Resources.msgFirmwareActual;
                    }
                    else if (m_firmware.Version.armVersion < m_base.Device.DeviceVersion.armVersion || m_firmware.Version.niosVersion < m_base.Device.DeviceVersion.niosVersion || m_firmware.Version.fpgaVersion < m_base.Device.DeviceVersion.fpgaVersion )
                    {
                        labelStatus.Content = Properties.Resources.msgFirmwareOlder;
                    }
                    else
                    {
                        labelStatus.Content = Properties.Resources.msgFirmwareReadyToUpdate;
                    }
                }
                else
                {
                    labelFirmware.Content = "";
                    labelStatus.Content = Properties.Resources.errorDeviceNotConnected;
                }
            }
            else
            {
                labelStatus.Content = Properties.Resources.msgFirmwareFileNotSelected;
                labelFirmware.Content = "";
                labelNewFirmware.Content = "";
                labelDate.Content = "";
            }
        }

        /// <summary>
        /// The previous file is closed before the new one is opened, so after a failed open no file
        /// stays open. The final updateControls also runs when the dialog is cancelled.
        /// </summary>
        private void buttonSelectFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.DefaultExt = ".dvkf";
            ofd.Filter = @IxvaNor.Properties.Resources.loadFirmwareFilter;
            bool? result = ofd.ShowDialog();
            if (result == true)
            {
                m_firmware.close();
                string path = ofd.FileName;
                textBoxName.Text = path;
                Firmware.OpenResult opResult = m_firmware.open(path);
                if (opResult == Firmware.OpenResult.CannotOpenFile)
                {
                    labelStatus.Content = IxvaNor.Properties.Resources.msgFirmwareErrorOpeningFile;
                }
                else if (opResult == Firmware.OpenResult.CannotReadFile)
                {
                    labelStatus.Content = IxvaNor.Properties.Resources.msgFirmwareCannotReadFile;
                }
                else if (opResult == Firmware.OpenResult.WrongFileFormat)
                {
                    labelStatus.Content = IxvaNor.Properties.Resources.msgFirmwareWrongFileFormat;
                }
                else if (opResult == Firmware.OpenResult.GeneralError)
                {
                    labelStatus.Content = IxvaNor.Properties.Resources.msgFirmwareErrorOpeningFile;
                }
                else if (opResult == Firmware.OpenResult.Ok)
                {
                    updateFirmwareInfo();
                }
            }
            updateControls();
        }

        /// <summary>
        /// Runs only with an open file and a connected device. A file for different hardware was
        /// already closed by updateFirmwareInfo, so this path never sees one.
        /// </summary>
        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            if (m_firmware.opened() && m_base.Device != null)
            {
                string message = "";
                // The question follows the same equal/lower/other order as the status in
                // updateFirmwareInfo.
                if (m_firmware.Version.Equals(m_base.Device.DeviceVersion))
                {
                    message = Properties.Resources.msgFirmwareUpdateQActual;
                }
                else if (m_firmware.Version.armVersion < m_base.Device.DeviceVersion.armVersion || m_firmware.Version.niosVersion < m_base.Device.DeviceVersion.niosVersion || m_firmware.Version.fpgaVersion < m_base.Device.DeviceVersion.fpgaVersion)
                {
                    message = Properties.Resources.msgFirmwareUpdateQNewer;
                }
                else
                {
                    message = Properties.Resources.msgFirmwareUpdateQ;
                }
                // The extra warning always follows the chosen question after a blank line.
                message += "\n\n";
                message += Properties.Resources.msgFirmwareUpdateAdditionalWarning;
                if (MyMessageBox.Show(message, Properties.Resources.msgTitleInfo, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes)
                {
                    // The loop repeats only after a connection error when the user answers Yes.
                    bool repeat = false;
                    do
                    {
                        // A new progress window is created on each attempt.
                        FirmwareUpdateProgress fup = new FirmwareUpdateProgress();
                        if (m_base.Device != null)
                        {
                            // The comm thread is stopped before the update starts. Only a plain
                            // Success restarts it; the other results reconnect or close the device
                            // instead.
                            m_base.Device.stopCommThread();
                        }
                        // startUpdate is called before ShowDialog, so the update is set up before
                        // the modal window opens; Result is read after the window closes.
                        fup.startUpdate(m_firmware, m_base.Device);
                        fup.Owner = this;
                        fup.ShowDialog();

                        if (fup.Result == Device.FirmwareUpdateResult.Success)
                        {
                            MyMessageBox.Show(Properties.Resources.msgFirmwareUpdatedSuccess, Properties.Resources.msgTitleInfo, MyMessageBox.Type.Ok);
                            if (m_base.Device != null)
                            {
                                m_base.Device.startCommThread();
                            }
                            repeat = false;
                            success = true;
                        }
                        else if (fup.Result == Device.FirmwareUpdateResult.SuccessAndReset)
                        {
                            MyMessageBox.Show(Properties.Resources.msgFirmwareUpdatedSuccessReset, Properties.Resources.msgTitleInfo, MyMessageBox.Type.Ok);
                            if (m_base.Device != null)
                            {
                                // After SuccessAndReset the device is reconnected rather than
                                // having its comm thread restarted.
                                m_base.Device.reconnectDevice();
                            }
                            repeat = false;
                            success = true;
                        }
                        else if (fup.Result == Device.FirmwareUpdateResult.ConnectionError)
                        {
                            if (m_base.Device != null)
                            {
                                // Reconnects before asking, so a retry starts with a fresh
                                // connection.
                                m_base.Device.reconnectDevice();
                            }
                            if (MyMessageBox.Show(Properties.Resources.msgFirmwareUpdatedErrorConnection, Properties.Resources.msgTitleError, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes)
                            {
                                repeat = true;
                            }
                            else
                            {
                                if (m_base.Device != null)
                                {
                                    // Giving up after a connection error closes the device.
                                    m_base.Device.closeDevice(false);
                                }
                                repeat = false;
                            }
                        }
                        else
                        {
                            // Any other result shows the general error, closes the device and does
                            // not retry.
                            MyMessageBox.Show(Properties.Resources.msgFirmwareUpdatedError, Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                            repeat = false;                            
                            if (m_base.Device != null)
                            {
                                m_base.Device.closeDevice(false);
                            }
                        }
                    } while (repeat);
                }
            }
            // The info is refreshed whatever the outcome, and the window closes only after Success
            // or SuccessAndReset.
            updateFirmwareInfo();
            if (success)
            {
                Close();
            }
        }

        /// <summary>
        /// Closes without changing the device or the firmware file.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
