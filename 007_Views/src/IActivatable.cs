/// <summary>
/// Contract for an object whose active flag can be read and set.
/// </summary>
internal interface IActivatable
{
    bool IsActive { get; set; }
}
