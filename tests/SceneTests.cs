using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The servers of every scene listen on 127.0.0.1:8052, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the example's scenes in this process, frame by frame, as the example does.</summary>
public abstract class SceneTest : IDisposable
{
    public void Dispose()
    {
        // Quit destroys every object in the static scene, so the next test starts empty.
        PlayerLoop.Quit();
    }

    /// <summary>Runs frames at about 60 a second until the condition holds, for 10 seconds at most.</summary>
    protected static void RunUntil(Func<bool> condition)
    {
        // The timeout is checked before each frame, so a condition that never holds fails the test
        // instead of hanging it.
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
            PlayerLoop.Frame();
            Thread.Sleep(16);
        }
    }

    protected static void RunFrames(int count)
    {
        // The counter is tested before it counts down, so it runs exactly count frames. For 2: 2
        // <= 0 is false, frame; 1 <= 0 is false, frame; 0 <= 0 stops.
        RunUntil(() => count-- <= 0);
    }

    protected static T Find<T>() where T : Object
    {
        // First throws when the scene holds no such object.
        return Object.FindObjectsOfType<T>().First();
    }

    protected static TcpClient Connect()
    {
        TcpClient client = null;
        // A refused connection throws SocketException, which is ignored. The next try comes one
        // frame later, so frames keep running while the server comes up.
        RunUntil(() =>
        {
            try { client = new TcpClient("127.0.0.1", 8052); }
            catch (SocketException) { }
            return client != null;
        });
        // With this timeout, a reply that never comes fails the Read after five seconds instead of
        // blocking the test.
        client.ReceiveTimeout = 5000;
        return client;
    }

    protected static void Send(TcpClient client, params byte[] bytes)
    {
        client.GetStream().Write(bytes, 0, bytes.Length);
    }

    protected static byte[] Read(TcpClient client, int count)
    {
        var reply = new byte[count];
        // A stream Read can return fewer bytes than asked, so this loops until count bytes arrive.
        // A return of 0 means the server closed the connection, which fails the test.
        for (int read = 0; read < count;)
        {
            int n = client.GetStream().Read(reply, read, count - read);
            Assert.NotEqual(0, n);
            read += n;
        }
        return reply;
    }
}

public class ArmSceneTests : SceneTest
{
    [Fact]
    public void ServoTurnsTowardTheSentValueAndInitSnapsItToTheMiddle()
    {
        var servo = Scenes.Arm().servos[2];
        using (var client = Connect())
        {
            float sent = Time.time;
            // The test expects the last byte, 255, to bring currentPosition to 1, that is 255 /
            // 255.
            Send(client, 214, 2, 255);
            RunUntil(() => servo.currentPosition == 1);
            // This assumes the servo covered at least half its range, which takes at least 0.5 /
            // moveSpeed seconds. The 0.9 leaves slack for frame timing.
            Assert.True(Time.time - sent >= 0.9f * 0.5f / servo.moveSpeed, "the servo turned faster than moveSpeed");
            Assert.Equal(servo.maxAngle, servo.transform.localEulerAngles.z);
            // GUI.drawn is cleared before each frame's OnGUI, so index 2 is the third box drawn in
            // the last frame.
            Assert.Equal("Servo 2 angle = 91", GUI.drawn[2]);

            Send(client, 212);
            RunUntil(() => servo.currentPosition == 0.5f);
            Assert.Equal(servo.maxAngle / 2, servo.transform.localEulerAngles.z);
        }
    }

    [Fact]
    public void ServoValueOf212IsAValueNotAnInit()
    {
        var servo = Scenes.Arm().servos[0];
        using (var client = Connect())
        {
            Send(client, 214, 0, 212);
            RunUntil(() => servo.currentPosition == 212 / 255f);
            // servos[0] was given axis 1 in Scenes.Arm, so its angle shows in localEulerAngles.y
            // rather than z. The assert compares to three decimal places.
            Assert.Equal(212 / 255f * servo.maxAngle, servo.transform.localEulerAngles.y, 3);
        }
    }

