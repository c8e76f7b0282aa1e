/*
 * Tests the updater worker end to end: each test copies the worker's build output into its own
 * temporary folder beside a placeholder App.exe, runs it under mono with a zip pack, a replacement
 * program path and a target file name, then checks the folder. The files a test creates before
 * calling RunWorker are in place when the worker runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;

public class WorkerTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh folder.
    /// </summary>
    private readonly string _app = Directory.CreateTempSubdirectory().FullName;

    // Runs a copy of the worker's build output from a folder that holds an old App.exe, as the main program does.
    private void RunWorker(params string[] args)
    {
        // Climbs five levels from the test output directory to the worker's net48 Debug output, so
        // it depends on the repository layout.
        var build = Path.Combine(AppContext.BaseDirectory, "../../../../../src/Updater/Worker/bin/Debug/net48");
        foreach (var file in Directory.GetFiles(build))
            File.Copy(file, Path.Combine(_app, Path.GetFileName(file)));
        File.WriteAllText(Path.Combine(_app, "App.exe"), "old");
        var start = new ProcessStartInfo("mono", [Path.Combine(_app, "Worker.exe"), .. args]) { WorkingDirectory = _app };
        using var worker = Process.Start(start)!;
        // Fails the test if the worker hasn't exited within 60 seconds.
        Assert.True(worker.WaitForExit(60000));
    }

    private static string Pack()
    {
        var pack = Path.GetTempFileName();
        using (var zip = ZipFile.Open(pack, ZipArchiveMode.Update))
        {
            using (var w = new StreamWriter(zip.CreateEntry("a.txt").Open())) w.Write("new a");
            using (var w = new StreamWriter(zip.CreateEntry("sub/b.txt").Open())) w.Write("new b");
        }
        return pack;
    }

    [Fact]
    public void AppliesUpdateAndStartsProgram()
    {
        File.WriteAllText(Path.Combine(_app, "a.txt"), "old");
        var pack = Pack();
        var program = Path.GetTempFileName();
        File.WriteAllText(program, "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
        // Octal 755: owner can read, write and run; group and others can read and run, so the
        // script can be started.
        File.SetUnixFileMode(program, (UnixFileMode)0b111_101_101);

        RunWorker(pack, program, "App.exe");

        Assert.StartsWith("#!/bin/sh", File.ReadAllText(Path.Combine(_app, "App.exe")));
        // The program is expected to be moved into App.exe, not copied.
        Assert.False(File.Exists(program));
        Assert.Equal("new a", File.ReadAllText(Path.Combine(_app, "a.txt")));
        Assert.Equal("new b", File.ReadAllText(Path.Combine(_app, "sub", "b.txt")));
        var marker = Path.Combine(_app, "started");
        // Polls up to 50 times, 100 ms apart (about 5 seconds), because the started script may
        // finish after the worker exits.
        for (var i = 0; i < 50 && !File.Exists(marker); i++) Thread.Sleep(100);
        Assert.True(File.Exists(marker));
    }

    // A program file that can't be deleted (here a folder in its place) stops the update before the pack.
    [Fact]
    public void StopsWhenProgramCannotBeReplaced()
    {
        Directory.CreateDirectory(Path.Combine(_app, "Locked.exe"));
        RunWorker(Pack(), Path.GetTempFileName(), "Locked.exe");
        Assert.False(File.Exists(Path.Combine(_app, "a.txt")));
    }

    [Fact]
    public void DoesNothingWithoutThreeArguments()
    {
        var program = Path.GetTempFileName();
        // Four arguments, so the program file and App.exe must stay as they were.
        RunWorker("pack.zip", program, "App.exe", "extra");
        Assert.True(File.Exists(program));
        Assert.Equal("old", File.ReadAllText(Path.Combine(_app, "App.exe")));
    }
}
