// Stand-in for DevExpress XAF (DevExpress.Persistent.BaseImpl): the library's persistent classes, written from the project's callers.
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl
{
    /// <summary>Guid key, optimistic locking and deferred deletion, as the project's SQL expects (Oid, OptimisticLockField, GCRecord).</summary>
    [NonPersistent]
    public abstract class BaseObject : XPCustomObject
    {
        private Guid oid = Guid.Empty;

        protected BaseObject() { }
        protected BaseObject(Session session) : base(session) { }

        [Key(false), Persistent("Oid"), Browsable(false)]
        public Guid Oid
        {
            get => oid;
            set => SetPropertyValue(nameof(Oid), ref oid, value);
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            oid = Guid.NewGuid();
        }

        /// <summary>The value of the class's default property as text, as XAF gives it; where that names no member or is empty, the type's name.</summary>
        public override string ToString()
        {
            object valor = this;
            string nome = DevExpress.ExpressApp.XafTypesInfo.Instance.FindTypeInfo(GetType()).FindAttribute<System.ComponentModel.DefaultPropertyAttribute>()?.Name;
            foreach (string parte in nome?.Split('.') ?? [])
            {
                valor = valor == null ? null : DevExpress.ExpressApp.XafTypesInfo.Instance.FindTypeInfo(valor.GetType()).FindMember(parte)?.GetValue(valor);
            }
            return nome != null && Convert.ToString(valor) is { Length: > 0 } texto ? texto : base.ToString();
        }
    }

    [Persistent("ReportDataV2")]
    public class ReportDataV2 : BaseObject, DevExpress.ExpressApp.ReportsV2.IReportDataV2, DevExpress.ExpressApp.ReportsV2.IReportDataV2Writable
    {
        private string displayName;
        private byte[] content;
        private string dataTypeName;
        private bool isInplaceReport;
        private Type predefinedReportType;

        public ReportDataV2(Session session) : base(session) { }
        public ReportDataV2(Session session, Type dataType) : base(session) { DataType = dataType; }

        [Size(SizeAttribute.Unlimited)]
        public string DisplayName
        {
            get => displayName;
            set => SetPropertyValue(nameof(DisplayName), ref displayName, value);
        }

        [Size(SizeAttribute.Unlimited)]
        public byte[] Content
        {
            get => content;
            set => SetPropertyValue(nameof(Content), ref content, value);
        }

        [Persistent("ObjectTypeName"), Size(512)]
        public string DataTypeName
        {
            get => dataTypeName;
            set => SetPropertyValue(nameof(DataTypeName), ref dataTypeName, value);
        }

        [NonPersistent]
        public Type DataType
        {
            get => ReflectionHelperLookup(DataTypeName);
            set => DataTypeName = value?.FullName;
        }

        public bool IsInplaceReport
        {
            get => isInplaceReport;
            set => SetPropertyValue(nameof(IsInplaceReport), ref isInplaceReport, value);
        }

        [NonPersistent]
        public Type PredefinedReportType
        {
            get => predefinedReportType;
            set => predefinedReportType = value;
        }

        void DevExpress.ExpressApp.ReportsV2.IReportDataV2Writable.SetContent(byte[] content) => Content = content;
        void DevExpress.ExpressApp.ReportsV2.IReportDataV2Writable.SetDisplayName(string displayName) => DisplayName = displayName;

        private static Type ReflectionHelperLookup(string name) => DevExpress.Persistent.Base.ReflectionHelper.FindType(name);
        public override string ToString() => DisplayName;
    }

    [NonPersistent]
    public abstract class RichTextMailMergeData : BaseObject, IRichTextMailMergeData
    {
        private string name;
        private Type dataType;
        private byte[] template;

        protected RichTextMailMergeData(Session session) : base(session) { }

        public string Name
        {
            get => name;
            set => SetPropertyValue(nameof(Name), ref name, value);
        }

        [ValueConverter(typeof(TypeToStringConverter)), Size(SizeAttribute.Unlimited)]
        public Type DataType
        {
            get => dataType;
            set => SetPropertyValue(nameof(DataType), ref dataType, value);
        }

        [Size(SizeAttribute.Unlimited), EditorAlias(EditorAliases.RichTextPropertyEditor)]
        public byte[] Template
        {
            get => template;
            set => SetPropertyValue(nameof(Template), ref template, value);
        }
    }

    public class Event : BaseObject, DevExpress.Persistent.Base.General.ISupportNotifications
    {
        private string subject;
        private string description;
        private DateTime startOn;
        private DateTime endOn;
        private bool allDay;
        private string location;
        private int label;
        private int status;
        private int type;
        private DateTime? alarmTime;
        private TimeSpan? remindIn;
        private bool isPostponed;
        private string recurrenceInfoXml;
        private string resourceIds;
        private string reminderInfoXml;

        public Event(Session session) : base(session) { }

        [Size(250)] public string Subject { get => subject; set => SetPropertyValue(nameof(Subject), ref subject, value); }
        [Size(SizeAttribute.Unlimited)] public string Description { get => description; set => SetPropertyValue(nameof(Description), ref description, value); }
        public DateTime StartOn { get => startOn; set => SetPropertyValue(nameof(StartOn), ref startOn, value); }
        public DateTime EndOn { get => endOn; set => SetPropertyValue(nameof(EndOn), ref endOn, value); }
        public bool AllDay { get => allDay; set => SetPropertyValue(nameof(AllDay), ref allDay, value); }
        [Size(100)] public string Location { get => location; set => SetPropertyValue(nameof(Location), ref location, value); }
        public int Label { get => label; set => SetPropertyValue(nameof(Label), ref label, value); }
        public int Status { get => status; set => SetPropertyValue(nameof(Status), ref status, value); }
        public int Type { get => type; set => SetPropertyValue(nameof(Type), ref type, value); }
        public DateTime? AlarmTime { get => alarmTime; set => SetPropertyValue(nameof(AlarmTime), ref alarmTime, value); }
        [NonPersistent] public TimeSpan? RemindIn { get => remindIn; set => SetPropertyValue(nameof(RemindIn), ref remindIn, value); }
        public bool IsPostponed { get => isPostponed; set => SetPropertyValue(nameof(IsPostponed), ref isPostponed, value); }
        [Size(SizeAttribute.Unlimited)] public string RecurrenceInfoXml { get => recurrenceInfoXml; set => SetPropertyValue(nameof(RecurrenceInfoXml), ref recurrenceInfoXml, value); }
        [Size(SizeAttribute.Unlimited)] public string ResourceIds { get => resourceIds; set => SetPropertyValue(nameof(ResourceIds), ref resourceIds, value); }
        [Size(200)] public string ReminderInfoXml { get => reminderInfoXml; set => SetPropertyValue(nameof(ReminderInfoXml), ref reminderInfoXml, value); }

        [Association("Event-Resource")]
        public XPCollection<Resource> Resources => GetCollection<Resource>(nameof(Resources));

        [Browsable(false)] public string NotificationMessage => Subject;
        [Browsable(false)] public object UniqueId => Oid;
    }

    public class Resource : BaseObject
    {
        private string caption;
        public Resource(Session session) : base(session) { }
        public string Caption { get => caption; set => SetPropertyValue(nameof(Caption), ref caption, value); }

        [Association("Event-Resource")]
        public XPCollection<Event> Events => GetCollection<Event>(nameof(Events));
    }

    /// <summary>
    /// Unlike XAF's FileData, this class does not implement IFileData, so it has no LoadFromStream,
    /// SaveToStream or Clear. Its Size is not stored but computed from Content, and is 0 while
    /// Content is null.
    /// </summary>
    public class FileData : BaseObject
    {
        private string fileName;
        private byte[] content;
        public FileData(Session session) : base(session) { }
        [Size(260)] public string FileName { get => fileName; set => SetPropertyValue(nameof(FileName), ref fileName, value); }
        [Size(SizeAttribute.Unlimited)] public byte[] Content { get => content; set => SetPropertyValue(nameof(Content), ref content, value); }
        public int Size => content?.Length ?? 0;
        public override string ToString() => FileName;
    }

    [NonPersistent]
    public abstract class FileAttachmentBase : BaseObject
    {
        private FileData file;
        protected FileAttachmentBase(Session session) : base(session) { }
        [Aggregated] public FileData File { get => file; set => SetPropertyValue(nameof(File), ref file, value); }
    }

    public class ModelDifference : BaseObject
    {
        private string userId;
        private string contextId;
        private int version;
        public ModelDifference(Session session) : base(session) { }
        [Size(100)] public string UserId { get => userId; set => SetPropertyValue(nameof(UserId), ref userId, value); }
        [Size(100)] public string ContextId { get => contextId; set => SetPropertyValue(nameof(ContextId), ref contextId, value); }
        public int Version { get => version; set => SetPropertyValue(nameof(Version), ref version, value); }
        [Association("ModelDifference-Aspects"), Aggregated]
        public XPCollection<ModelDifferenceAspect> Aspects => GetCollection<ModelDifferenceAspect>(nameof(Aspects));
    }

    public class ModelDifferenceAspect : BaseObject
    {
        private string name;
        private string xml;
        private ModelDifference owner;
        public ModelDifferenceAspect(Session session) : base(session) { }
        [Size(100)] public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        [Size(SizeAttribute.Unlimited)] public string Xml { get => xml; set => SetPropertyValue(nameof(Xml), ref xml, value); }
        [Association("ModelDifference-Aspects")] public ModelDifference Owner { get => owner; set => SetPropertyValue(nameof(Owner), ref owner, value); }
    }
}

