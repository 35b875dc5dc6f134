// Stand-in for DevExpress XAF (DevExpress.Persistent.Base): UI and model attributes, written from the project's callers.
namespace DevExpress.Persistent.Base
{
    /// <summary>
    /// Declares attribute classes for classes, interfaces, properties, fields and methods, plus the
    /// enums and editor-name constants they take. Each attribute only keeps its constructor
    /// arguments, or values set afterwards, in properties and has no other behavior. The
    /// parameterless constructors stand for the usual case: NavigationItem, VisibleInReports,
    /// VisibleInDashboards and ImmediatePostData pass true, and HideInUI passes All. The HideInUI
    /// values are bit flags: ListView is 1|2|4 = 7, DetailView is 8|16|32 = 56, and All is 7|56|64
    /// = 127.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class DefaultClassOptionsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class NavigationItemAttribute : Attribute
    {
        public NavigationItemAttribute() : this(true) { }
        public NavigationItemAttribute(bool isNavigationItem) { IsNavigationItem = isNavigationItem; }
        public NavigationItemAttribute(string group) { IsNavigationItem = true; GroupName = group; }
        public bool IsNavigationItem { get; }
        public string GroupName { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ImageNameAttribute(string imageName) : Attribute
    {
        public string ImageName { get; } = imageName;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VisibleInListViewAttribute(bool visible) : Attribute
    {
        public bool Value { get; } = visible;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VisibleInDetailViewAttribute(bool visible) : Attribute
    {
        public bool Value { get; } = visible;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VisibleInLookupListViewAttribute(bool visible) : Attribute
    {
        public bool Value { get; } = visible;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VisibleInReportsAttribute(bool visible) : Attribute
    {
        public VisibleInReportsAttribute() : this(true) { }
        public bool Value { get; } = visible;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VisibleInDashboardsAttribute(bool visible) : Attribute
    {
        public VisibleInDashboardsAttribute() : this(true) { }
        public bool Value { get; } = visible;
    }

    [Flags]
    public enum HideInUI
    {
        None = 0, ListViewColumn = 1, ListViewCustomizationForm = 2, ListViewFilter = 4, DetailViewEditor = 8, DetailViewCustomizationForm = 16,
        DetailViewFilter = 32, LookupListViewColumn = 64, ListView = ListViewColumn | ListViewCustomizationForm | ListViewFilter,
        DetailView = DetailViewEditor | DetailViewCustomizationForm | DetailViewFilter, All = ListView | DetailView | LookupListViewColumn
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class HideInUIAttribute(HideInUI flags) : Attribute
    {
        public HideInUIAttribute() : this(HideInUI.All) { }
        public HideInUI Flags { get; } = flags;
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ToolTipAttribute(string toolTip) : Attribute
    {
        public string ToolTip { get; } = toolTip;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DataSourceCriteriaAttribute(string dataSourceCriteria) : Attribute
    {
        public string DataSourceCriteria { get; } = dataSourceCriteria;
    }

    public enum DataSourcePropertyIsNullMode { SelectNothing, SelectAll, CustomCriteria }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DataSourcePropertyAttribute(string dataSourceProperty) : Attribute
    {
        public DataSourcePropertyAttribute(string dataSourceProperty, DataSourcePropertyIsNullMode mode) : this(dataSourceProperty) { DataSourcePropertyIsNullMode = mode; }
        public DataSourcePropertyAttribute(string dataSourceProperty, DataSourcePropertyIsNullMode mode, string criteria) : this(dataSourceProperty, mode) { DataSourcePropertyIsNullCriteria = criteria; }
        public string DataSourceProperty { get; } = dataSourceProperty;
        public DataSourcePropertyIsNullMode DataSourcePropertyIsNullMode { get; }
        public string DataSourcePropertyIsNullCriteria { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ImmediatePostDataAttribute : Attribute
    {
        public ImmediatePostDataAttribute() : this(true) { }
        public ImmediatePostDataAttribute(bool value) { Value = value; }
        public bool Value { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public sealed class EditorAliasAttribute(string alias) : Attribute
    {
        public string Alias { get; } = alias;
    }

    public static class EditorAliases
    {
        public const string RichTextPropertyEditor = "RichTextPropertyEditor";
        public const string HtmlPropertyEditor = "HtmlPropertyEditor";
        public const string StringPropertyEditor = "StringPropertyEditor";
        public const string ImagePropertyEditor = "ImagePropertyEditor";
        public const string ColorPropertyEditor = "ColorPropertyEditor";
    }

    public enum FileTypeFilterPosition { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FileTypeFilterAttribute(string filterID, int index, params string[] extensions) : Attribute
    {
        public string FilterID { get; } = filterID;
        public int Index { get; } = index;
        public string[] Extensions { get; } = extensions;
    }

    public enum ExpandObjectMembers { Always, InDetailView, InListView, Never }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ExpandObjectMembersAttribute(ExpandObjectMembers expandingMode) : Attribute
    {
        public ExpandObjectMembers ExpandingMode { get; } = expandingMode;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FileAttachmentAttribute(string fileDataPropertyName) : Attribute
    {
        public string FileDataPropertyName { get; } = fileDataPropertyName;
    }

    public enum ImageSizeMode { Normal, StretchImage, AutoSize, CenterImage, Zoom }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ImageEditorAttribute : Attribute
    {
        public ImageEditorAttribute() { }
        public ImageEditorAttribute(int listViewImageEditorCustomHeight) { ListViewImageEditorCustomHeight = listViewImageEditorCustomHeight; }
        public int ListViewImageEditorCustomHeight { get; set; }
        public int DetailViewImageEditorFixedHeight { get; set; }
        public int DetailViewImageEditorFixedWidth { get; set; }
        public ImageSizeMode ImageSizeMode { get; set; }
        public ImageEditorMode ListViewImageEditorMode { get; set; }
        public ImageEditorMode DetailViewImageEditorMode { get; set; }
    }

    public class ObjectValidatorLargeNonDelayedMember { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ObjectValidatorIgnoreIssueAttribute(params Type[] issueTypes) : Attribute
    {
        public Type[] IssueTypes { get; } = issueTypes;
    }

    public enum SearchMemberMode { Unknown, Include, Exclude }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SearchMemberOptionsAttribute(SearchMemberMode mode) : Attribute
    {
        public SearchMemberMode Mode { get; } = mode;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : Attribute
    {
        public string Caption { get; set; }
        public string ToolTip { get; set; }
        public string ImageName { get; set; }
        public string ConfirmationMessage { get; set; }
        public string TargetObjectsCriteria { get; set; }
        public bool AutoCommit { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreatableItemAttribute(bool isCreatableItem) : Attribute
    {
        public bool IsCreatableItem { get; } = isCreatableItem;
    }
}
