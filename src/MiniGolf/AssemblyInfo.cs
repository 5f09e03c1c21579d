using MelonLoader;

[assembly: MelonInfo(typeof(MiniGolf.MiniGolfCore), "Backyard Mini Golf", "1.0.0", "VELVIZO")]
[assembly: MelonGame("TVGS", "Schedule I")]
// The shell in example/ lists the placed pieces.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Example")]