namespace DevExpress.Persistent.BaseImpl.PermissionPolicy
{
    public class PermissionPolicyRole : BaseObject
    {
        private string name;
        private bool isAdministrative;
        public PermissionPolicyRole(Session session) : base(session) { }
        [Size(100)] public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        public bool IsAdministrative { get => isAdministrative; set => SetPropertyValue(nameof(IsAdministrative), ref isAdministrative, value); }

        [Association("PermissionPolicyRoles-PermissionPolicyUsers")]
        public XPCollection<PermissionPolicyUser> Users => GetCollection<PermissionPolicyUser>(nameof(Users));
    }

    public class PermissionPolicyUser : BaseObject, DevExpress.ExpressApp.Security.IAuthenticationStandardUser
    {
        private string userName;
        private string storedPassword;
        private bool isActive = true;
        private bool changePasswordOnFirstLogon;

        public PermissionPolicyUser(Session session) : base(session) { }

        [Size(100)] public string UserName { get => userName; set => SetPropertyValue(nameof(UserName), ref userName, value); }
        public bool IsActive { get => isActive; set => SetPropertyValue(nameof(IsActive), ref isActive, value); }
        public bool ChangePasswordOnFirstLogon { get => changePasswordOnFirstLogon; set => SetPropertyValue(nameof(ChangePasswordOnFirstLogon), ref changePasswordOnFirstLogon, value); }
        [Browsable(false), Size(SizeAttribute.Unlimited)] public string StoredPassword { get => storedPassword; set => SetPropertyValue(nameof(StoredPassword), ref storedPassword, value); }

