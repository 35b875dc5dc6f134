// Stand-in for DevExpress XAF (DevExpress.ExpressApp.Updating): the database updater that XAF runs on start. It keeps each
// module's version in the ModuleInfo table and, when the database is new or a stored version is older than its module,
// runs the modules' updaters around the schema update, as XAF does.
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Updating
{
    [Persistent("ModuleInfo")]
    public class ModuleInfo : XPObject
    {
        private string version;
        private string name;
        private string assemblyFileName;
        private bool isMain;

        public ModuleInfo(Session session) : base(session) { }

        public string Version { get => version; set => SetPropertyValue(nameof(Version), ref version, value); }
        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        public string AssemblyFileName { get => assemblyFileName; set => SetPropertyValue(nameof(AssemblyFileName), ref assemblyFileName, value); }
        public bool IsMain { get => isMain; set => SetPropertyValue(nameof(IsMain), ref isMain, value); }
    }

    public class DatabaseUpdater(Func<IObjectSpace> createObjectSpace, IEnumerable<ModuleBase> modules)
    {
        private readonly List<ModuleBase> modulos = modules.ToList();

        private static Version VersaoDe(ModuleBase modulo) => modulo.GetType().Assembly.GetName().Version;

        /// <summary>The version each module finds in the database (null when the database does not know it yet).</summary>
        public Dictionary<ModuleBase, Version> StoredVersions()
        {
            using IObjectSpace os = createObjectSpace();
            var guardados = os.GetObjects<ModuleInfo>();
            return modulos.ToDictionary(m => m, m =>
            {
                string texto = guardados.FirstOrDefault(i => i.Name == m.GetType().Name)?.Version;
                return texto == null ? null : new Version(texto);
            });
        }

        /// <summary>
        /// A stored version newer than its module's does not count here and raises nothing; XAF's
        /// compatibility check reports a database that is newer than the application as an error.
        /// </summary>
        public bool IsUpdateNeeded() => StoredVersions().Any(p => p.Value == null || p.Value < VersaoDe(p.Key));

        public void Update()
        {
            Dictionary<ModuleBase, Version> guardadas = StoredVersions();
            if (!guardadas.Any(p => p.Value == null || p.Value < VersaoDe(p.Key)))
            {
                return;
            }
            DevExpress.Xpo.Metadata.XPDictionary.Default.CollectClassInfos(modulos.Select(m => m.GetType().Assembly).Distinct().ToArray());
            DevExpress.Xpo.Metadata.XPDictionary.Default.CollectClassInfos(modulos.SelectMany(m => m.AdditionalExportedTypes).Append(typeof(ModuleInfo)).ToArray());
            using IObjectSpace os = createObjectSpace();
            var atualizadores = modulos.SelectMany(m => m.GetModuleUpdaters(os, guardadas[m] ?? new Version(0, 0, 0, 0))).ToList();
            foreach (ModuleUpdater u in atualizadores)
            {
                u.UpdateDatabaseBeforeUpdateSchema();
            }
            if (os is XPObjectSpace xp)
            {
                xp.Session.UpdateSchema();
            }
            foreach (ModuleUpdater u in atualizadores)
            {
                u.UpdateDatabaseAfterUpdateSchema();
            }
            os.CommitChanges();
            var infos = os.GetObjects<ModuleInfo>();
            foreach (ModuleBase modulo in modulos)
            {
                ModuleInfo info = infos.FirstOrDefault(i => i.Name == modulo.GetType().Name) ?? os.CreateObject<ModuleInfo>();
                info.Name = modulo.GetType().Name;
                info.Version = VersaoDe(modulo).ToString();
                info.AssemblyFileName = Path.GetFileName(modulo.GetType().Assembly.Location);
                info.IsMain = modulo == modulos.Last();
            }
            os.CommitChanges();
        }
    }
}
