/*
 * Message pairing a device ID string with an integer health value. The code places no range on
 * that value.
 */
using MainApp.Models;

namespace MainApp.Messages
{
    class DiskHealthMessage
    {
        public DiskHealthMessage(string deviceID, int health)
        {
            DeviceID = deviceID;
            Health = health;
        }

        public string DeviceID { get; }
        public int Health { get; }
    }
}
