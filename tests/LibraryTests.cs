/*
 * Tests for the shared Dispatcher event table, a queue that runs actions from other threads during
 * a frame, ProgressReporter and NewtonsoftSerializer. The Dispatcher tests share
 * DispatcherInternal's static table, so each test uses its own event names. The launcher tests
 * build objects in the static player-loop scene and quit it after each test.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MHLab.Patch.Core.Client.Progresses;
using MHLab.Patch.Core.Versioning;
using MHLab.Patch.Utilities;
using MHLab.Patch.Utilities.Serializing;
using UnityEngine;
using Xunit;
using MainThreadQueue = MHLab.Patch.Launcher.Scripts.Dispatcher;

public class DispatcherTests
{
    [Fact]
    public void BroadcastsReachListenersOfZeroToFourArguments()
    {
        var heard = new List<string>();
        Callback zero = () => heard.Add("0");
        Callback<int> one = a => heard.Add("1:" + a);
        Callback<int, string> two = (a, b) => heard.Add("2:" + a + b);
        Callback<int, string, bool> three = (a, b, c) => heard.Add("3:" + a + b + c);
        Callback<int, string, bool, char> four = (a, b, c, d) => heard.Add("4:" + a + b + c + d);
        // Every generic Dispatcher writes to the same eventTable keyed only by name, so each
        // signature gets a different name here.
        Dispatcher.AddListener("zero", zero);
        Dispatcher<int>.AddListener("one", one);
        Dispatcher<int, string>.AddListener("two", two);
        Dispatcher<int, string, bool>.AddListener("three", three);
        Dispatcher<int, string, bool, char>.AddListener("four", four);

        Dispatcher.Broadcast("zero");
        Dispatcher<int>.Broadcast("one", 1);
        Dispatcher<int, string>.Broadcast("two", 1, "b");
        Dispatcher<int, string, bool>.Broadcast("three", 1, "b", true);
        Dispatcher<int, string, bool, char>.Broadcast("four", 1, "b", true, 'd');
        Assert.Equal(new[] { "0", "1:1", "2:1b", "3:1bTrue", "4:1bTrued" }, heard);

        // Removing the only listener drops the event's entry. The broadcasts that follow use the
        // default mode, DONT_REQUIRE_LISTENER, so they reach nobody and do not throw, and the
        // count stays at 5.
        Dispatcher.RemoveListener("zero", zero);
        Dispatcher<int, string, bool, char>.RemoveListener("four", four);
        Dispatcher.Broadcast("zero");
        Dispatcher<int, string, bool, char>.Broadcast("four", 1, "b", true, 'd');
        Assert.Equal(5, heard.Count);
    }

    [Fact]
    public void RefusesMismatchedListenersAndMissingEvents()
    {
        Callback<int> listener = a => { };
        Dispatcher<int>.AddListener("typed", listener);
        // "typed" holds a Callback<int>, so OnListenerAdding refuses a plain Callback because the
        // delegate types differ.
        Assert.ThrowsAny<Exception>(() => Dispatcher.AddListener("typed", () => { }));
        Assert.ThrowsAny<Exception>(() => Dispatcher.Broadcast("typed"));
        // An event with no entry has nothing to remove, so OnListenerRemoving throws.
        Assert.ThrowsAny<Exception>(() => Dispatcher.RemoveListener("never added", () => { }));

        // With its last listener gone the event is gone too: another signature may use it.
        Dispatcher<int>.RemoveListener("typed", listener);
        Dispatcher.Broadcast("typed");
        // With the entry gone, REQUIRE_LISTENER makes OnBroadcasting throw.
        Assert.ThrowsAny<Exception>(() => Dispatcher.Broadcast("typed", DispatchMode.REQUIRE_LISTENER));
    }
}

public class LauncherUtilityTests : IDisposable
{
    /// <summary>
    /// The scene list is static, so quitting here keeps a test's objects out of the next test.
    /// </summary>
    public void Dispose()
    {
        PlayerLoop.Quit();
    }

    [Fact]
    public void MainThreadQueueRunsInvokedActionsInOrderOnTheNextUpdate()
    {
        var queue = new GameObject("Launcher").AddComponent<MainThreadQueue>();
        var ran = new List<int>();
        // Both actions are queued from another thread, and the assert after Join shows that
        // neither ran there.
        var worker = new Thread(() => { queue.Invoke(() => ran.Add(1)); queue.Invoke(() => ran.Add(2)); });
        worker.Start();
        worker.Join();
        Assert.Empty(ran);

        // A single Frame runs both actions in the order they were queued.
        PlayerLoop.Frame();
        Assert.Equal(new[] { 1, 2 }, ran);
    }

    [Fact]
    public void ProgressReporterHandsEveryReportOnAndSwallowsListenerErrors()
    {
        var reporter = new ProgressReporter();
        var heard = new List<UpdateProgress>();
        reporter.ProgressChanged.AddListener(heard.Add);
        var first = new UpdateProgress();
        var second = new UpdateProgress();
        reporter.Report(first);
        reporter.Report(second);
        Assert.Equal(new[] { first, second }, heard);

        // Listeners run in the order they were added, so heard still gets the report. Report
        // returning normally shows that the throwing listener's exception goes no further.
        reporter.ProgressChanged.AddListener(p => { throw new InvalidOperationException(); });
        reporter.Report(first);
        Assert.Equal(3, heard.Count);
    }

    public class Manifest
    {
        public string Name;
        /// <summary>
        /// Version is declared as the interface, so reading the JSON back must choose a concrete
        /// type for it.
        /// </summary>
        public IVersion Version;
    }

    [Fact]
    public void SerializerWritesVersionsAsStringsAndReadsThemBack()
    {
        var serializer = new NewtonsoftSerializer();
        var json = serializer.Serialize(new Manifest { Name = "arm", Version = new MHLab.Patch.Core.Versioning.Version("1.4.2") });
        // A newline shows that the output is indented.
        Assert.Contains("\n", json);
        Assert.Contains("\"Version\": \"1.4.2\"", json);

        var back = serializer.Deserialize<Manifest>(json);
        Assert.IsType<MHLab.Patch.Core.Versioning.Version>(back.Version);
        Assert.Equal("1.4.2", back.Version.ToString());
    }
}
