// Stand-in for the .NET 7 [GeneratedRegex] source generator, which does not run for net48: the attribute keeps the pattern,
// and Compile builds (once) the Regex that the generator would have written for the annotated partial method.
using System.Collections.Concurrent;
using System.Reflection;

namespace System.Text.RegularExpressions
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class GeneratedRegexAttribute : Attribute
    {
        private static readonly ConcurrentDictionary<MethodInfo, Regex> cache = new();

        public GeneratedRegexAttribute(string pattern) : this(pattern, RegexOptions.None) { }
        public GeneratedRegexAttribute(string pattern, RegexOptions options) { Pattern = pattern; Options = options; }

        public string Pattern { get; }
        public RegexOptions Options { get; }

        public static Regex Compile(Type owner, string methodName)
        {
            MethodInfo metodo = owner.GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
            return cache.GetOrAdd(metodo, m =>
            {
                var atributo = m.GetCustomAttribute<GeneratedRegexAttribute>();
                return new Regex(atributo.Pattern, atributo.Options | RegexOptions.Compiled);
            });
        }
    }
}
