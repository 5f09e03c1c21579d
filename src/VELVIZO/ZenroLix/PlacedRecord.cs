namespace VELVIZO.ZenroLix;

/// <summary>
/// A placed piece as it is saved and shared. Properties, not fields, since System.Text.Json saves
/// properties.
/// </summary>
public sealed class PlacedRecord
{
    public string Uid { get; set; }
    public string Id { get; set; }
    public float[] Pos { get; set; }
    public float[] Rot { get; set; }
    public bool Active { get; set; }
    public int Channel { get; set; }
    public string Text { get; set; }
    public float[] Extra { get; set; }
}
