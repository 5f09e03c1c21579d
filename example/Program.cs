// The start: the host's part that MelonLoader and the game play for the mod. Reads one command a line
// from standard input; see README.md.
using System;

public static class Program
{
    public static void Main()
    {
        var shell = new Shell(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null) shell.Run(line);
        shell.Exit();
    }
}
