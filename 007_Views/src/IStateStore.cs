/// <summary>
/// Contract for a store that validates itself, returns its current value and resets.
/// </summary>
internal interface IStateStore
{
    bool Validate();

    object GetCurrentValue();

    void Reset();
}
