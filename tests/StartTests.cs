/*
 * Runs the built example under mono as a child process and checks its scene option end to end: the
 * sorter scene answers over a socket and exits cleanly on Enter, while an unknown scene exits with
 * code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

/// <summary>Starts the built example as a user does, with its launch parameter.</summary>
public class StartTests : SceneTest
{
    static Process Start(string scene)
    {
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + "\" " + scene)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        var process = Process.Start(info);
        // Output is redirected, so reading it asynchronously keeps the child from blocking on a
        // full pipe.
        process.BeginOutputReadLine();
        return process;
    }

    [Fact]
    public void SorterSceneStartsServesAndQuitsOnEnter()
    {
        using (var process = Start("-scene=sorter"))
        {
            using (var client = Connect())
            {
                // One byte for each of the sorter's four sensors; the other scenes have none.
                Send(client, 213);
                Assert.Equal(new byte[] { 0, 0, 0, 0 }, Read(client, 4));
            }
            // An empty line on standard input acts as the Enter keypress that asks the example to
            // quit.
            process.StandardInput.WriteLine();
            Assert.True(process.WaitForExit(10000));
            Assert.Equal(0, process.ExitCode);
        }
        // Binding port 8052 again throws if the exited process still holds it, so this checks it
        // was released.
        var listener = new TcpListener(IPAddress.Loopback, 8052);
        listener.Start();
        listener.Stop();
    }

    [Fact]
    public void UnknownSceneShowsUsage()
    {
        using (var process = Start("-scene=pinball"))
        {
            Assert.True(process.WaitForExit(10000));
            Assert.Equal(1, process.ExitCode);
        }
    }
}
