/*
 * Opens a firmware file through KeyCommCore, maps the native error codes onto OpenResult, and then
 * reads the file's version and creation time. m_opened ties open and close together. close
 * releases the native handle only while the flag is set. A file whose header reads fail is closed
 * again inside open, so a caller only has to call close after an Ok result, or at any time without
 * harm.
 */
using System;
using System.Text;

namespace IxvaNor.Communication
{
    /// <summary>
    /// A firmware file opened through KeyCommCore: its versions and creation time, and the handle
    /// that Device.updateFirmware hands to the unit.
    /// </summary>
    public class Firmware
    {
        public enum OpenResult { Ok, CannotOpenFile, CannotReadFile, WrongFileFormat, GeneralError }

        private KeyCommCore.FirmwareHandler m_firmwareHandler = new KeyCommCore.FirmwareHandler();
        private bool m_opened = false;
        private Device.Version m_version;
        private KeyCommCore.FirmwareTime m_creationTime;

        public Device.Version Version { get { return m_version; } }
        public KeyCommCore.FirmwareTime CreationTime { get { return m_creationTime; } }
        public KeyCommCore.FirmwareHandler FirmwareHandler { get { return m_firmwareHandler; } }

        public OpenResult open(string _path)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            // The native call takes UTF-8 bytes with an explicit terminating zero, so a non-ASCII
            // path keeps its characters. For example, "a.dvkf" becomes seven bytes.
            byte[] pathBytes = utf8.GetBytes(_path + "\0");

            KeyCommCore.KCCErrorCodes ret = KeyCommCore.lfirmwareOpen(ref m_firmwareHandler, pathBytes);
            // The three file errors get their own results so the caller can word its message. Any
            // other non-OK code becomes GeneralError, and m_opened stays false.
            if (ret == KeyCommCore.KCCErrorCodes.KCC_CANT_OPEN_FILE)
                return OpenResult.CannotOpenFile;
            if (ret == KeyCommCore.KCCErrorCodes.KCC_CANT_READ_FILE)
                return OpenResult.CannotReadFile;
            if (ret == KeyCommCore.KCCErrorCodes.KCC_INVALID_FIRMWARE_FILE)
                return OpenResult.WrongFileFormat;
            if (ret != KeyCommCore.KCCErrorCodes.KCC_OK)
                return OpenResult.GeneralError;
            // This is set before the header reads because close() only calls lfirmwareClose while
            // the flag is true.
            m_opened = true;

            // A file whose header cannot be read back is closed again, so opened() stays false.
            KeyCommCore.DeviceVersion kccVersion = new KeyCommCore.DeviceVersion();
            if (KeyCommCore.lfirmwareGetVersion(ref m_firmwareHandler, ref kccVersion) != KeyCommCore.KCCErrorCodes.KCC_OK ||
                KeyCommCore.lfirmwareGetCreationTime(ref m_firmwareHandler, ref m_creationTime) != KeyCommCore.KCCErrorCodes.KCC_OK)
            {
                close();
                return OpenResult.GeneralError;
            }
            // Version is only copied after both header reads have succeeded, so a failed open does
            // not change it.
            m_version.set(kccVersion.armVersion, kccVersion.fpgaVersion, kccVersion.niosVersion, kccVersion.hardwareVersion);

            return OpenResult.Ok;
        }

        public bool opened()
        {
            return m_opened;
        }

        public void close()
        {
            // The guard makes close harmless before any open and on a second call.
            if (m_opened)
            {
                KeyCommCore.lfirmwareClose(ref m_firmwareHandler);
                m_opened = false;
            }
        }
    }
}
