using System;

namespace IxvaNor.Communication
{
    /// <summary>
    /// The native TCP/IP channel that DeviceFactory and Device talk through. App opens it once at
    /// start-up and closes it at exit, after the factory.
    /// </summary>
    public class CommunicationChannel
    {
        public nuint m_communicationChannelHandle = 0;

        public void initialize()
        {
            KeyCommCore.KCCErrorCodes kccErr = KeyCommCore.lcommunicationChannelCreate(KeyCommCore.CommunicationType.TCPIP_COMMUNICATION, AppConfig.DiscoveryPort, ref m_communicationChannelHandle);
            if (kccErr != KeyCommCore.KCCErrorCodes.KCC_OK)
            {
                throw new CommException(Properties.Resources.errorInternal + ((Int32)kccErr));
            }
        }

        public void destroy()
        {
            KeyCommCore.KCCErrorCodes kccErr = KeyCommCore.lcommunicationChannelClose(m_communicationChannelHandle);
            if (kccErr != KeyCommCore.KCCErrorCodes.KCC_OK)
            {
                throw new CommException(Properties.Resources.errorInternal + ((Int32)kccErr));
            }
        }
    }
}
