using System;
using UnityEngine;

namespace VELVIZO.ZenroLix;

/// <summary>Where a piece may be set down: walls take Wall pieces, floors and the ground the rest.</summary>
internal enum PlaceKind { Ground, Floor, Wall }

/// <summary>One item the mod adds: what the shop sells and what placing it builds.</summary>
internal sealed class ItemSpec
{
    public string Id;
    public string Name;
    public string Description;
    public float Price;
    public PlaceKind Kind;
    public int StackLimit = 10;
    /// <summary>Degrees per press of the rotate key; 0 turns floor pieces by 90.</summary>
    public float RotateStep;
    public Color IconColor = Color.white;
    public Func<GameObject> BuildModel;
    /// <summary>Built once by Catalog.BuildTemplates; placed pieces are copies of it.</summary>
    public GameObject Template;
    /// <summary>How far above the floor the fit box starts.</summary>
    public float FitLift;
    /// <summary>What the piece occupies for the fit test, when its mesh isn't shaped to that. Null measures the mesh.</summary>
    public Bounds? FitBounds;
}
