namespace ZenraTo
{
    /// <summary>
    /// One entry of the version history: a version or commit hash of the bootloader or one of its
    /// resident components.
    /// </summary>
    public class VersionHistoryEntry
    {
        public uint Value { get; private set; }

        public VersionHistoryEntry(uint value)
        {
            Value = value;
        }
    }
}
