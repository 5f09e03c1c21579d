using System.Reflection;
using System.Runtime.Loader;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The shell of example/, started in a load context of its own so that each game has its own mod and
/// host state, as a fresh start of the program would; two of them on one lobby folder are two players.
/// </summary>
sealed class Game : AssemblyLoadContext
{
    private static readonly string[] Own = { "Example", "Stubs", "MiniGolf", "Tomlet" };
    private readonly StringWriter _out = new();
    private readonly object _shell;
    private readonly MethodInfo _run;

    /// <summary>Starts in folder dir, where UserData/ and the saves are kept.</summary>
    public Game(string dir)
    {
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
        var shell = LoadFromAssemblyName(new AssemblyName("Example")).GetType("Shell", true);
        _shell = Activator.CreateInstance(shell, (TextWriter)_out);
        _run = shell.GetMethod("Run");
    }

    /// <summary>A new empty folder to start in.</summary>
    public static string Folder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "minigolf-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    protected override Assembly Load(AssemblyName name) =>
        Array.IndexOf(Own, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;

    /// <summary>Everything printed so far.</summary>
    public string Log => _out.ToString();

    /// <summary>Types the commands, one a line, and returns what they printed.</summary>
    public string Do(params string[] lines)
    {
        int from = _out.GetStringBuilder().Length;
        foreach (var line in lines) _run.Invoke(_shell, new object[] { line });
        return _out.ToString()[from..];
    }

    /// <summary>The screen now: what the mod draws and the notifications since the last look.</summary>
    public string Screen() => Do("screen");

    /// <summary>A static member of the mod's own code, for the rules behind the features.</summary>
    public object Call(string type, string method, params object[] args) =>
        Mod(type).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(null, args);

    public Type Mod(string type) => Assemblies.First(a => a.GetName().Name == "MiniGolf").GetType(type, true);

    // A save in folder "s" with the nine-hole course placed at (0, 0, -8), hole 1's tee at (-2.6, -15.15).
    public static readonly string[] WithCourse =
        { "load s", "buy mg_course", "equip mg_course", "goto 0 -14", "look 0 0 -8", "press Mouse0", "equip" };

    // Stand at hole 1's tee of that course, looking at it for a moment.
    public static readonly string[] AtTee1 = { "goto -2.6 -16.3", "look -2.6 0.1 -15.15", "wait 0.5" };

    /// <summary>Buys one of id, holds it, and places it at (x, 0, z) from 3 m in front.</summary>
    public static string[] Place(string id, float x, float z) =>
        new[] { "buy " + id, "equip " + id, $"goto {x} {z - 3}", $"look {x} 0 {z}", "press Mouse0", "equip" };
}
