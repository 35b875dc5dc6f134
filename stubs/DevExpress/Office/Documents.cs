// Stand-in for DevExpress.Persistent.Base.ReportsV2, which the project only imports. The Office, Reports, Pdf,
// Scheduler, Charts, Spell Checker, Mail and bar code types are in the other files of this folder.
namespace DevExpress.Persistent.Base.ReportsV2 { internal static class NamespaceMarker { } }
