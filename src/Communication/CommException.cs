using System;

namespace IxvaNor.Communication
{
    /// <summary>
    /// Thrown by Device and DeviceFactory when a call to KeyCommCore fails; the message is shown
    /// to the user as it is.
    /// </summary>
    public class CommException : Exception
    {
        public CommException(string _message) : base(_message)
        {
        }
    }
}
