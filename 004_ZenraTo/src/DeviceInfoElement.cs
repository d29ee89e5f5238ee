namespace ZenraTo
{
    /// <summary>
    /// One item of the device information: its value, whether the value is valid, and whether it
    /// is to be read from the device on the next update.
    /// </summary>
    public abstract class DeviceInfoElement
    {
        public bool IsValid { get; set; }
        public bool ToUpdate { get; set; }

        protected DeviceInfoElement()
        {
            ToUpdate = true;
        }

        internal abstract void CopyValueTo(DeviceInfoElement destination);
    }

    public class DeviceInfoElement<T> : DeviceInfoElement
    {
        public T Value { get; set; }

        internal override void CopyValueTo(DeviceInfoElement destination)
        {
            var target = (DeviceInfoElement<T>)destination;
            target.Value = Value;
            target.IsValid = IsValid;
        }
    }
}
