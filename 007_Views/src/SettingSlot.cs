/// <summary>
/// A ByteSource that holds a channel target, a label and an enabled flag through get/set method
/// pairs; its ReadByte returns 0 whatever those fields hold.
/// </summary>
internal sealed class SettingSlot : ByteSource
{
    private ChannelState _target;
    private string _label;
    private bool _enabled;

    public ChannelState GetTarget()
    {
        return _target;
    }

    public void SetTarget(ChannelState target)
    {
        _target = target;
    }

    public string GetLabel()
    {
        return _label;
    }

    public void SetLabel(string label)
    {
        _label = label;
    }

    public bool GetEnabled()
    {
        return _enabled;
    }

    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }

    public override byte ReadByte()
    {
        return 0;
    }
}
