/// <summary>
/// Error lines are compared in one form: trimmed and upper case, as the adapter may send either
/// case.
/// </summary>
internal abstract partial class ElmCommandBase
{
    private static string NormalizeLine(string line)
    {
        return line.Trim().ToUpperInvariant();
    }
}
