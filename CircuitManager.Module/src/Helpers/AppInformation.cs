/*
 * Process-wide static state: the current circuit's name and id, a first-access flag, and the fixed
 * version string.
 */
namespace CircuitManager.Module.Helpers
{
    using System;

    public static class AppInformation
    {
        public static string CircuitoName { get; set; }
        public static Guid CircuitoId { get; set; }
        public static bool FirstAccess { get; set; }

        public const string CurrentVersion = "26.2.10";
    }
}
