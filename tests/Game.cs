/*
 * Runs the built Program.dll under the dotnet host as a child process, writes lines to its
 * standard input, and gathers its standard output in the background into one shared buffer. Tests
 * read that buffer through Output or Screen and poll it with WaitFor or WaitUntil, which throw
 * with the whole output after 20 seconds. Dispose kills the process tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using Xunit.Sdk;

/// <summary>The built game, started as its users start it: typed to, its printed screen read.</summary>
sealed class Game : IDisposable
{
    private readonly Process process;
    private readonly StringBuilder output = new();

    public Game(params string[] args)
    {
        // Output is decoded as UTF-8 so non-ASCII text the game prints can match the strings in
        // the tests.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        process = Process.Start(start);
        // Lines arrive on another thread, so appending here and reading in Output take the same
        // lock.
        process.OutputDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
        process.BeginOutputReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    /// <summary>The last screen printed, and what was printed after it.</summary>
    public string Screen
    {
        get
        {
            string printed = Output;
            // With no marker, LastIndexOf gives -1 and Math.Max clamps it to 0, so the whole
            // output is returned.
            return printed[Math.Max(0, printed.LastIndexOf("=========="))..];
        }
    }

    public void Type(params string[] lines)
    {
        foreach (string line in lines) process.StandardInput.WriteLine(line);
    }

    public string WaitFor(string text) => WaitUntil(() => Screen.Contains(text));

    public string WaitUntil(Func<bool> shown)
    {
        // The condition is checked before each 50 ms sleep, so a condition that already holds
        // returns at once.
        for (var clock = Stopwatch.StartNew(); !shown(); Thread.Sleep(50))
        {
            if (clock.Elapsed.TotalSeconds > 20) throw new XunitException("Not shown. Output:\n" + Output);
        }
        return Screen;
    }

    public int Exit()
    {
        // The game must exit on its own within 20 seconds, or the test fails.
        Assert.True(process.WaitForExit(20000));
        return process.ExitCode;
    }

    public void Dispose() => process.Kill(true);
}
