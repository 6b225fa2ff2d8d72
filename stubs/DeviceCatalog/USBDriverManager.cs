// Stand-in for the product's catalogue of known phones (each model's alias, brand and pictures), which ships
// with its driver packages and is not part of this source. No model is catalogued: a phone is described by
// what its connection was told.
namespace ZALRELIN.Device
{
    public static class USBDriverManager
    {
        /// <summary>
        /// The catalogued description of the model, or null when the catalogue has none.
        /// </summary>
        public static DeviceBaseInfo FindDeviceInfoByModel(string manufacturer, string model)
        {
            return null;
        }
    }
}
