// Stand-in for DevExpress XPO (DevExpress.Xpo.DB): the data layer over an encrypted SQLite file (SQLite3 Multiple Ciphers) through Microsoft.Data.Sqlite,
// with XPO's table layout: a table per persistent class ([Persistent] name or class name), the key column (Oid), and in the
// root table of a hierarchy OptimisticLockField, GCRecord (deferred deletion) and ObjectType (a row of XPObjectType).
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using DevExpress.Xpo.Metadata;
using Microsoft.Data.Sqlite;

namespace DevExpress.Xpo.DB
{
    public enum AutoCreateOption { None, SchemaOnly, DatabaseAndSchema, SchemaAlreadyExists }

    public class SimpleDataLayer : IDataLayer
    {
        /// <summary>
        /// Takes this file's SqliteStore, unlike XPO's SimpleDataLayer, whose constructor takes an
        /// IDataStore; callers reach the SQLite connection through the Store property.
        /// </summary>
        public SimpleDataLayer(XPDictionary dictionary, SqliteStore store)
        {
            Dictionary = dictionary;
            Store = store;
        }

        public XPDictionary Dictionary { get; }
        public SqliteStore Store { get; }
        public void Dispose() => Store.Dispose();
    }

    /// <summary>One open SQLite connection and the schema of the persistent classes.</summary>
    public sealed class SqliteStore : IDisposable
    {
        private static bool iniciado;
        private readonly HashSet<string> tabelasConferidas = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, int> tiposObjeto = new();

        public SqliteStore(string connectionString, AutoCreateOption option)
        {
            if (!iniciado)
            {
                SQLitePCL.Batteries.Init();
                iniciado = true;
            }
            Option = option;
            Connection = new SqliteConnection(ToSqliteConnectionString(connectionString));
            Connection.Open();
        }

        public SqliteConnection Connection { get; }
        public AutoCreateOption Option { get; }
        public SqliteTransaction Transaction { get; set; }

        /// <summary>Turns the XPO connection string (XpoProvider=SQLite;Data Source=…;Password=…) into Microsoft.Data.Sqlite's.</summary>
        public static string ToSqliteConnectionString(string connectionString)
        {
            var entrada = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
            var saida = new SqliteConnectionStringBuilder();
            foreach (string chave in entrada.Keys)
            {
                string valor = Convert.ToString(entrada[chave], CultureInfo.InvariantCulture);
                switch (chave.ToLowerInvariant())
                {
                    case "xpoprovider":
                        break;
                    case "data source":
                        saida.DataSource = valor;
                        break;
                    case "password":
                        saida.Password = valor;
                        break;
                    case "pooling":
                        saida.Pooling = bool.Parse(valor);
                        break;
                    case "mode":
                        saida.Mode = (SqliteOpenMode)Enum.Parse(typeof(SqliteOpenMode), valor, true);
                        break;
                }
            }
            return saida.ToString();
        }

        public SqliteCommand Command(string sql, IEnumerable<object> parametros = null)
        {
            SqliteCommand cmd = Connection.CreateCommand();
            cmd.Transaction = Transaction;
            cmd.CommandText = sql;
            int i = 0;
            foreach (object valor in parametros ?? Enumerable.Empty<object>())
            {
                cmd.Parameters.AddWithValue("@p" + i++, ToDb(valor));
            }
            return cmd;
        }

        public int Execute(string sql, IEnumerable<object> parametros = null)
        {
            using SqliteCommand cmd = Command(sql, parametros);
            return cmd.ExecuteNonQuery();
        }

        public object Scalar(string sql, IEnumerable<object> parametros = null)
        {
            using SqliteCommand cmd = Command(sql, parametros);
            object valor = cmd.ExecuteScalar();
            return valor is DBNull ? null : valor;
        }

        public List<object[]> Query(string sql, IEnumerable<object> parametros = null)
        {
            using SqliteCommand cmd = Command(sql, parametros);
            using SqliteDataReader leitor = cmd.ExecuteReader();
            var linhas = new List<object[]>();
            while (leitor.Read())
            {
                object[] valores = new object[leitor.FieldCount];
                leitor.GetValues(valores);
                linhas.Add(valores.Select(v => v is DBNull ? null : v).ToArray());
            }
            return linhas;
        }

        public List<Dictionary<string, object>> Rows(string sql, IEnumerable<object> parametros = null)
        {
            using SqliteCommand cmd = Command(sql, parametros);
            using SqliteDataReader leitor = cmd.ExecuteReader();
            var linhas = new List<Dictionary<string, object>>();
            while (leitor.Read())
            {
                var linha = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < leitor.FieldCount; i++)
                {
                    linha[leitor.GetName(i)] = leitor.IsDBNull(i) ? null : leitor.GetValue(i);
                }
                linhas.Add(linha);
            }
            return linhas;
        }

