// Stand-in for DevExpress XPO (DevExpress.Xpo): how a session loads and writes objects through its data layer.
// Objects of a class are read with their whole hierarchy's rows, kept once per key in the session (identity map),
// filtered and sorted in memory by the criteria evaluator; a commit runs the lifecycle hooks and writes the rows.
using System.Collections;
using System.Globalization;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public static class XpoDefault
    {
        public static IDataLayer DataLayer { get; set; }
        public static string ConnectionString { get; set; }

        public static IDataLayer GetDataLayer(string connectionString, AutoCreateOption autoCreateOption) =>
            GetDataLayer(connectionString, XPDictionary.Default, autoCreateOption, out _);

        /// <summary>
        /// Always builds a SimpleDataLayer over SQLite, whatever the connection string names,
        /// unlike XPO, which picks the connection provider from the provider named in the
        /// connection string.
        /// </summary>
        public static IDataLayer GetDataLayer(string connectionString, XPDictionary dictionary, AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect)
        {
            var camada = new SimpleDataLayer(dictionary, new SqliteStore(connectionString, autoCreateOption));
            objectsToDisposeOnDisconnect = [camada];
            return camada;
        }
    }

    public partial class Session
    {
        private readonly Dictionary<string, object> identidade = new();

        internal SqliteStore Store => (DataLayer as SimpleDataLayer)?.Store ?? throw new InvalidOperationException("The session has no data layer.");

        private static string Chave(XPClassInfo classe, object key) => classe.RootClass.FullName + "|" + Convert.ToString(SqliteStore.ToDb(key), CultureInfo.InvariantCulture);

        /// <summary>Creates the tables and columns that the dictionary's classes need.</summary>
        public void UpdateSchema(params XPClassInfo[] classes) => Store.UpdateSchema(classes.Length > 0 ? classes : Dictionary.Classes.Cast<XPClassInfo>());

        /// <summary>
        /// Unlike XPO, which turns criteria and sorting into SQL, this stub reads every row of the
        /// class's hierarchy and filters and sorts the live objects in memory with the criteria
        /// evaluator. It ignores selectDeleted and force, so rows whose GCRecord is set never show
        /// even when deleted objects are asked for, and objects marked deleted in this session are
        /// always left out.
        /// </summary>
        public ICollection GetObjects(XPClassInfo classInfo, CriteriaOperator criteria, SortingCollection sorting, int topSelectedRecords, bool selectDeleted, bool force)
        {
            IEnumerable<object> objetos = Carregar(classInfo, null).Where(o => !excluidos.Contains(o));
            if (!ReferenceEquals(criteria, null))
            {
                objetos = objetos.Where(o => CriteriaEvaluator.Verdadeiro(criteria.Evaluate(o)));
            }
            if (sorting != null && sorting.Count > 0)
            {
                IOrderedEnumerable<object> ordenados = null;
                foreach (SortProperty ordem in sorting)
                {
                    CriteriaOperator expressao = CriteriaOperator.Parse(ordem.PropertyName);
                    Func<object, object> chave = o => expressao.Evaluate(o);
                    var comparador = Comparer<object>.Create(CriteriaEvaluator.Comparar);
                    ordenados = ordenados == null
                        ? (ordem.Direction == SortingDirection.Ascending ? objetos.OrderBy(chave, comparador) : objetos.OrderByDescending(chave, comparador))
                        : (ordem.Direction == SortingDirection.Ascending ? ordenados.ThenBy(chave, comparador) : ordenados.ThenByDescending(chave, comparador));
                }
                objetos = ordenados;
            }
            if (topSelectedRecords > 0)
            {
                objetos = objetos.Take(topSelectedRecords);
            }
            return objetos.ToList();
        }

        public object GetObjectByKey(Type classType, object id)
        {
            if (id == null)
            {
                return null;
            }
            XPClassInfo classe = GetClassInfo(classType);
            object chave = SqliteStore.FromDb(SqliteStore.ToDb(id), classe.KeyProperty.MemberType);
            if (identidade.TryGetValue(Chave(classe, chave), out object existente))
            {
                return classType.IsInstanceOfType(existente) ? existente : null;
            }
            return Carregar(classe, chave).FirstOrDefault();
        }

        /// <summary>Reads the rows of a class (or the one row with the key) and returns its live objects.</summary>
        private List<object> Carregar(XPClassInfo classe, object chave)
        {
            bool reler = relendo;
            relendo = false;
            var resultado = new List<object>();
            if (!classe.IsPersistent)
            {
                return resultado;
            }
            XPClassInfo raiz = classe.RootClass;
            SqliteStore store = Store;
            string tabelaRaiz = raiz.TableMapType.TableName;
            if (!store.TableExists(tabelaRaiz))
            {
                return resultado;
            }
            string coluna = raiz.KeyProperty.MappingField;
            var filtros = new List<string>();
            var parametros = new List<object>();
            if (chave != null)
            {
                filtros.Add($"[{coluna}] = @p0");
                parametros.Add(chave);
            }
            if (raiz.HasDeferredDeletion)
            {
                filtros.Add("[GCRecord] IS NULL");
            }
            string sql = $"SELECT * FROM [{tabelaRaiz}]" + (filtros.Count > 0 ? " WHERE " + string.Join(" AND ", filtros) : "");
            List<Dictionary<string, object>> linhas = store.Rows(sql, parametros);
            var tabelas = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
            bool antes = IsObjectsLoading;
            IsObjectsLoading = true;
            var carregados = new List<(XPBaseObject Objeto, XPClassInfo Classe, Dictionary<string, object> Linha)>();
            try
            {
                foreach (var linha in linhas)
                {
                    XPClassInfo real = raiz;
                    if (linha.TryGetValue("ObjectType", out object tipoId) && tipoId != null)
                    {
                        Type tipo = DevExpress.Persistent.Base.ReflectionHelper.FindType(store.ObjectTypeName(Convert.ToInt32(tipoId, CultureInfo.InvariantCulture)));
                        if (tipo != null)
                        {
                            real = Dictionary.GetClassInfo(tipo);
                        }
                    }
                    if (!classe.ClassType.IsAssignableFrom(real.ClassType))
                    {
                        continue;
                    }
                    object valorChave = SqliteStore.FromDb(linha[coluna], raiz.KeyProperty.MemberType);
                    string id = Chave(raiz, valorChave);
                    // Read again (Reler), or changed by another session while this one has no changes (XPO's default
                    // optimistic-locking read behaviour), a live object is filled anew from its row.
                    if (identidade.TryGetValue(id, out object vivo) && !reler && !(vivo is XPBaseObject v && novos.Count + alterados.Count + excluidos.Count == 0
                        && linha.TryGetValue("OptimisticLockField", out object trava) && trava != null && Convert.ToInt32(trava, CultureInfo.InvariantCulture) != v.TravaOtimista))
                    {
                        resultado.Add(vivo);
                        continue;
                    }
                    var obj = vivo as XPBaseObject ?? (XPBaseObject)Activator.CreateInstance(real.ClassType, this);
                    obj.IniciarCarregado(this);
                    identidade[id] = obj;
                    var completa = new Dictionary<string, object>(linha, StringComparer.OrdinalIgnoreCase);
                    foreach (XPClassInfo nivel in Cadeia(real).Where(c => c.TableMapType.TableName != tabelaRaiz).Select(c => c.TableMapType).Distinct())
                    {
                        if (!tabelas.TryGetValue(nivel.TableName, out var porChave))
                        {
                            porChave = store.TableExists(nivel.TableName)
                                ? store.Rows($"SELECT * FROM [{nivel.TableName}]").GroupBy(l => Convert.ToString(l[nivel.KeyProperty.MappingField], CultureInfo.InvariantCulture)).ToDictionary(g => g.Key, g => g.First())
                                : new Dictionary<string, Dictionary<string, object>>();
                            tabelas[nivel.TableName] = porChave;
                        }
                        if (porChave.TryGetValue(Convert.ToString(linha[coluna], CultureInfo.InvariantCulture), out var extra))
                        {
                            foreach (var par in extra)
                            {
                                completa[par.Key] = par.Value;
                            }
                        }
                    }
                    carregados.Add((obj, real, completa));
                    resultado.Add(obj);
                }
                foreach (var (objeto, real, linha) in carregados)
                {
                    Preencher(objeto, real, linha);
                }
                foreach (var (objeto, _, _) in carregados)
                {
                    ((IXPObject)objeto).OnLoaded();
                    objeto.IsLoading = false;
                }
            }
            finally
            {
                IsObjectsLoading = antes;
            }
            return resultado;
        }

        private static IEnumerable<XPClassInfo> Cadeia(XPClassInfo classe)
        {
            for (XPClassInfo c = classe; c != null && c.IsPersistent; c = c.BaseClass)
            {
                yield return c;
            }
        }

        private void Preencher(XPBaseObject obj, XPClassInfo classe, Dictionary<string, object> linha)
        {
            obj.IsLoading = true;
            foreach (XPMemberInfo membro in classe.PersistentProperties.Cast<XPMemberInfo>())
            {
                if (!linha.TryGetValue(membro.MappingField, out object bruto))
                {
                    continue;
                }
                object valor;
                if (membro.ReferenceType != null)
                {
                    valor = bruto == null ? null : GetObjectByKey(membro.ReferenceType.ClassType, bruto);
                }
                else if (membro.Converter is ValueConverter conversor)
                {
                    valor = conversor.ConvertFromStorageType(bruto == null ? null : SqliteStore.FromDb(bruto, conversor.StorageType));
                }
                else
                {
                    valor = SqliteStore.FromDb(bruto, membro.MemberType);
                }
                membro.SetValue(obj, valor);
            }
            if (linha.TryGetValue("OptimisticLockField", out object trava))
            {
                obj.TravaOtimista = trava == null ? 0 : Convert.ToInt32(trava, CultureInfo.InvariantCulture);
            }
        }

        public void Reload(object theObject)
        {
            if (theObject is not XPBaseObject obj || novos.Contains(obj))
            {
                return;
            }
            XPClassInfo classe = obj.ClassInfo;
            object chave = classe.KeyProperty.GetValue(obj);
            identidade.Remove(Chave(classe, chave));
            var novo = Carregar(classe, chave).FirstOrDefault() as XPBaseObject;
            identidade[Chave(classe, chave)] = obj;
            if (novo != null)
            {
                bool antes = IsObjectsLoading;
                IsObjectsLoading = true;
                obj.IsLoading = true;
                foreach (XPMemberInfo membro in classe.PersistentProperties.Cast<XPMemberInfo>())
                {
                    membro.SetValue(obj, membro.GetValue(novo));
                }
                obj.IsLoading = false;
                IsObjectsLoading = antes;
            }
            obj.Colecoes.Clear();
            alterados.Remove(obj);
        }

        private bool relendo;

        /// <summary>Reads every object the session holds again from the database, as XPO's reload: what other sessions
        /// saved shows, the loaded lists are read anew, and an object whose row is gone leaves the session.</summary>
        internal void Reler()
        {
            var vivos = identidade.ToList();
            var relidos = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (XPClassInfo raiz in vivos.Select(p => ((XPBaseObject)p.Value).ClassInfo.RootClass).Distinct().ToList())
            {
                relendo = true;
                relidos.UnionWith(Carregar(raiz, null));
            }
            foreach (var par in vivos)
            {
                ((XPBaseObject)par.Value).Colecoes.Clear();
                if (!relidos.Contains(par.Value))
                {
                    identidade.Remove(par.Key);
                }
            }
        }

        /// <summary>The objects of a one-to-many list (those whose reference points at the owner) or of a many-to-many list (through the link table).</summary>
        internal IEnumerable ListaDe(XPMemberInfo lista, object dono)
        {
            XPMemberInfo outro = lista.GetAssociatedMember();
            if (outro == null)
            {
                return Array.Empty<object>();
            }
            if (!outro.IsCollection)
            {
                return Carregar(lista.CollectionElementType, null).Where(o => ReferenceEquals(outro.GetValue(o), dono) && !excluidos.Contains(o)).ToList();
            }
            IntermediateTable ligacao = IntermediateTable.For(lista);
            if (!Store.TableExists(ligacao.Name))
            {
                return Array.Empty<object>();
            }
            object chave = lista.Owner.KeyProperty.GetValue(dono);
            return Store.Query($"SELECT [{ligacao.ElementColumn}] FROM [{ligacao.Name}] WHERE [{ligacao.OwnerColumn}] = @p0", [chave])
                .Select(l => GetObjectByKey(lista.CollectionElementType.ClassType, l[0]))
                .Where(o => o != null && !excluidos.Contains(o)).Distinct().ToList();
        }

        /// <summary>Marks an object deleted, deleting its aggregated parts and clearing the references to it of its lists.</summary>
        private void MarcarExclusao(object theObject)
        {
            if (theObject is not XPBaseObject obj || !excluidos.Add(obj))
            {
                return;
            }
            ((IXPObject)obj).OnDeleting();
            foreach (XPMemberInfo lista in obj.ClassInfo.Members.Where(m => m.IsAssociationList).ToList())
            {
                var itens = ((IEnumerable)lista.GetValue(obj)).Cast<object>().ToList();
                if (lista.IsAggregated)
                {
                    itens.ForEach(MarcarExclusao);
                }
                else if (lista.IsManyToMany)
                {
                    var colecao = (IList)lista.GetValue(obj);
                    itens.ForEach(colecao.Remove);
                }
                else
                {
                    XPMemberInfo referencia = lista.GetAssociatedMember();
                    foreach (object item in itens.Where(i => !excluidos.Contains(i)))
                    {
                        referencia?.SetValue(item, null);
                    }
                }
            }
            foreach (XPMemberInfo parte in obj.ClassInfo.Members.Where(m => m.ReferenceType != null && m.IsAggregated && m.IsPersistent).ToList())
            {
                MarcarExclusao(parte.GetValue(obj));
            }
            obj.IsDeleted = true;
            novos.Remove(obj);
            alterados.Remove(obj);
        }

        /// <summary>Runs OnSaving on what is to be saved (and on what that creates), then writes the rows in one transaction.</summary>
        private void Gravar(IList<object> salvar, IList<object> excluir)
        {
            SqliteStore store = Store;
            var processados = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var fila = salvar.Where(o => !excluidos.Contains(o)).ToList();
            IsObjectsSaving = true;
            try
            {
                while (fila.Count > 0)
                {
                    foreach (object obj in fila)
                    {
                        processados.Add(obj);
                        if (obj is XPBaseObject xp)
                        {
                            xp.IsSaving = true;
                            ((IXPObject)xp).OnSaving();
                            xp.IsSaving = false;
                        }
                    }
                    fila = novos.Concat(alterados).Where(o => !processados.Contains(o) && !excluidos.Contains(o)).ToList();
                }
                var gravar = processados.Where(o => !excluidos.Contains(o)).OfType<XPBaseObject>().ToList();
                var apagar = excluir.Concat(excluidos).Distinct(ReferenceEqualityComparer.Instance).OfType<XPBaseObject>().ToList();
                store.UpdateSchema(gravar.Concat(apagar).Select(o => o.ClassInfo).Distinct());
                store.Transaction = store.Connection.BeginTransaction();
                try
                {
                    foreach (XPBaseObject obj in gravar)
                    {
                        GravarLinhas(store, obj);
                    }
                    foreach (XPBaseObject obj in gravar)
                    {
                        GravarListas(store, obj);
                    }
                    foreach (XPBaseObject obj in apagar.Where(o => !novos.Contains(o) || !processados.Contains(o)))
                    {
                        ApagarLinhas(store, obj);
                    }
                    store.Transaction.Commit();
                }
                catch
                {
                    store.Transaction.Rollback();
                    throw;
                }
                finally
                {
                    store.Transaction.Dispose();
                    store.Transaction = null;
                }
                foreach (XPBaseObject obj in gravar)
                {
                    novos.Remove(obj);
                    alterados.Remove(obj);
                    foreach (XPCollection colecao in obj.Colecoes.Values)
                    {
                        colecao.Ligados.Clear();
                        colecao.Desligados.Clear();
                    }
                    identidade[Chave(obj.ClassInfo, obj.ClassInfo.KeyProperty.GetValue(obj))] = obj;
                }
                foreach (XPBaseObject obj in apagar)
                {
                    excluidos.Remove(obj);
                    identidade.Remove(Chave(obj.ClassInfo, obj.ClassInfo.KeyProperty.GetValue(obj)));
                    ((IXPObject)obj).OnDeleted();
                }
                foreach (XPBaseObject obj in gravar)
                {
                    ((IXPObject)obj).OnSaved();
                }
            }
            finally
            {
                IsObjectsSaving = false;
            }
        }

        private void GravarLinhas(SqliteStore store, XPBaseObject obj)
        {
            XPClassInfo real = obj.ClassInfo;
            XPClassInfo raiz = real.RootClass;
            XPMemberInfo chaveMembro = raiz.KeyProperty;
            object chave = chaveMembro.GetValue(obj);
            bool autoNumero = chaveMembro.IsAutoGenerate && chaveMembro.MemberType != typeof(Guid);
            bool existe = !novos.Contains(obj) || (!autoNumero && store.Scalar($"SELECT COUNT(*) FROM [{raiz.TableMapType.TableName}] WHERE [{chaveMembro.MappingField}] = @p0", [chave]) is long n && n > 0);
            var niveis = Cadeia(real).Select(c => c.TableMapType).Distinct().Reverse().ToList();
            foreach (XPClassInfo nivel in niveis)
            {
                var colunas = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (XPMemberInfo membro in real.PersistentProperties.Cast<XPMemberInfo>().Where(m => !m.IsKey && m.GetMappingClass(real) == nivel))
                {
                    object valor = membro.GetValue(obj);
                    if (membro.Converter is ValueConverter conversor)
                    {
                        valor = conversor.ConvertToStorageType(valor);
                    }
                    colunas[membro.MappingField] = valor;
                }
                if (nivel == raiz.TableMapType)
                {
                    if (raiz.HasOptimisticLock)
                    {
                        obj.TravaOtimista = existe ? obj.TravaOtimista + 1 : 0;
                        colunas["OptimisticLockField"] = obj.TravaOtimista;
                    }
                    colunas["ObjectType"] = store.ObjectTypeId(real.ClassType);
                }
                string tabela = nivel.TableName;
                string colunaChave = nivel.KeyProperty.MappingField;
                bool linhaExiste = existe && store.Scalar($"SELECT COUNT(*) FROM [{tabela}] WHERE [{colunaChave}] = @p0", [chave]) is long m && m > 0;
                var nomes = colunas.Keys.ToList();
                var valores = nomes.Select(k => colunas[k]).ToList();
                if (linhaExiste)
                {
                    if (nomes.Count > 0)
                    {
                        valores.Add(chave);
                        store.Execute($"UPDATE [{tabela}] SET {string.Join(", ", nomes.Select((c, i) => $"[{c}] = @p{i}"))} WHERE [{colunaChave}] = @p{nomes.Count}", valores);
                    }
                }
                else if (autoNumero && nivel == raiz.TableMapType)
                {
                    store.Execute($"INSERT INTO [{tabela}] ({string.Join(", ", nomes.Select(c => $"[{c}]"))}) VALUES ({string.Join(", ", nomes.Select((c, i) => $"@p{i}"))})", valores);
                    chave = SqliteStore.FromDb(store.Scalar("SELECT last_insert_rowid()"), chaveMembro.MemberType);
                    chaveMembro.SetValue(obj, chave);
                }
                else
                {
                    nomes.Insert(0, colunaChave);
                    valores.Insert(0, chave);
                    store.Execute($"INSERT INTO [{tabela}] ({string.Join(", ", nomes.Select(c => $"[{c}]"))}) VALUES ({string.Join(", ", nomes.Select((c, i) => $"@p{i}"))})", valores);
                }
            }
        }

        /// <summary>Writes the link rows that the many-to-many lists gained or lost in memory, leaving the others as they are.</summary>
        private void GravarListas(SqliteStore store, XPBaseObject obj)
        {
            foreach (XPMemberInfo lista in obj.ClassInfo.Members.Where(m => m.IsManyToMany))
            {
                if (obj.ColecaoSeCarregada(lista.Name) is not XPCollection colecao)
                {
                    continue;
                }
                IntermediateTable ligacao = IntermediateTable.For(lista);
                object chave = obj.ClassInfo.KeyProperty.GetValue(obj);
                foreach (object item in colecao.Ligados.Concat(colecao.Desligados))
                {
                    object outra = ((XPBaseObject)item).ClassInfo.KeyProperty.GetValue(item);
                    store.Execute($"DELETE FROM [{ligacao.Name}] WHERE [{ligacao.OwnerColumn}] = @p0 AND [{ligacao.ElementColumn}] = @p1", [chave, outra]);
                    if (colecao.Ligados.Contains(item) && !excluidos.Contains(item))
                    {
                        store.Execute($"INSERT INTO [{ligacao.Name}] ([{ligacao.OwnerColumn}], [{ligacao.ElementColumn}], [OptimisticLockField]) VALUES (@p0, @p1, 0)", [chave, outra]);
                    }
                }
            }
        }

        private void ApagarLinhas(SqliteStore store, XPBaseObject obj)
        {
            XPClassInfo real = obj.ClassInfo;
            XPClassInfo raiz = real.RootClass;
            object chave = raiz.KeyProperty.GetValue(obj);
            foreach (XPMemberInfo lista in real.Members.Where(m => m.IsManyToMany))
            {
                IntermediateTable ligacao = IntermediateTable.For(lista);
                if (store.TableExists(ligacao.Name))
                {
                    store.Execute($"DELETE FROM [{ligacao.Name}] WHERE [{ligacao.OwnerColumn}] = @p0", [chave]);
                }
            }
            if (raiz.HasDeferredDeletion)
            {
                store.Execute($"UPDATE [{raiz.TableMapType.TableName}] SET [GCRecord] = @p0 WHERE [{raiz.KeyProperty.MappingField}] = @p1", [new Random().Next(1, int.MaxValue), chave]);
                return;
            }
            foreach (XPClassInfo nivel in Cadeia(real).Select(c => c.TableMapType).Distinct())
            {
                store.Execute($"DELETE FROM [{nivel.TableName}] WHERE [{nivel.KeyProperty.MappingField}] = @p0", [chave]);
            }
        }
    }
}
