namespace CPLink.ViewModel
{
    /// <summary>
    /// One choice of the device's function or pump mode, under its name on the wire.
    /// </summary>
    public class DeviceProperty
    {
        public string Name { get; private set; }

        public DeviceProperty(string name)
        {
            this.Name = name;
        }
    }
}