        /// <summary>The value as SQLite keeps it: Guids as text, booleans as 0/1, dates as ISO text, enums as numbers.</summary>
        public static object ToDb(object valor) => valor switch
        {
            null => DBNull.Value,
            Guid g => g.ToString("D"),
            bool b => b ? 1 : 0,
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
            TimeSpan t => t.TotalSeconds,
            TimeOnly t => t.Ticks,
            Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture),
            decimal m => (double)m,
            char c => c.ToString(),
            XPBaseObject o => ToDb(o.ClassInfo.KeyProperty.GetValue(o)),
            _ => valor
        };

        public static object FromDb(object valor, Type tipo)
        {
            if (valor == null || valor is DBNull)
            {
                return tipo.IsValueType && Nullable.GetUnderlyingType(tipo) == null ? Activator.CreateInstance(tipo) : null;
            }
            Type t = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (t == typeof(Guid)) return valor is byte[] bytes ? new Guid(bytes) : Guid.Parse(valor.ToString());
            if (t == typeof(bool)) return Convert.ToInt64(valor, CultureInfo.InvariantCulture) != 0;
            if (t == typeof(DateTime)) return valor is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.None) : Convert.ToDateTime(valor, CultureInfo.InvariantCulture);
            if (t == typeof(TimeSpan)) return TimeSpan.FromSeconds(Convert.ToDouble(valor, CultureInfo.InvariantCulture));
            if (t == typeof(TimeOnly)) return new TimeOnly(Convert.ToInt64(valor, CultureInfo.InvariantCulture));
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(valor, CultureInfo.InvariantCulture));
            if (t == typeof(byte[])) return valor as byte[];
            if (t == typeof(char)) return valor.ToString().FirstOrDefault();
            if (t == typeof(string)) return valor.ToString();
            if (t == typeof(object)) return valor;
            return Convert.ChangeType(valor, t, CultureInfo.InvariantCulture);
        }

        private static string TipoColuna(Type tipo, int tamanho)
        {
            Type t = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (t == typeof(Guid)) return "char(36)";
            if (t == typeof(bool)) return "bit";
            if (t == typeof(DateTime)) return "datetime";
            if (t == typeof(string) || t == typeof(char) || t == typeof(Type)) return tamanho <= 0 ? "text" : $"nvarchar({tamanho})";
            if (t == typeof(byte[])) return "blob";
            if (t == typeof(double) || t == typeof(float) || t == typeof(TimeSpan)) return "double";
            if (t == typeof(decimal)) return "numeric";
            return "integer";
        }

        public int ObjectTypeId(Type tipo)
        {
            if (tiposObjeto.TryGetValue(tipo.FullName, out int id))
            {
                return id;
            }
            GarantirTiposObjeto();
            object existente = Scalar("SELECT [OID] FROM [XPObjectType] WHERE [TypeName] = @p0", [tipo.FullName]);
            if (existente == null)
            {
                Execute("INSERT INTO [XPObjectType] ([TypeName], [AssemblyName]) VALUES (@p0, @p1)", [tipo.FullName, tipo.Assembly.GetName().Name]);
                existente = Scalar("SELECT last_insert_rowid()");
            }
            id = Convert.ToInt32(existente, CultureInfo.InvariantCulture);
            tiposObjeto[tipo.FullName] = id;
            return id;
        }

        public string ObjectTypeName(int id)
        {
            string nome = tiposObjeto.FirstOrDefault(p => p.Value == id).Key;
            if (nome != null)
            {
                return nome;
            }
            nome = Scalar("SELECT [TypeName] FROM [XPObjectType] WHERE [OID] = @p0", [id]) as string;
            if (nome != null)
            {
                tiposObjeto[nome] = id;
            }
            return nome;
        }

        private void GarantirTiposObjeto()
        {
            if (tabelasConferidas.Add("XPObjectType"))
            {
                Execute("CREATE TABLE IF NOT EXISTS [XPObjectType] ([OID] integer PRIMARY KEY AUTOINCREMENT, [TypeName] nvarchar(254) UNIQUE, [AssemblyName] nvarchar(254))");
            }
        }

        public bool TableExists(string tabela) => Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0", [tabela]) is long n && n > 0;

        public HashSet<string> Columns(string tabela) => new(Query($"PRAGMA table_info([{tabela}])").Select(l => (string)l[1]), StringComparer.OrdinalIgnoreCase);

        /// <summary>Creates the tables and columns that the classes need and the file lacks (new tables, new columns).</summary>
        public void UpdateSchema(IEnumerable<XPClassInfo> classes)
        {
            GarantirTiposObjeto();
            foreach (TableLayout layout in TableLayout.For(classes))
            {
                if (!TableExists(layout.Name))
                {
                    var colunas = layout.Columns.Select(c => $"[{c.Name}] {c.SqlType}{(c.IsKey ? (c.SqlType == "integer" ? " PRIMARY KEY AUTOINCREMENT" : " PRIMARY KEY") : "")}");
                    Execute($"CREATE TABLE [{layout.Name}] ({string.Join(", ", colunas)})");
                    foreach (var indice in layout.Columns.Where(c => c.Indexed))
                    {
                        Execute($"CREATE INDEX IF NOT EXISTS [i{indice.Name}_{layout.Name}] ON [{layout.Name}] ([{indice.Name}])");
                    }
                }
                else
                {
                    HashSet<string> existentes = Columns(layout.Name);
                    foreach (var coluna in layout.Columns.Where(c => !existentes.Contains(c.Name)))
                    {
                        Execute($"ALTER TABLE [{layout.Name}] ADD COLUMN [{coluna.Name}] {coluna.SqlType}");
                    }
                }
            }
        }

        public static string SqlType(Type tipo, int tamanho) => TipoColuna(tipo, tamanho);

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public sealed class ColumnLayout(string name, string sqlType, bool isKey, bool indexed)
    {
        public string Name { get; } = name;
        public string SqlType { get; } = sqlType;
        public bool IsKey { get; } = isKey;
        public bool Indexed { get; } = indexed;
    }

    /// <summary>The columns of one table, gathered from the classes stored in it.</summary>
    public sealed class TableLayout(string name)
    {
        public string Name { get; } = name;
        public List<ColumnLayout> Columns { get; } = new();

        private void Add(ColumnLayout coluna)
        {
            if (!Columns.Any(c => string.Equals(c.Name, coluna.Name, StringComparison.OrdinalIgnoreCase)))
            {
                Columns.Add(coluna);
            }
        }

        private static IEnumerable<XPClassInfo> Cadeia(XPClassInfo classe)
        {
            for (XPClassInfo c = classe; c != null && c.IsPersistent; c = c.BaseClass)
            {
                yield return c;
            }
        }

        public static IEnumerable<TableLayout> For(IEnumerable<XPClassInfo> classes)
        {
            var tabelas = new Dictionary<string, TableLayout>(StringComparer.OrdinalIgnoreCase);
            TableLayout Tabela(string nome)
            {
                if (!tabelas.TryGetValue(nome, out TableLayout t))
                {
                    t = new TableLayout(nome);
                    tabelas[nome] = t;
                }
                return t;
            }
            foreach (XPClassInfo classe in classes.SelectMany(Cadeia).Distinct())
            {
                XPClassInfo dono = classe.TableMapType;
                TableLayout tabela = Tabela(dono.TableName);
                XPMemberInfo chave = classe.KeyProperty;
                tabela.Add(new ColumnLayout(chave.MappingField, SqliteStore.SqlType(chave.MemberType, 0), true, false));
                if (classe.IsRoot)
                {
                    if (classe.HasOptimisticLock)
                    {
                        tabela.Add(new ColumnLayout("OptimisticLockField", "integer", false, false));
                    }
                    if (classe.HasDeferredDeletion)
                    {
                        tabela.Add(new ColumnLayout("GCRecord", "integer", false, true));
                    }
                    tabela.Add(new ColumnLayout("ObjectType", "integer", false, true));
                }
                foreach (XPMemberInfo membro in classe.PersistentProperties.Cast<XPMemberInfo>().Where(m => !m.IsKey && m.GetMappingClass(classe) == dono))
                {
                    tabela.Add(new ColumnLayout(membro.MappingField, membro.ReferenceType != null
                        ? SqliteStore.SqlType(membro.ReferenceType.KeyProperty.MemberType, 0)
                        : SqliteStore.SqlType(membro.Converter?.StorageType ?? membro.MemberType, membro.MappingFieldSize), false, membro.ReferenceType != null));
                }
                foreach (XPMemberInfo lista in classe.OwnMembers.Where(m => m.IsManyToMany))
                {
                    IntermediateTable ligacao = IntermediateTable.For(lista);
                    TableLayout meio = Tabela(ligacao.Name);
                    meio.Add(new ColumnLayout("OID", "integer", true, false));
                    meio.Add(new ColumnLayout(ligacao.OwnerColumn, SqliteStore.SqlType(lista.Owner.KeyProperty.MemberType, 0), false, true));
                    meio.Add(new ColumnLayout(ligacao.ElementColumn, SqliteStore.SqlType(lista.CollectionElementType.KeyProperty.MemberType, 0), false, true));
                    meio.Add(new ColumnLayout("OptimisticLockField", "integer", false, false));
                }
            }
            return tabelas.Values;
        }
    }

    /// <summary>The link table of a many-to-many association, named as XPO names it: each column is the collection property whose elements it holds.</summary>
    public sealed class IntermediateTable(string name, string ownerColumn, string elementColumn)
    {
        public string Name { get; } = name;
        /// <summary>The column that holds the key of the list's owner.</summary>
        public string OwnerColumn { get; } = ownerColumn;
        /// <summary>The column that holds the key of the list's element.</summary>
        public string ElementColumn { get; } = elementColumn;

        public static IntermediateTable For(XPMemberInfo lista)
        {
            XPMemberInfo outro = lista.GetAssociatedMember();
            string a = lista.CollectionElementType.ClassType.Name + lista.Name;
            string b = outro.CollectionElementType.ClassType.Name + outro.Name;
            string nome = string.CompareOrdinal(a, b) > 0 ? $"{a}_{b}" : $"{b}_{a}";
            return new IntermediateTable(nome, outro.Name, lista.Name);
        }
    }
}