    [Fact]
    public void BadServoIndexClosesTheClientAndTheNextIsServed()
    {
        var servo = Scenes.Arm().servos[1];
        using (var client = Connect())
        {
            Send(client, 214, 7, 0);
            // Read returning 0 bytes means the server closed this client.
            Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
        }
        // A second client connecting and being served shows the server went back to accepting.
        using (var client = Connect())
        {
            Send(client, 214, 1, 0);
            RunUntil(() => servo.currentPosition == 0);
        }
    }
}

public class SorterSceneTests : SceneTest
{
    [Fact]
    public void ClientInitsReadsAndDrivesTheSorter()
    {
        var server = Scenes.Sorter();
        var order = server.orderChecker;
        // These casts depend on the device order set in Scenes.Sorter.
        var generator = (CandyGenerator)server.outputDevices[0];
        var pusher = (SolenoidPusher)server.outputDevices[1];
        var quality = Find<QualityChecker>();
        using (var client = Connect())
        {
            RunFrames(2);
            Send(client, 212);
            // sensors[3] is the order switch on the Order object.
            RunUntil(() => server.sensors[3].value == 255);
            Send(client, 213);
            // The four reply bytes are expected to be R, G and B at 0, followed by the switch at
            // 255.
            Assert.Equal(new byte[] { 0, 0, 0, 255 }, Read(client, 4));
            Send(client, 216);
            // The five reply bytes are expected to equal currentOrder, each entry cast to a byte.
            Assert.Equal(order.currentOrder.Select(n => (byte)n), Read(client, 5));

            Send(client, 215, Scenes.GeneratorPin, 255);
            RunUntil(() => Object.FindObjectsOfType<Candy>().Any());
            var candy = Find<Candy>();
            // The candy's rgbValues must equal one of the five colours or the error colour.
            Assert.Contains(generator.potentialColors.Concat(new[] { generator.errorColor }),
                c => candy.rgbValues.SequenceEqual(new int[] { c.r, c.g, c.b }));

            Send(client, 215, Scenes.FirstPusherPin, 255);
            RunUntil(() => pusher.childPusher.localPosition.x == pusher.maxPosition);
            // Every device hears the write, but only the one on that pin takes it.
            Assert.All(server.outputDevices.Where(d => d != pusher && d != generator), d => Assert.Equal(0, d.pwmValue));

            // No candy reached a chute, so the order goes out short: a quality error, then a new order.
            var shortOrder = order.currentOrder;
            Send(client, 215, Scenes.OrderPin, 255);
            // The quality light leaving okLight is the sign of the error.
            RunUntil(() => !quality.qcLight.color.Equals((Color)quality.okLight));
            RunUntil(() => order.currentOrder != shortOrder && server.sensors[3].value == 255);

            Send(client, 212);
            // A destroyed candy converts to false, so !candy holds once it has been destroyed.
            RunUntil(() => !candy && quality.qcLight.color.Equals((Color)quality.okLight));
        }
    }
}

public class CandyPathTests : SceneTest
{
    /// <summary>
    /// Field initializers run for each test instance, so every test builds a fresh sorter. Find
    /// returns its only generator because the previous test's Dispose emptied the scene.
    /// </summary>
    readonly ServoArmServer server = Scenes.Sorter();
    readonly CandyGenerator generator = Find<CandyGenerator>();

    public CandyPathTests()
    {
        // Once the server listens, the quit that ends the test can stop it.
        Connect().Close();
        RunFrames(2);
    }

    Candy MakeCandy(Color32 color, bool isError = false)
    {
        // The copy's behaviours start with started false, and the Frame below runs their Start.
        var candy = Object.Instantiate(generator.candyPrefab, Vector3.zero, new Quaternion()).GetComponent<Candy>();
        candy.SetColor(color);
        candy.isError = isError;
        PlayerLoop.Frame();
        return candy;
    }

    /// <summary>Physics' part: the candy's collider touches the trigger of target's object.</summary>
    static void Trigger(Component target, Candy candy, string message = "OnTriggerEnter2D")
    {
        // SendMessage passes the candy's Collider2D to the named method on every component of the
        // target's object. The Frame then lets Update and end-of-frame destroys happen.
        target.gameObject.SendMessage(message, candy.GetComponent<Collider2D>());
        PlayerLoop.Frame();
    }

