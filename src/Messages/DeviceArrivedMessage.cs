/*
 * Message holding one device model reference that is fixed at construction.
 */
using Caliburn.Micro;
using MainApp.Models;

namespace MainApp.Messages
{
    class DeviceArrivedMessage
    {
        public DeviceArrivedMessage(DeviceModel device)
        {
            Device = device;
        }

        public DeviceModel Device { get; }
    }
}
