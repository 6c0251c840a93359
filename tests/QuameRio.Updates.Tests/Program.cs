/*
 * A minimal stand-in for src/Program.cs, which needs Windows Forms: Updates reads only Home, here
 * a temporary folder of its own.
 */
namespace QuameRio;

internal static class Program
{
    internal static string Home { get; } = Directory.CreateTempSubdirectory("QuameRio").FullName;
}
