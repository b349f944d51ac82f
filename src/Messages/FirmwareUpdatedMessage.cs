/*
 * Message holding one device model reference that is fixed at construction.
 */
using MainApp.Models;

namespace MainApp.Messages
{
    class FirmwareUpdatedMessage
    {
        public FirmwareUpdatedMessage(DeviceModel device)
        {
            Device = device;
        }

        public DeviceModel Device { get; }
    }
}
