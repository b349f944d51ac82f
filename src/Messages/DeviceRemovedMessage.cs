/*
 * Message holding a single device model reference that is set once in its constructor.
 */
using Caliburn.Micro;
using MainApp.Models;

namespace MainApp.Messages
{
    class DeviceRemovedMessage
    {
        public DeviceRemovedMessage(DeviceModel device)
        {
            Device = device;
        }

        public DeviceModel Device { get; }
    }
}
