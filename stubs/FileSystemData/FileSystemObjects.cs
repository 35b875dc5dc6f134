// Stand-in for the "FileSystemData" sample module: a file attachment kept in a folder on disk (FileSystemStoreObject)
// or linked where it already lies (FileSystemLinkObject); the database row holds only its name.
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using System.ComponentModel;

namespace FileSystemData.BusinessObjects
{
    public static class FileSystemDataModule
    {
        public static string FileSystemStoreLocation { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CircuitManager", "FileData");
    }

    [DefaultProperty(nameof(FileName))]
    public class FileSystemStoreObject : BaseObject, IFileData
    {
        private string fileName = string.Empty;
        private int size;

        public FileSystemStoreObject(Session session) : base(session) { }

        [Size(260)]
        public string FileName
        {
            get => fileName;
            set => SetPropertyValue(nameof(FileName), ref fileName, value);
        }

        public int Size
        {
            get => size;
            set => SetPropertyValue(nameof(Size), ref size, value);
        }

        public string RealFileName => string.IsNullOrEmpty(FileName) ? null : Path.Combine(FileSystemDataModule.FileSystemStoreLocation, $"{Oid}-{FileName}");

        public void LoadFromStream(string fileName, Stream stream)
        {
            FileName = fileName;
            Directory.CreateDirectory(FileSystemDataModule.FileSystemStoreLocation);
            using (FileStream destino = File.Create(RealFileName))
            {
                stream.CopyTo(destino);
                Size = (int)destino.Length;
            }
        }

        public void SaveToStream(Stream stream)
        {
            using FileStream origem = File.OpenRead(RealFileName);
            origem.CopyTo(stream);
        }

        public void Clear()
        {
            if (RealFileName != null && File.Exists(RealFileName))
            {
                File.Delete(RealFileName);
            }
            FileName = string.Empty;
            Size = 0;
        }

        public override string ToString() => FileName;
    }

    [DefaultProperty(nameof(FileName))]
    public class FileSystemLinkObject : BaseObject, IFileData
    {
        private string fileSystemPath;

        public FileSystemLinkObject(Session session) : base(session) { }

        [Size(SizeAttribute.Unlimited)]
        public string FileSystemPath
        {
            get => fileSystemPath;
            set => SetPropertyValue(nameof(FileSystemPath), ref fileSystemPath, value);
        }

        public string FullName => FileSystemPath;

        public string FileName
        {
            get => Path.GetFileName(FileSystemPath);
            set { }
        }

        public int Size => File.Exists(FileSystemPath) ? (int)new FileInfo(FileSystemPath).Length : 0;

        public void LoadFromStream(string fileName, Stream stream) => FileSystemPath = fileName;

        public void SaveToStream(Stream stream)
        {
            using FileStream origem = File.OpenRead(FileSystemPath);
            origem.CopyTo(stream);
        }

        public void Clear() => FileSystemPath = null;
        public override string ToString() => FileName;
    }
}
