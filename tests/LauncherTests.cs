/*
 * Drives the built launcher end to end and inspects the install folder it prepares under the
 * redirected data folder. Start launches it, StartAndWait also requires it to exit, and
 * ClientLines reads the client's log, where each client run appends one line naming its working
 * directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// Runs the built launcher under mono as a user does, with its local application data in a fresh folder.
public class LauncherTests {
    private static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/ArcanumOnline.exe"));
    /// <summary>
    /// xUnit builds a new instance per test, so every test gets its own empty data folder.
    /// </summary>
    private readonly string data = Directory.CreateTempSubdirectory().FullName;
    private string Root => Path.Combine(data, "ArcanumOnline", "639deac032");
    private string Log => Path.Combine(Root, "otclient.log");

    private Process Start() {
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Exe + "\"");
        info.Environment["XDG_DATA_HOME"] = data;
        return Process.Start(info);
    }

    private void StartAndWait() {
        using (Process p = Start()) Assert.True(p.WaitForExit(60000));
    }

    // The client is started, not awaited, so its log lines are polled for a bounded time.
    private string[] ClientLines(int expected) {
        // At most 100 polls of 100 ms, about 10 seconds, ending early once the log has the
        // expected line count.
        for (int i = 0; i < 100 && !(File.Exists(Log) && File.ReadAllLines(Log).Length >= expected); i++) Thread.Sleep(100);
        return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
    }

    [Fact]
    public void FirstStartUnpacksMarksAndStartsClient() {
        StartAndWait();
        Assert.Equal("639deac032", File.ReadAllText(Path.Combine(Root, ".installed")));
        Assert.True(File.Exists(Path.Combine(Root, "otclient.exe")));
        Assert.Equal(new[] { "otclient started in " + Root }, ClientLines(1));
    }

    [Fact]
    public void LaterStartLaunchesInstalledClientWithoutUnpacking() {
        StartAndWait();
        ClientLines(1);
        // This extra file surviving the second start shows the folder was neither cleared nor
        // unpacked again.
        File.WriteAllText(Path.Combine(Root, "added"), "");
        StartAndWait();
        Assert.True(File.Exists(Path.Combine(Root, "added")));
        Assert.Equal(2, ClientLines(2).Length);
    }

    [Fact]
    public void InterruptedInstallIsClearedAndRedone() {
        // Files without a .installed marker mimic an unfinished install.
        Directory.CreateDirectory(Root);
        File.WriteAllText(Path.Combine(Root, "otclient.exe"), "");
        File.WriteAllText(Path.Combine(Root, "stale"), "");
        StartAndWait();
        Assert.False(File.Exists(Path.Combine(Root, "stale")));
        Assert.True(File.Exists(Path.Combine(Root, ".installed")));
        Assert.Single(ClientLines(1));
    }

    [Fact]
    public void UnpreparableFolderShowsErrorAndStartsNothing() {
        // A file where the ArcanumOnline folder belongs makes the install folder impossible to
        // create.
        File.WriteAllText(Path.Combine(data, "ArcanumOnline"), "");
        using (Process p = Start()) {
            // The launcher must still be running after 5 seconds, so it is killed here.
            Assert.False(p.WaitForExit(5000));
            p.Kill();
        }
        Assert.False(File.Exists(Path.Combine(Root, ".installed")));
        Assert.False(File.Exists(Log));
    }
}
