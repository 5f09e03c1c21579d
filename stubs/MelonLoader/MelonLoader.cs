// Stand-in for the MelonLoader mod loader (0.7), which can't be had here: the mod base class, the
// attributes the loader reads, a console logger, the debug flag and the preferences file.
using System;
using System.IO;
using System.Reflection;

namespace MelonLoader
{
    public abstract class MelonBase
    {
        private MelonLogger.Instance _logger;
        public MelonInfoAttribute Info => GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>();
        public MelonLogger.Instance LoggerInstance => _logger ??= new MelonLogger.Instance(Info?.Name ?? GetType().Name);
        public virtual void OnInitializeMelon() { }
    }

    public abstract class MelonMod : MelonBase
    {
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
        public string DownloadLink { get; }
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type; Name = name; Version = version; Author = author; DownloadLink = downloadLink;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MelonGameAttribute : Attribute
    {
        public string Developer { get; }
        public string Name { get; }
        public MelonGameAttribute(string developer = null, string name = null) { Developer = developer; Name = name; }
    }

    public static class MelonLogger
    {
        /// <summary>Where every logger writes; the host may point it elsewhere.</summary>
        public static TextWriter Out = Console.Out;

        public sealed class Instance
        {
            private readonly string _name;
            public Instance(string name) { _name = name; }
            public void Msg(string text) => Out.WriteLine("[" + _name + "] " + text);
            public void Warning(string text) => Out.WriteLine("[" + _name + "] [Warning] " + text);
            public void Error(string text) => Out.WriteLine("[" + _name + "] [Error] " + text);
        }
    }

    public static class MelonDebug
    {
        /// <summary>The loader's debug mode, switched on by its launch option.</summary>
        public static bool IsEnabled() => Array.IndexOf(Environment.GetCommandLineArgs(), "--melonloader.debug") >= 0;
    }
}
