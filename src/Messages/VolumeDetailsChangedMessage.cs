/*
 * Message wrapping a single device model, exposed as DeviceModel rather than Device like the other
 * messages.
 */
using MainApp.Models;
using IXDEFEN.Storage;

namespace MainApp.Messages
{
    class VolumeDetailsChangedMessage
    {
        public VolumeDetailsChangedMessage(DeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
        }

        public DeviceModel DeviceModel { get; }
    }
}