        [Association("PermissionPolicyRoles-PermissionPolicyUsers")]
        public XPCollection<PermissionPolicyRole> Roles => GetCollection<PermissionPolicyRole>(nameof(Roles));

        public bool ComparePassword(string password) => PasswordCryptographer.VerifyHashedPasswordDelegate(StoredPassword, password);
        public void SetPassword(string password) => StoredPassword = PasswordCryptographer.HashPasswordDelegate(password);
    }

    /// <summary>Salted PBKDF2 password hashes ("salt$hash", both base64).</summary>
    public static class PasswordCryptographer
    {
        public static Func<string, string> HashPasswordDelegate { get; set; } = Hash;
        public static Func<string, string, bool> VerifyHashedPasswordDelegate { get; set; } = Verify;

        private static string Hash(string password)
        {
            byte[] salt = new byte[16];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(Derive(password, salt));
        }

        private static bool Verify(string stored, string password)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return string.IsNullOrEmpty(password);
            }
            string[] partes = stored.Split('$');
            return partes.Length == 2 && Convert.ToBase64String(Derive(password ?? "", Convert.FromBase64String(partes[0]))) == partes[1];
        }

        private static byte[] Derive(string password, byte[] salt)
        {
            using var kdf = new System.Security.Cryptography.Rfc2898DeriveBytes(password ?? "", salt, 10000);
            return kdf.GetBytes(32);
        }
    }
}

