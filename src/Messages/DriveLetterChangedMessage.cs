/*
 * Message carrying one device model reference through a get-only property.
 */
using MainApp.Models;

namespace MainApp.Messages
{
    class DriveLetterChangedMessage
    {
        public DriveLetterChangedMessage(DeviceModel device)
        {
            Device = device;
        }

        public DeviceModel Device { get; }
    }
}
