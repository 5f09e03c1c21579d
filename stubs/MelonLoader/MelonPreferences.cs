// Stand-in for MelonLoader's preferences: categories of entries kept as TOML in
// UserData/MelonPreferences.cfg (under the folder the game runs in), read and written through Tomlet.
using System;
using System.Collections.Generic;
using System.IO;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader
{
    public static class MelonPreferences
    {
        private static readonly List<MelonPreferences_Category> Categories = new();
        /// <summary>
        /// Here the file is found under the current working directory, whereas MelonLoader puts its
        /// UserData folder in the game's own directory whatever the working directory is.
        /// </summary>
        private static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "UserData", "MelonPreferences.cfg");

        public static MelonPreferences_Category GetCategory(string identifier) =>
            Categories.Find(c => c.Identifier == identifier);

        public static MelonPreferences_Category CreateCategory(string identifier, string displayName = null)
        {
            var c = GetCategory(identifier);
            if (c != null) return c;
            c = new MelonPreferences_Category(identifier, displayName ?? identifier);
            Categories.Add(c);
            return c;
        }

        /// <summary>Writes every category and entry to the file.</summary>
        public static void Save()
        {
            var doc = TomlDocument.CreateEmpty();
            foreach (var c in Categories)
            {
                var table = new TomlTable();
                foreach (var e in c.Entries) table.PutValue(e.Identifier, TomletMain.ValueFrom(e.ValueType, e.BoxedValue));
                doc.PutValue(c.Identifier, table);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, doc.SerializedValue);
        }

        /// <summary>The value the file holds for this entry, if it holds one of that type.</summary>
        internal static bool TryRead(string category, string entry, Type type, out object value)
        {
            value = null;
            try
            {
                if (!File.Exists(FilePath)) return false;
                var doc = TomlParser.ParseFile(FilePath);
                if (!doc.TryGetValue(category, out var t) || t is not TomlTable table || !table.TryGetValue(entry, out var v)) return false;
                value = v is TomlLong l && type == typeof(float) ? (float)l.Value : TomletMain.To(type, v);
                return true;
            }
            catch { return false; }
        }
    }

    public sealed class MelonPreferences_Category
    {
        public string Identifier { get; }
        public string DisplayName { get; }
        public readonly List<MelonPreferences_Entry> Entries = new();

        internal MelonPreferences_Category(string identifier, string displayName) { Identifier = identifier; DisplayName = displayName; }

        /// <summary>An entry reads back its saved value when it is created.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null,
                                                        string description = null, bool is_hidden = false)
        {
            if (Entries.Find(e => e.Identifier == identifier) is MelonPreferences_Entry<T> old) return old;
            var entry = new MelonPreferences_Entry<T>
            {
                Identifier = identifier, DisplayName = display_name ?? identifier, Description = description,
                IsHidden = is_hidden, DefaultValue = default_value, Value = default_value
            };
            if (MelonPreferences.TryRead(Identifier, identifier, typeof(T), out var saved)) entry.Value = (T)saved;
            Entries.Add(entry);
            return entry;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Description { get; internal set; }
        public bool IsHidden { get; internal set; }
        public abstract Type ValueType { get; }
        public abstract object BoxedValue { get; }
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
        public T DefaultValue { get; internal set; }
        public override Type ValueType => typeof(T);
        public override object BoxedValue => Value;
    }
}