    [Fact]
    public void ColorSensorReadsTheCandyInsideAndGravityFlipperLiftsIt()
    {
        var candy = MakeCandy(generator.potentialColors[3]);
        var colorSensor = Find<ColorSensor>();
        Trigger(colorSensor, candy);
        // potentialColors[3] is (255, 255, 0), so the R, G and B sensors read 255, 255 and 0 while
        // the candy is inside.
        Assert.Equal(new[] { 255, 255, 0 }, server.sensors.Take(3).Select(s => s.value));
        Trigger(colorSensor, candy, "OnTriggerExit2D");
        Assert.Equal(new[] { 0, 0, 0 }, server.sensors.Take(3).Select(s => s.value));

        Trigger(Find<GravityFlipper>(), candy);
        Assert.Equal(-1, candy.GetComponent<Rigidbody2D>().gravityScale);
    }

    [Fact]
    public void CandyCheckersCountTheirColourAndMarkAWrongOne()
    {
        var checkers = server.orderChecker.colorCheckers;
        var right = MakeCandy(generator.potentialColors[1]);
        // Enter, stay and exit can all come before the destroy at the frame's end.
        foreach (var message in new[] { "OnTriggerEnter2D", "OnTriggerStay2D", "OnTriggerExit2D" })
            checkers[1].gameObject.SendMessage(message, right.GetComponent<Collider2D>());
        // Destroy only marks the candy, and the Frame removes it at its end, so after it the candy
        // converts to false.
        PlayerLoop.Frame();
        Assert.Equal(1, checkers[1].correctCount);
        Assert.False(right);

        var wrong = MakeCandy(generator.potentialColors[1]);
        Trigger(checkers[0], wrong);
        // A candy of colour 1 in chute 0 is the wrong colour, and the test expects that mark, 100,
        // in correctCount.
        Assert.Equal(100, checkers[0].correctCount);
        Assert.False(wrong);
    }

    [Fact]
    public void DisposalMismatchBlinksTheLightUntilMachineInit()
    {
        var quality = Find<QualityChecker>();
        var disposals = Object.FindObjectsOfType<ErrorChecker>();
        var errorDisposal = disposals.Single(d => d.isErrorDisposal);
        var goodDisposal = disposals.Single(d => !d.isErrorDisposal);

        var errorCandy = MakeCandy(generator.errorColor, true);
        Trigger(errorDisposal, errorCandy);
        var goodCandy = MakeCandy(generator.potentialColors[0]);
        Trigger(goodDisposal, goodCandy);
        Assert.False(errorCandy);
        Assert.True(goodCandy);
        // Both candies went to their matching disposal, so the light stays at okLight.
        Assert.Equal((Color)quality.okLight, quality.qcLight.color);

        // A good candy in the error disposal is the mismatch that makes the light leave okLight.
        Trigger(errorDisposal, goodCandy);
        Assert.False(goodCandy);
        RunUntil(() => !quality.qcLight.color.Equals((Color)quality.okLight));

        var idleCandy = MakeCandy(generator.potentialColors[2]);
        // This uses the default mode, so it does not throw even if nothing listens.
        Dispatcher.Broadcast(ServoArmServer.kOnMachineInit);
        RunFrames(2);
        Assert.False(idleCandy);
        Assert.Equal((Color)quality.okLight, quality.qcLight.color);
    }
}

public class SoccerSceneTests : SceneTest
{
    static float ReadFloat(TcpClient client)
    {
        var bytes = Read(client, 4);
        // BitConverter reads in the machine's byte order; reversing the bytes first reads a
        // big-endian float on a little-endian machine.
        Array.Reverse(bytes);
        return BitConverter.ToSingle(bytes, 0);
    }

