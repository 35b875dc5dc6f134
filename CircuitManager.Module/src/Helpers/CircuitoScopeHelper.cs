using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CircuitManager.Module.BusinessObjects;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;

namespace CircuitManager.Module.Helpers
{
    /// <summary>
    /// Liga uma entidade de dados ao circuito ativo. O atributo guarda o caminho
    /// da propriedade pela qual o circuito pode ser alcançado; o último segmento
    /// (<c>Circuito.Ativo</c>) diz se aquele circuito é o ativo no momento.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CircuitoScopeAttribute : Attribute
    {
        /// <summary>
        /// Path is a dot-separated chain of property names read by reflection, and its last segment
        /// must be a bool.
        /// </summary>
        public CircuitoScopeAttribute(string path) => Path = path;
        public string Path { get; }
    }

    /// <summary>Marca entidades globais, que ficam fora da regra de escopo por circuito.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CircuitoGlobalAttribute : Attribute { }

    public static class CircuitoScopeHelper
    {
        public const string Direct = "Circuito.Ativo";
        public const string ViaCongregacao = "Congregacao.Circuito.Ativo";
        public const string ViaSerie = "Serie.Circuito.Ativo";
        public const string ViaVisita = "Visita.Serie.Circuito.Ativo";
        public const string ViaCartao = "Cartao.Visita.Serie.Circuito.Ativo";
        public const string ViaAssembleia = "Assembleia.Circuito.Ativo";
        public const string ViaParteAssembleia = "Parte.Assembleia.Circuito.Ativo";
        public const string ViaParte = "Parte.Circuito.Ativo";
        public const string ViaDepartamentoParte = "Departamento.Parte.Circuito.Ativo";
        public const string ViaParteDepartamentoAssembleia =
            "Departamento.Parte.Assembleia.Circuito.Ativo";
        public const string ViaAjudanteCongregacao = "Ajudante.Congregacao.Circuito.Ativo";
        public const string ViaCongresso = "Congresso.Circuito.Ativo";
        public const string ViaPessoaCongresso = "Pessoa.Congresso.Circuito.Ativo";
        public const string ViaEvento = "Evento.Circuito.Ativo";
        public const string ViaParteEvento = "Parte.Evento.Circuito.Ativo";
        public const string ViaEscola = "Escola.Circuito.Ativo";
        public const string ViaTurmaEscola = "Turma.Escola.Circuito.Ativo";

        public static bool TryGetScopePath(Type type, out string path)
        {
            // Inherited = false on the attribute means a subclass is not scoped unless it carries
            // its own attribute, even though inherit is true here.
            var attr = type.GetCustomAttribute<CircuitoScopeAttribute>(true);
            path = attr?.Path;
            return path is not null;
        }

        public static bool IsScoped(Type type) => TryGetScopePath(type, out _);

        private static readonly ConcurrentDictionary<Type, CriteriaOperator> _criteriaCache = new();

        public static CriteriaOperator GetActiveCircuitoCriteria(Type type)
        {
            // Unscoped types are cached as null too, so the attribute lookup runs once per type.
            // Callers must handle a null criterion, which means no filter.
            var cached = _criteriaCache.GetOrAdd(type, static t =>
                !TryGetScopePath(t, out var path)
                    ? null
                    : CriteriaOperator.Parse($"[{path}] = True"));
            return cached;
        }

        // Retorna o tipo dos itens da coleção associada, desde que o outro lado
        // da mesma associação também seja uma coleção (muitos-para-muitos).
        public static Type TipoDoVinculo(Type dono, string propriedade)
        {
            // Returns null when the property is missing, has no association name, or is not an
            // XPCollection<>.
            var prop = dono?.GetProperty(propriedade);
            var associacao = prop?.GetCustomAttribute<AssociationAttribute>()?.Name;
            if (associacao is null) return null;

            var item = ItemDaColecao(prop.PropertyType);
            if (item is null) return null;

            // No outro lado tem que existir uma coleção associada pelo mesmo nome;
            // só assim o lookup consegue fazer a junção em duas pontas.
            return System.Linq.Enumerable.Any(item.GetProperties(), p =>
                p.GetCustomAttribute<AssociationAttribute>()?.Name == associacao
                && ItemDaColecao(p.PropertyType) is not null)
                ? item
                : null;
        }

        /// <summary>
        /// Only XPCollection&lt;T&gt; counts as a collection here. Other collection types give
        /// null.
        /// </summary>
        private static Type ItemDaColecao(Type tipo) =>
            tipo.IsGenericType
            && tipo.GetGenericTypeDefinition() == typeof(XPCollection<>)
                ? tipo.GetGenericArguments()[0]
                : null;

        // Resolve o circuito de um objeto percorrendo o caminho do atributo
        // partindo da instância. Retorna null se não chegar a um Circuito.
        public static Circuito CircuitoDe(object businessObject)
        {
            if (businessObject is null ||
                !TryGetScopePath(businessObject.GetType(), out var path))
                return null;

            object current = businessObject;
            var segments = path.Split('.');
            // Último segmento é o campo Ativo do circuito — avaliado por
            // IsInActiveCircuito, não aqui.
            foreach (var seg in segments.SkipLast(1))
            {
                // A null link anywhere in the chain, or a misspelled property name, yields null.
                if (current is null) return null;
                current = current.GetType().GetProperty(seg)?.GetValue(current);
            }
            return current as Circuito;
        }

        public static bool IsInActiveCircuito(object businessObject)
        {
            // Null objects and unscoped types count as visible.
            if (businessObject is null ||
                !TryGetScopePath(businessObject.GetType(), out var path))
                return true; // entidade fora do escopo

            object current = businessObject;
            var segments = path.Split('.');
            foreach (var seg in segments)
            {
                // A broken chain, such as a new object with no Serie yet, also counts as visible
                // instead of being hidden.
                if (current is null) return true;
                current = current.GetType().GetProperty(seg)?.GetValue(current);
            }
            // Only a real true in the final segment counts as active. A null or non-bool value
            // gives false.
            return current is bool active && active;
        }

        public static IEnumerable<Type> FindUndecoratedPersistentTypes(ITypesInfo typesInfo)
        {
            foreach (var typeInfo in typesInfo.PersistentTypes)
            {
                var type = typeInfo.Type;
                if (type is null) continue;
                // Yields every persistent type that has neither attribute, so each type is either
                // explicitly scoped or explicitly global.
                var hasScope = type.GetCustomAttribute<CircuitoScopeAttribute>(true) is not null;
                var isGlobal = type.GetCustomAttribute<CircuitoGlobalAttribute>(true) is not null;
                if (!hasScope && !isGlobal)
                    yield return type;
            }
        }
    }
}
