/*
 * Runs the application's device lifecycle. It sets the UI culture from a registry value, opens the
 * communication channel and device factory at startup, and lets the user pick a networked device,
 * checking its firmware against a firmware file beside the executable before connecting. The
 * selected device is held in m_currentDevice and announced through SelectedDeviceChanged. When
 * that device is lost, or an unhandled UI exception occurs while one is open, the device is
 * destroyed and a background thread polls the factory for a unit with the same MAC address,
 * handing a match back to the UI thread to be reselected. Shutdown stops that thread before
 * tearing down the device, factory and channel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IxvaNor.Communication;
using System.Net;
using System.Threading;
using System.Windows.Threading;

namespace IxvaNor
{
    public partial class App : Application
    {
        /// <summary>
        /// Address taken from the single command-line argument; when set, selection uses it instead
        /// of discovery and skips firmware verification.
        /// </summary>
        private IPAddress m_devAddressManual = null;

        public delegate void SelectedDeviceChangedHandler();
        /// <summary>
        /// Pause between discovery polls in discoverThread; it is also about the longest wait
        /// closeThread can add, since the stop flag is checked only once per poll.
        /// </summary>
        public static readonly int DeviceListRefreshPeriod = 1000; // in ms

        /// <summary>
        /// Outcome of device selection; Canceled also covers a declined or finished firmware
        /// update, and NoDeviceFound is returned only when the candidate list is empty.
        /// </summary>
        public enum SelectionResult
        {
            Selected,
            Canceled,
            NoDeviceFound
        };

        public event SelectedDeviceChangedHandler SelectedDeviceChanged;

        private Device                     m_currentDevice = null;
        /// <summary>
        /// Description of the last selected device, kept after the device is destroyed so
        /// discoverThread can look for the same MAC address; refreshed whenever the device reports
        /// changed parameters.
        /// </summary>
        private Device.Description         m_lastDeviceDescription;
        /// <summary>
        /// Whether selectLastDevice asks before reconnecting; set for each discovery run by
        /// closeDeviceAndStartDiscovery.
        /// </summary>
        private bool                       m_showDeviceFoundMsg = true;
        private CommunicationChannel       m_communicationChannel = new CommunicationChannel();
        private DeviceFactory              m_devFactory = new DeviceFactory();
        /// <summary>
        /// Stop flag read by the worker thread on each loop pass; volatile so a write from the UI
        /// thread is seen there.
        /// </summary>
        private volatile bool              m_stopThread = false;
        /// <summary>
        /// Discovery thread, or null when none has been started since the last closeThread.
        /// </summary>
        private Thread                     m_workerThread = null;

        #region Constructor
        /// <summary>
        /// Applies the culture from getLanguage to the UI thread for both formatting and resource
        /// lookup, so localized resources resolve before any window is built; errors while setting
        /// it are ignored and the default culture stays.
        /// </summary>
        public App()
        {
            string language = getLanguage();

            System.Globalization.CultureInfo CI = new System.Globalization.CultureInfo(language);
            if (CI != null)
            {
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = CI;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = CI;
                }
                catch
                { }
            }
        }
        #endregion

        #region Language
        /// <summary>
        /// Maps the registry Language value to a culture name by case-sensitive substring tests in
        /// lower and upper case. Every test runs and a later match overwrites an earlier one, so
        /// the last matching check decides. Example: "pl-PL" matches only the pl test and gives
        /// "pl-pl". A missing key leaves "en-US".
        /// </summary>
        public static string getLanguage()
        {
            string language = "en-US";
            Microsoft.Win32.RegistryKey localMachineHive = Microsoft.Win32.Registry.LocalMachine;

            Microsoft.Win32.RegistryKey advancedKey = localMachineHive.OpenSubKey(@"SOFTWARE\PELSAVEL\DVK-300HD Chroma Key");
            if (advancedKey != null)
            {
                // A missing or non-string value becomes empty, which matches no test and keeps the
                // default.
                string lang = advancedKey.GetValue("Language") as string ?? string.Empty;

                if (lang.Contains("pl") || lang.Contains("PL"))
                {
                    language = "pl-pl";
                }
                if (lang.Contains("en") || lang.Contains("EN"))
                {
                    language = "en-US";
                }
                if (lang.Contains("us") || lang.Contains("US"))
                {
                    language = "en-US";
                }
                if (lang.Contains("tw") || lang.Contains("TW"))
                {
                    language = "zh-TW";
                }
                if (lang.Contains("zh") || lang.Contains("ZH"))
                {
                    language = "zh-CN";
                }
                if (lang.Contains("es") || lang.Contains("ES"))
                {
                    language = "es";
                }
                if (lang.Contains("pt") || lang.Contains("PT"))
                {
                    language = "pt";
                }
                if (lang.Contains("fr") || lang.Contains("FR"))
                {
                    language = "fr";
                }
            }            
            return language;
        }
        #endregion

        /// <summary>
        /// The open device, or null when none is selected or after it was destroyed.
        /// </summary>
        public Device CurrentDevice
        {
            get { return m_currentDevice; }
        }

        #region Events handlers
        /// <summary>
        /// The channel is initialized before the factory, which receives it. An unparsable address
        /// argument throws FormatException and lands in the same catch, so it also shows the
        /// factory error and shuts down.
        /// </summary>
        private void onStartup(object sender, StartupEventArgs e)
        {
            try
            {
                if (e.Args.Length == 1)
                {
                    m_devAddressManual = IPAddress.Parse(e.Args[0]);
                }

                m_communicationChannel.initialize();
                m_devFactory.initialize(m_communicationChannel);
            }
            catch // when the socket cannot be created
            {
                MyMessageBox.Show(IxvaNor.Properties.Resources.errorCannotInitFactory, IxvaNor.Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                Shutdown();
            }
        }

        /// <summary>
        /// Teardown runs in reverse of setup: the discovery thread is joined first because it calls
        /// the factory, then the device is disconnected, then the factory and channel are
        /// destroyed.
        /// </summary>
        private void onExit(object sender, ExitEventArgs e)
        {
            closeThread();
            destroySelected();
            m_devFactory.destroy();
            m_communicationChannel.destroy();
        }

        /// <summary>
        /// Only when a device is open is the exception shown, the device closed and, on Yes,
        /// rediscovery started without a found-again prompt; setting Handled keeps the application
        /// running. With no device the exception is left unhandled and default WPF handling
        /// applies.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (m_currentDevice != null)
            {
                String strMsg = e.Exception.Message + "\n\n";
                strMsg += IxvaNor.Properties.Resources.msgWantToTryToConnectAgain;
                bool result = (MyMessageBox.Show(strMsg, IxvaNor.Properties.Resources.msgTitleInfo, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes);
                closeDeviceAndStartDiscovery(result, false);
                e.Handled = true;
            }
        }
        #endregion

        #region Firmware
        /// <summary>
        /// Checks a discovered device against firmware.dvkf in the executable's folder. It returns
        /// Selected only when the file opens, its major versions match the application's, the
        /// device reports at least the supported discover protocol, and its ARM, NIOS and FPGA
        /// versions equal the file's. An older or newer device is offered an update, and declining
        /// or finishing the update returns Canceled.
        /// </summary>
        public SelectionResult verifyFirmware(Device.Description _deviceDesc)
        {
            Firmware firmware = new Firmware();

            // firmware file path is current exe_dir\firmware.dvkf
            string exe_dir = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string dir = System.IO.Path.GetDirectoryName(exe_dir);
            string firmwarePath = dir + @"\firmware.dvkf";

            if (firmware.open(firmwarePath) == Firmware.OpenResult.Ok && firmware.opened())
            {
                // A firmware file built for other major versions is refused outright, before any
                // device comparison.
                if (firmware.Version.armVersion.major != Device.majorARM || firmware.Version.niosVersion.major != Device.majorNIOS)
                {
                    MyMessageBox.Show(IxvaNor.Properties.Resources.msgWrongFirmwareNoFileForApp, IxvaNor.Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                    return SelectionResult.Canceled;
                }

                if (_deviceDesc.discoverVersion >= Device.supportedDiscoverVer &&
                    _deviceDesc.deviceVersion.armVersion.major == Device.majorARM && _deviceDesc.deviceVersion.niosVersion.major == Device.majorNIOS &&
                    _deviceDesc.deviceVersion.armVersion == firmware.Version.armVersion && _deviceDesc.deviceVersion.niosVersion == firmware.Version.niosVersion &&
                    _deviceDesc.deviceVersion.fpgaVersion == firmware.Version.fpgaVersion)
                {
                    return SelectionResult.Selected;
                }

                bool updateFirmware = false;
                // Any component older than the file, or a discover protocol below the supported
                // one, selects this branch; only otherwise are newer components checked. Example:
                // ARM equal, NIOS older and FPGA newer takes this first branch.
                if (_deviceDesc.discoverVersion < Device.supportedDiscoverVer ||
                    _deviceDesc.deviceVersion.armVersion < firmware.Version.armVersion || _deviceDesc.deviceVersion.niosVersion < firmware.Version.niosVersion ||
                    _deviceDesc.deviceVersion.fpgaVersion < firmware.Version.fpgaVersion)
                {
                    String strMsg = IxvaNor.Properties.Resources.msgWrongFirmwareForApp + "\n\n";
                    // Units on a discover protocol below the supported one do not report versions
                    // worth showing, so the version lines are left out of the message.
                    if (_deviceDesc.discoverVersion >= Device.supportedDiscoverVer)
                    {
                        strMsg = strMsg + IxvaNor.Properties.Resources.cfLabelFirmwareVer + " " + firmware.Version.ToString() + "\n";
                        strMsg = strMsg + IxvaNor.Properties.Resources.cfLabelCFirmwareVer + " " + _deviceDesc.deviceVersion.ToString() + "\n";
                    }
                    strMsg += "\n";
                    strMsg += IxvaNor.Properties.Resources.msgFirmwareUpdateAdditionalWarning;
                    updateFirmware = (MyMessageBox.Show(strMsg, IxvaNor.Properties.Resources.msgTitleError, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes);
                }
                else if (_deviceDesc.discoverVersion > Device.supportedDiscoverVer ||
                        _deviceDesc.deviceVersion.armVersion > firmware.Version.armVersion || _deviceDesc.deviceVersion.niosVersion > firmware.Version.niosVersion ||
                        _deviceDesc.deviceVersion.fpgaVersion > firmware.Version.fpgaVersion)
                {
                    String strMsg = IxvaNor.Properties.Resources.msgWrongFirmwareForAppOlder + "\n\n";
                    strMsg = strMsg + IxvaNor.Properties.Resources.cfLabelFirmwareVer + " " + firmware.Version.ToString() + "\n";
                    strMsg = strMsg + IxvaNor.Properties.Resources.cfLabelCFirmwareVer + " " + _deviceDesc.deviceVersion.ToString() + "\n";
                    strMsg += "\n";
                    strMsg += IxvaNor.Properties.Resources.msgFirmwareUpdateAdditionalWarning;
                    updateFirmware = (MyMessageBox.Show(strMsg, IxvaNor.Properties.Resources.msgTitleError, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes);
                }

                // Each pass creates a fresh device in update mode (second argument true) and
                // closes the previous one first; the loop repeats only when a connection error
                // occurs and the user answers Yes.
                if (updateFirmware == true)
                {
                    Device dev = null;
                    bool connection_error = false;
                    do
                    {
                        Config.FirmwareUpdateProgress fup = new Config.FirmwareUpdateProgress();
                        if (dev != null)
                        {
                            dev.closeDevice(true);
                        }
                        dev = m_devFactory.createDevice(_deviceDesc, true);
                        fup.startUpdate(firmware, dev);
                        fup.ShowDialog();

                        if (fup.Result == Device.FirmwareUpdateResult.Success)
                        {
                            MyMessageBox.Show(IxvaNor.Properties.Resources.msgFirmwareUpdatedSuccess, IxvaNor.Properties.Resources.msgTitleInfo, MyMessageBox.Type.Ok);
                            connection_error = false;
                        }
                        else if (fup.Result == Device.FirmwareUpdateResult.SuccessAndReset)
                        {
                            MyMessageBox.Show(IxvaNor.Properties.Resources.msgFirmwareUpdatedSuccessReset, IxvaNor.Properties.Resources.msgTitleInfo, MyMessageBox.Type.Ok);
                            connection_error = false;
                        }
                        else if (fup.Result == Device.FirmwareUpdateResult.ConnectionError)
                        {
                            if (MyMessageBox.Show(IxvaNor.Properties.Resources.msgFirmwareUpdatedErrorConnection, IxvaNor.Properties.Resources.msgTitleError, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes)
                            {
                                connection_error = true;
                            }
                            else
                            {
                                connection_error = false;
                            }
                        }
                        else
                        {
                            MyMessageBox.Show(IxvaNor.Properties.Resources.msgFirmwareUpdatedError, IxvaNor.Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                            connection_error = false;
                        }
                    } while (connection_error);

                    // The last update device is closed, and Canceled is returned even after
                    // success, so the device must be selected again.
                    if (dev != null)
                    {
                        dev.closeDevice(true);
                    }

                    MyMessageBox.Show(IxvaNor.Properties.Resources.msgFirmwareUpdatedFinishedAtStart, IxvaNor.Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                    return SelectionResult.Canceled; // connection lost or error
                }
            }
            else  // when the firmware file is missing
            {
                // With no file nothing can be compared, so the device is accepted only on exactly
                // the supported discover protocol with matching ARM and NIOS major versions; minor
                // versions are not checked.
                if (_deviceDesc.discoverVersion == Device.supportedDiscoverVer &&
                        _deviceDesc.deviceVersion.armVersion.major == Device.majorARM && _deviceDesc.deviceVersion.niosVersion.major == Device.majorNIOS)
                {
                    // device in proper state - it is enough, skip update
                    return SelectionResult.Selected;
                }
                MyMessageBox.Show(IxvaNor.Properties.Resources.msgWrongFirmwareNoFileForApp, IxvaNor.Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
            }
            return SelectionResult.Canceled;
        }
        #endregion

        /// <summary>
        /// Builds the candidate list from the manual address or from a factory search. It selects
        /// automatically when there is exactly one device and _showAlways is false, and otherwise
        /// through the selector dialog. Firmware is verified only when no manual address is set,
        /// and Selected is returned once selectDevice has run.
        /// </summary>
        public SelectionResult selectDeviceByDialog(bool _showAlways)
        {
            List<Device.Description> deviceDescs;

            if (m_devAddressManual != null && !m_devAddressManual.Equals(0))
            {
                // Description built from the manual address alone, with a fixed port and name and
                // zeroed version fields; it is never passed to verifyFirmware below.
                Device.Description deviceDesc = new Device.Description();
                deviceDesc.address = m_devAddressManual;
                deviceDesc.port = 18001;
                deviceDesc.macAddress = System.Net.NetworkInformation.PhysicalAddress.Parse("000000000000");
                deviceDesc.name = "DVK-300 Chroma Key";
                deviceDesc.connected = 0;
                deviceDesc.deviceVersion.set(0, 0, 0, 0);
                deviceDesc.discoverVersion = 0;
                deviceDescs = new List<Device.Description>();
                deviceDescs.Add(deviceDesc);
            }
            else
            {
                deviceDescs = m_devFactory.findDevices();
            }

            int decivesCount = deviceDescs.Count;
            if (decivesCount == 0)
            {
                return SelectionResult.NoDeviceFound;
            }
            else if (decivesCount > 1 || _showAlways == true)
            {
                // Owned by the main window so the modal dialog stays above it.
                Config.DeviceSelector dlg = new Config.DeviceSelector(deviceDescs);
                dlg.Owner = this.MainWindow;
                dlg.ShowDialog();
                if (dlg.Canceled == true)
                {
                    return SelectionResult.Canceled;
                }
                else if (m_devAddressManual == null && verifyFirmware(dlg.SelectedItem) != SelectionResult.Selected)
                {
                    return SelectionResult.Canceled;
                }
                selectDevice(dlg.SelectedItem);
            }
            else if (decivesCount > 0)
            {
                if (m_devAddressManual == null && verifyFirmware(deviceDescs[0]) != SelectionResult.Selected)
                {
                    return SelectionResult.Canceled;
                }
                selectDevice(deviceDescs[0]);
            }
            return SelectionResult.Selected;
        }
        /// <summary>
        /// Reselecting the device at the same IP address does nothing. Otherwise the discovery
        /// thread is stopped and the old device destroyed before the new one is created, so only
        /// one device holds event subscriptions at a time. If creation fails, the error is shown
        /// and the selection is left empty.
        /// </summary>
        public void selectDevice(Device.Description _deviceDesc)
        {
            if (m_currentDevice != null)
            {
                if (m_currentDevice.Desc.address.Equals(_deviceDesc.address))
                {
                    return;
                }
                closeThread();
                destroySelected();
            }

            try
            {
                _deviceDesc.connected = 0;
                m_currentDevice = m_devFactory.createDevice(_deviceDesc, false);
            }
            catch (Exception e) // e.g. NullReferenceException
            {
                MyMessageBox.Show(IxvaNor.Properties.Resources.msgCannotCreateSelectedDevice + "\n" + e.Message, IxvaNor.Properties.Resources.msgTitleError, MyMessageBox.Type.Ok);
                destroySelected();
                return;
            }

            // The description is remembered for rediscovery and the loss and parameter handlers
            // are attached; destroySelected detaches the same pair.
            m_lastDeviceDescription = m_currentDevice.Desc;
            m_currentDevice.DeviceLost += new Device.DeviceLostHandler(deviceLost);
            m_currentDevice.ParamsChanged += new Device.ParamsChangedHandler(paramsChanged);

            if (SelectedDeviceChanged != null)
            {
                SelectedDeviceChanged();
            }
        }

        /// <summary>
        /// Always clears the selection and raises SelectedDeviceChanged, even when no device is
        /// open. Removing handlers with new delegate objects works because delegates compare equal
        /// by target and method. Exceptions while detaching or disconnecting do not stop the
        /// reference from being cleared.
        /// </summary>
        public void destroySelected()
        {
            try
            {
                if (m_currentDevice != null)
                {
                    m_currentDevice.DeviceLost -= new Device.DeviceLostHandler(deviceLost);
                    m_currentDevice.ParamsChanged -= new Device.ParamsChangedHandler(paramsChanged);
                    m_currentDevice.disconnect(false);
                }
            }
            catch (Exception) // e.g. NullReferenceException
            { }
            m_currentDevice = null;

            if (SelectedDeviceChanged != null)
            {
                SelectedDeviceChanged();
            }
        }

        #region Lost device
        /// <summary>
        /// Turns the device's requested action into closeDeviceAndStartDiscovery arguments. Close
        /// stops without searching, and ReconnectNoMessage searches and reconnects without asking.
        /// ReconnectWithMessage asks first and, if the unit is found again, allows the found-again
        /// prompt.
        /// </summary>
        private void deviceLost(Device.DeviceLostAction _action)
        {
            switch (_action)
            {
                case Device.DeviceLostAction.Nothing:
                    break;
                case Device.DeviceLostAction.Close:
                    closeDeviceAndStartDiscovery(false, false);
                    break;
                case Device.DeviceLostAction.ReconnectNoMessage:
                    closeDeviceAndStartDiscovery(true, false);
                    break;
                case Device.DeviceLostAction.ReconnectWithMessage:
                    bool result = (MyMessageBox.Show(IxvaNor.Properties.Resources.msgDeviceLost, IxvaNor.Properties.Resources.msgTitleInfo, MyMessageBox.Type.YesNo) == MyMessageBox.Result.Yes);
                    closeDeviceAndStartDiscovery(result, true);
                    break;
            }
        }

        /// <summary>
        /// Keeps the remembered description current, so a later rediscovery compares and shows
        /// up-to-date data.
        /// </summary>
        private void paramsChanged(Device.ParamsChangedType _type)
        {
            if (m_currentDevice != null)
            {
                m_lastDeviceDescription = m_currentDevice.Desc;
            }
        }

        /// <summary>
        /// Runs on the UI thread, posted by discoverThread. The prompt appears only when both the
        /// configuration option and the per-run flag allow it. Answering No leaves no device
        /// selected, and because the discovery thread has already returned, no search continues.
        /// </summary>
        private void selectLastDevice()
        {
            if (AppConfig.ShowMessageWhileLostDevicefound && m_showDeviceFoundMsg == true)
            {
                String strMsg = IxvaNor.Properties.Resources.msgLostDeviceFoundPart1 + "\n" + m_lastDeviceDescription.ToString() + "\n" + IxvaNor.Properties.Resources.msgLostDeviceFoundPart2;
                if (MyMessageBox.Show(strMsg, IxvaNor.Properties.Resources.msgTitleInfo, MyMessageBox.Type.YesNo) != MyMessageBox.Result.Yes)
                {
                    return;
                }
            }

            selectDevice(m_lastDeviceDescription);
        }

        /// <summary>
        /// The stop flag is cleared only after closeThread has joined the old thread; clearing it
        /// earlier would let the old thread keep polling, and leaving it set would make the new
        /// thread exit at once. The wait loop returns only after the new thread has started.
        /// </summary>
        private void closeDeviceAndStartDiscovery(bool _startDisc, bool _showMsg)
        {
            destroySelected();

            closeThread();
            m_stopThread = false;
            if (_startDisc == true)
            {
                m_showDeviceFoundMsg = _showMsg;
                m_workerThread = new Thread(new ThreadStart(discoverThread));
                m_workerThread.Start();
                while (m_workerThread.IsAlive == false)
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Join blocks the caller until the worker sees the flag, which can take up to one
        /// DeviceListRefreshPeriod plus a findDevices call. With no thread running it only sets the
        /// flag.
        /// </summary>
        private void closeThread()
        {
            m_stopThread = true;
            if (m_workerThread != null)
            {
                m_workerThread.Join();
                m_workerThread = null;
            }
        }

        /// <summary>
        /// Polls the factory once per DeviceListRefreshPeriod for a description with the remembered
        /// MAC address and a connected value of 0. On a match it stores the fresh description,
        /// queues selectLastDevice on the UI dispatcher at Background priority, and ends.
        /// BeginInvoke does not wait, so a UI thread blocked in closeThread's Join does not hold it
        /// up.
        /// </summary>
        private void discoverThread()
        {
            while (m_stopThread == false)
            {
                List<Device.Description> deviceDescs = m_devFactory.findDevices();
                foreach (Device.Description deviceDesc in deviceDescs)
                {
                    if (deviceDesc.macToString() == m_lastDeviceDescription.macToString() && deviceDesc.connected == 0)
                    {
                        m_lastDeviceDescription = deviceDesc;
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SelectedDeviceChangedHandler(selectLastDevice));
                        return;
                    }
                }
                Thread.Sleep(DeviceListRefreshPeriod);
            }
        }

        #endregion
    }
}
