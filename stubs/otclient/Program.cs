// Stand-in for the game client otclient.exe, which is not rebuilt here: it only appends
// one line to otclient.log in its working directory saying that it was started and where.
using System;
using System.IO;

internal static class Program {
    private static void Main() {
        File.AppendAllText("otclient.log", "otclient started in " + Environment.CurrentDirectory + Environment.NewLine);
    }
}
