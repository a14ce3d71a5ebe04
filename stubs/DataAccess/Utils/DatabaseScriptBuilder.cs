// Stand-in for the common library's script builder: an assembly's embedded .sql scripts.
using System.Reflection;

namespace Prireto.Common.DataAccess.Utils;

public class DatabaseScriptBuilder
{
    private readonly Assembly _assembly;

    public DatabaseScriptBuilder(Assembly assembly)
    {
        _assembly = assembly;
    }

    /// <summary>The texts of the embedded .sql scripts, in the order of their names.</summary>
    public IReadOnlyList<string> Build()
    {
        var scripts = new List<string>();
        foreach (var name in _assembly.GetManifestResourceNames()
                     .Where(name => name.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
                     .Order(StringComparer.Ordinal))
        {
            using var reader = new StreamReader(_assembly.GetManifestResourceStream(name)!);
            scripts.Add(reader.ReadToEnd());
        }

        return scripts;
    }
}
