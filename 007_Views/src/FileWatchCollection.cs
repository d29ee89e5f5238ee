/*
 * Keeps an observable collection in step with the files of one folder, holding one loaded T per
 * file. The constructor fills it from a full scan and then enables a watcher. Create, rename and
 * delete events each queue HandleChange on the application dispatcher, so the collection changes
 * only on the UI thread. HandleChange compares the folder listing with the items' FileName values,
 * loading new files and removing missing ones, under the same lock as the first scan.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using MidaRo.FrontEnd.Common;

class FileWatchCollection<T> : ObservableCollection<T> where T : IMonitoredFile<T>, new()
{
    string folder;
    FileSystemWatcher watcher;
    object _watchingLock = new object();
    object dataContext;
    public FileWatchCollection(string folder, object dataContext)
    {
        this.folder = folder;
        this.DataContext = dataContext;
        watcher = new FileSystemWatcher(folder);
        watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
        watcher.Created += new FileSystemEventHandler(watcher_Changed);
        watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
        // The first scan runs before events are enabled, so no reload is queued while it runs.
        SearchAndAddCalibrationFile();
        watcher.EnableRaisingEvents = true;
    }

    public object DataContext
    {
        get { return dataContext; }
        set { dataContext = value; }
    }

    private void SearchAndAddCalibrationFile()
    {
        lock (_watchingLock)
        {
            var files = System.IO.Directory.GetFiles(folder);
            Clear();
            foreach (var file in files)
            {
                LoadFile(file);
            }
        }
    }

    public void ScheduleReload()
    {
        Application.Current.Dispatcher.BeginInvoke(new Action(HandleChange));
    }

    private void watcher_Changed(object sender, FileSystemEventArgs e)
    {
        ScheduleReload();
    }

    private void watcher_Renamed(object sender, RenamedEventArgs e)
    {
        ScheduleReload();
    }

    private void watcher_Deleted(object sender, FileSystemEventArgs e)
    {
        ScheduleReload();
    }

    private void LoadFile(string file)
    {
        var loadedFile = new T();
        loadedFile.LoadFromFile(file);
        Add(loadedFile);
        loadedFile.ParentCollection = this;
    }

    private void HandleChange()
    {

        lock (_watchingLock)
        {
            var files = System.IO.Directory.GetFiles(folder);
            foreach (var file in files)
            {
                // Matching uses the exact string, so an item is kept only if its FileName equals
                // the path in the form GetFiles returns it.
                if (!this.Any(c => c.FileName == file))
                {
                    LoadFile(file);
                }
            }
            // ToArray takes a snapshot, because removing from the collection while enumerating it
            // would throw.
            foreach (var item in this.ToArray())
            {
                if (!files.Contains(item.FileName))
                {
                    Remove(item);
                }
            }
        }

    }
}
