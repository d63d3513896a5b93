/*
 * Runs a firmware update on a worker thread while this window stays open, and closes the window
 * when the update ends. startUpdate stores the firmware and device, starts doWork on a new thread
 * and returns at once. doWork calls updateFirmware and then hands finishWork back to the window's
 * thread, so Result holds the outcome once the window has closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using IxvaNor.Communication;

namespace IxvaNor.Config
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateProgress.xaml
    /// </summary>
    public partial class FirmwareUpdateProgress : Window
    {
        private Firmware m_firmware;
        private Device m_device;

        public delegate void FinishWorkHandler();

        public Device.FirmwareUpdateResult Result
        {
            get { return m_result; }
        }

        private Device.FirmwareUpdateResult m_result = Device.FirmwareUpdateResult.GeneralError;

        public FirmwareUpdateProgress()
        {
            InitializeComponent();
        }

        public void finishWork()
        {
            Close();
        }
 
        public void doWork()
        {
            if (m_device != null)
            {
                if (m_device.Connected)
                {
                    m_result = m_device.updateFirmware(m_firmware);
                }
            }
            // Close has to run on the window's own thread, so the worker uses Invoke, which blocks
            // it until the dispatcher has run finishWork.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new FinishWorkHandler(this.finishWork));
        }

        public bool startUpdate(Firmware _firmware, Device _device)
        {
            m_firmware = _firmware;
            m_device = _device;

            // Result keeps this value when the device is null or not connected, because doWork
            // then skips updateFirmware.
            m_result = Device.FirmwareUpdateResult.ConnectionError;

            ThreadStart tsWorker = new ThreadStart(doWork);

            Thread th = new Thread(tsWorker);
            th.Start();

            // The return value is always true and does not report how the update went; read Result
            // after the window closes.
            return true;
        }
     }
}
