// Stand-in for DevExpress XAF (notifications, security strategy, general interfaces): the members the project's callers use.
namespace DevExpress.ExpressApp.SystemModule.Notifications
{
    public class PostponeTime(string id, TimeSpan? remindIn, string caption)
    {
        public string Id { get; } = id;
        public TimeSpan? RemindIn { get; } = remindIn;
        public string Caption { get; } = caption;
        public override string ToString() => Caption;

        public static IList<PostponeTime> CreateDefaultPostponeTimesList() => new List<PostponeTime>
        {
            new("FiveMinutes", TimeSpan.FromMinutes(5), "5 minutes"),
            new("TenMinutes", TimeSpan.FromMinutes(10), "10 minutes"),
            new("FifteenMinutes", TimeSpan.FromMinutes(15), "15 minutes"),
            new("ThirtyMinutes", TimeSpan.FromMinutes(30), "30 minutes"),
            new("OneHour", TimeSpan.FromHours(1), "1 hour"),
            new("OneDay", TimeSpan.FromDays(1), "1 day"),
        };

        public static void SortPostponeTimesList(IList<PostponeTime> list)
        {
            var ordenados = list.OrderBy(p => p.RemindIn ?? TimeSpan.MinValue).ToList();
            list.Clear();
            foreach (PostponeTime p in ordenados)
            {
                list.Add(p);
            }
        }
    }

    public class CustomizeNotificationsPostponeTimeListEventArgs(IList<PostponeTime> postponeTimesList) : EventArgs
    {
        public IList<PostponeTime> PostponeTimesList { get; } = postponeTimesList;
    }
}

namespace DevExpress.ExpressApp.Data
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class KeyAttribute : Attribute { }
}

namespace DevExpress.ExpressApp.Security.Strategy { internal static class NamespaceMarker { } }
namespace DevExpress.Persistent.Base.Security { internal static class NamespaceMarker { } }

namespace DevExpress.Persistent.Base
{
    public enum ImageEditorMode { PictureEdit, DropDownPictureEdit, PopupPictureEdit }
}
