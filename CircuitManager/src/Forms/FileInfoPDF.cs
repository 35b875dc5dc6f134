/*
 * Wraps a FileInfo as a bindable model whose display strings and bar-item visibility all come from
 * the wrapped file and its folder. Assigning File also replaces Folder with the file's directory
 * and raises change notifications for every derived property, so bound controls refresh together.
 * Folder can later be set on its own without touching File. Each derived property is computed when
 * read, so only the two fields hold state.
 */
using DevExpress.XtraBars;
using CircuitManager.Module.Helpers;
using System.ComponentModel;
using System.IO;

namespace CircuitManager.Forms
{
    public class FileInfoPDF : INotifyPropertyChanged
    {
        private FileInfo _file;
        private DirectoryInfo folder;

        public event PropertyChangedEventHandler PropertyChanged;

        public FileInfo File
        {
            get { return _file; }
            set
            {
                // FileInfo does not overload ==, so this compares references: a new FileInfo for
                // the same path still counts as a change and raises every notification again.
                if (_file != value)
                {
                    _file = value;

                    // A null file clears the folder too, which makes FolderEnabled false.
                    this.folder = _file?.Directory;

                    // Each name raised here must match a property that reads File or Folder; a
                    // derived property added later needs its name raised here or bound controls
                    // keep a stale value.
                    OnPropertyChanged("File");
                    OnPropertyChanged("Folder");
                    OnPropertyChanged("FolderName");
                    OnPropertyChanged("FolderEnabled");
                    OnPropertyChanged("Visibility");
                    OnPropertyChanged("FileName");
                    OnPropertyChanged("LastWriteTime");
                    OnPropertyChanged("FileSize");
                }
            }
        }

        public DirectoryInfo Folder
        {
            get { return folder; }
            set
            {
                // Only folder-based names are raised, since File and the values read from it stay
                // the same.
                if (folder != value)
                {
                    folder = value;

                    OnPropertyChanged("Folder");
                    OnPropertyChanged("FolderName");
                    OnPropertyChanged("FolderEnabled");
                }
            }
        }

        public BarItemVisibility Visibility
        {
            get
            {
                // With no file the bar item is hidden, not just disabled.
                if (File is null)
                    return BarItemVisibility.Never;

                return BarItemVisibility.Always;
            }
        }

        public bool FolderEnabled
        {
            get
            {
                return this.Folder is not null;
            }
        }

        public string FileName
        {
            get
            {
                if (File is null)
                    return null;

                return Path.GetFileName(File.Name);
            }
        }

        public string FolderName
        {
            get
            {
                return this.Folder?.Name;
            }
        }

        public string LastWriteTime
        {
            get
            {
                if (File is null)
                    return null;

                // "g" formats the current culture's short date followed by its short time.
                return File.LastWriteTime.ToString("g");
            }
        }

        public string FileSize
        {
            get
            {
                // With no file this formats a size of 0 instead of returning null, unlike the
                // other display properties.
                return Util.ToReadableFileSize(File?.Length ?? 0);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
