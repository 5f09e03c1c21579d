/*
 * Keeps every registered item spec in order and indexes it by id, ignoring case. A repeated id
 * replaces the lookup entry while both specs stay in Items. BuildTemplates builds each model once
 * and parents it under Models.Root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Il2CppInterop.Runtime.Injection;

namespace VELVIZO.ZenroLix;

/// <summary>Everything the mod adds.</summary>
internal static class Catalog
{
    public static readonly List<ItemSpec> Items = new();
    private static readonly Dictionary<string, ItemSpec> ById = new(StringComparer.OrdinalIgnoreCase);

    public static void Add(ItemSpec s)
    {
        Items.Add(s);
        ById[s.Id] = s;
    }

    public static ItemSpec Get(string id) =>
        !string.IsNullOrEmpty(id) && ById.TryGetValue(id, out var s) ? s : null;

    /// <summary>Build (once) every model, at startup, on the main thread.</summary>
    public static void BuildTemplates()
    {
        foreach (var s in Items)
        {
            // Items that already have a template or lack a builder are skipped, so a second call
            // builds nothing twice.
            if (s.Template != null || s.BuildModel == null) continue;
            try
            {
                s.Template = s.BuildModel();
                if (s.Template != null && s.Template.transform.parent == null)
                    s.Template.transform.SetParent(Models.Root, false);
            }
            catch (Exception e) { Kit.Log?.Error("Couldn't build the " + s.Name + " model: " + e.Message); }
        }
    }
}
