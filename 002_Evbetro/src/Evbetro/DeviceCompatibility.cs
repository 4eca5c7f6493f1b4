namespace Evbetro
{
    /// <summary>
    /// One rule of Globals.DeviceCompatibilityList: the API revision (Globals.ApiVersionSupportedType)
    /// to use for a device model with a firmware version.
    /// </summary>
    public class DeviceCompatibility
    {
        public int FirmwareVersion { get; set; }
        public int Model { get; set; }
        public int Hardware { get; set; }
        public int RevApi { get; set; }
    }
}