    [Fact]
    public void G0MovesTheShoeAndM100M101ReportTheBall()
    {
        Input.SetAxis("Vertical", 0.5f);
        Input.SetAxis("Horizontal", -0.5f);
        // The server's thread takes this culture, whose decimal separator is a comma.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try
        {
            var shoe = Scenes.Soccer().soccerShoe;
            using (var client = Connect())
            {
                Send(client, Encoding.ASCII.GetBytes("G0 X3.5 Y2"));
                RunUntil(() => shoe.transform.position.x == 5 && shoe.transform.position.z == 3.5f);

                // Neither G0 nor M100/M101: no reply, so the next reply is M100's.
                Send(client, Encoding.ASCII.GetBytes("hello"));
                Send(client, Encoding.ASCII.GetBytes("M100"));
                // The test expects the reply to be 10.5 / 14.
                Assert.Equal(10.5f / 14, ReadFloat(client));
                Send(client, Encoding.ASCII.GetBytes("M101"));
                Assert.Equal(7.25f / 29, ReadFloat(client));
            }
        }
        finally
        {
            Input.SetAxis("Vertical", 0);
            Input.SetAxis("Horizontal", 0);
            // These are process-wide settings, so they are reset even if an assert fails.
            CultureInfo.DefaultThreadCurrentCulture = null;
        }
    }

    [Fact]
    public void BadG0OrDroppedClientEndsOnlyThatSession()
    {
        Scenes.Soccer();
        using (var client = Connect())
        {
            // The test expects G0 with only X to close this client.
            Send(client, Encoding.ASCII.GetBytes("G0 X3"));
            Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
        }
        using (var client = Connect())
        {
            // A zero linger time makes Dispose reset the connection instead of closing it
            // normally. The third client checks the server survives a dropped client.
            client.LingerState = new LingerOption(true, 0);
            Send(client, Encoding.ASCII.GetBytes("M100"));
        }
        using (var client = Connect())
        {
            Send(client, Encoding.ASCII.GetBytes("M100"));
            Read(client, 4);
        }
    }

    [Fact]
    public void CoordinatedMoveReachesTheTargetOnBothAxesTogether()
    {
        var shoe = Scenes.Soccer().soccerShoe;
        // Connecting first shows that the server is listening, so the Quit in Dispose can stop it.
        Connect().Close();
        shoe.SetNewCoordinatedTarget(1, 4);
        bool together = true;
        RunUntil(() =>
        {
            bool xThere = shoe.transform.position.x == 2.5f, zThere = shoe.transform.position.z == 5.5f;
            // together turns false if one axis reaches its target in a frame where the other has
            // not.
            together &= xThere == zThere;
            return xThere && zThere;
        });
        Assert.True(together);
    }
}

public class SliderTests : SceneTest
{
    [Fact]
    public void SliderDrivesTheServoAndLabelShowsVoltsOrPosition()
    {
        // These objects are made by hand rather than through Scenes and wired the way a scene
        // would.
        var servo = new GameObject("Servo").AddComponent<ServoMover>();
        var slider = new GameObject("Slider").AddComponent<Slider>();
        var label = new GameObject("Label").AddComponent<Text>();
        var updater = new GameObject("Updater").AddComponent<SliderArmAndTextUpdater>();
        updater.myServo = servo;
        updater.mainSlider = slider;
        updater.targetText = label;
        label.text = "Arm: ";
        slider.value = 90.75f;

        RunUntil(() => servo.currentPosition == 0.75f);
        Assert.StartsWith("Arm: 2.52", label.text);
        Assert.EndsWith(" Volts", label.text);

        updater.invertVoltageRange = true;
        slider.value = 89.5f;
        updater.UpdateSliderText();
        RunUntil(() => servo.currentPosition == 0.5f);
        // The extra frames check that the position stays at 0.5 after the slider stops changing.
        RunFrames(3);
        Assert.Equal(0.5f, servo.currentPosition);

        updater.isPositionTracker = true;
        RunFrames(1);
        Assert.Equal("Arm: 0.5", label.text);
    }
}

public class QuitTests : SceneTest
{
    [Fact]
    public void QuitStopsTheServerAndFreesThePort()
    {
        // For each scene with a server, the test connects, quits, and then binds 8052 itself;
        // TcpListener.Start throws if the port is still taken.
        foreach (Func<MonoBehaviour> build in new Func<MonoBehaviour>[] { Scenes.Arm, Scenes.Soccer })
        {
            build();
            Connect().Close();
            PlayerLoop.Quit();
            var listener = new TcpListener(IPAddress.Loopback, 8052);
            listener.Start();
            listener.Stop();
        }
    }
}
