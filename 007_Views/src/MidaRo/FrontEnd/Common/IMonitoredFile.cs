/*
 * Contract for items that load from a file, report its name, and link back to a
 * FileWatchCollection of their own type; T must implement this interface for itself and have a
 * parameterless constructor.
 */
namespace MidaRo.FrontEnd.Common
{
    internal interface IMonitoredFile<T> where T : IMonitoredFile<T>, new()
    {
        string FileName { get; }

        FileWatchCollection<T> ParentCollection { get; set; }

        void LoadFromFile(string fileName);
    }
}
