/*
 * Extends ICommand with ExecuteAsync, which returns a Task the caller can await.
 */
using System.Threading.Tasks;
using System.Windows.Input;

public interface IAsyncCommand : ICommand
{
    Task ExecuteAsync(object parameter);
}
