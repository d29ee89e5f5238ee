/// <summary>
/// Contract for a single executable step with no inputs or result.
/// </summary>
internal interface IProgressStep
{
	void Execute();
}