namespace DevExpress.Persistent.Base
{
    public interface IRichTextMailMergeData
    {
        string Name { get; set; }
        Type DataType { get; set; }
        byte[] Template { get; set; }
    }

    public interface ISupportAdditionalMailMergeInfo
    {
        object GetAdditionalMailMergeInfo();
    }

    public class RichTextDataTypeConverter : TypeConverter { }

    /// <summary>Stores a Type as its full name.</summary>
    public class TypeToStringConverter : DevExpress.Xpo.Metadata.ValueConverter
    {
        public override Type StorageType => typeof(string);
        public override object ConvertToStorageType(object value) => (value as Type)?.FullName;
        public override object ConvertFromStorageType(object value) => DevExpress.Persistent.Base.ReflectionHelper.FindType(value as string);
    }

    public interface ITreeNode
    {
        string Name { get; }
        ITreeNode Parent { get; }
        IBindingList Children { get; }
    }

    public interface ITreeNodeSvgImageProvider
    {
        DevExpress.Utils.Svg.SvgImage GetSvgImage(out string imageName);
    }

    public static class Tracing
    {
        public static TracerInstance Tracer { get; } = new();
    }

    public sealed class TracerInstance
    {
        public void LogText(string text, params object[] args) => DevExpress.Persistent.Base.Tracer.LogText(text, args);
        public void LogError(Exception exception) => DevExpress.Persistent.Base.Tracer.LogError(exception);
    }

    /// <summary>Writes the log lines to standard error and, when set, to a log file.</summary>
    public static class Tracer
    {
        public static string LogFile { get; set; }
        public static void LogText(string text, params object[] args) => Escrever(args.Length == 0 ? text : string.Format(text, args));
        public static void LogError(Exception exception) => Escrever(exception?.ToString());
        public static void LogError(string text, params object[] args) => Escrever(args.Length == 0 ? text : string.Format(text, args));
        public static void LogWarning(string text, params object[] args) => Escrever(args.Length == 0 ? text : string.Format(text, args));

        private static void Escrever(string linha)
        {
            string texto = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {linha}";
            Console.Error.WriteLine(texto);
            if (!string.IsNullOrEmpty(LogFile))
            {
                try
                {
                    File.AppendAllText(LogFile, texto + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}

namespace DevExpress.ExpressApp.Utils
{
    public class ImageInfo(string imageName)
    {
        public string ImageName { get; } = imageName;
        /// <summary>No image library ships here: every image is empty (a blank placeholder).</summary>
        public bool IsEmpty => true;
        public bool IsSvgImage => false;
        public byte[] ImageBytes => null;
        public Image Image => null;
        public DevExpress.Utils.Svg.SvgImage CreateSvgImage() => new();
    }

    public class ImageLoader
    {
        public static ImageLoader Instance { get; } = new();
        /// <summary>
        /// Returns a new ImageInfo for any name, known or not, so every image comes back empty. XAF
        /// instead looks the name up in its registered image sources.
        /// </summary>
        public ImageInfo GetImageInfo(string imageName) => new(imageName);
    }
}

namespace DevExpress.Persistent.Base
{
    public interface IFileData
    {
        string FileName { get; set; }
        int Size { get; }
        void LoadFromStream(string fileName, Stream stream);
        void SaveToStream(Stream stream);
        void Clear();
    }
}
