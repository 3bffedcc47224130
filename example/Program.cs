/*
 * The host's part that Unity plays: it builds the scene named by -scene=arm, -scene=sorter or
 * -scene=soccer from the project's classes, wires their fields as the scene would, runs the player
 * loop at about 60 frames a second until Enter is pressed, then quits the scene and exits.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MHLab.Patch.Utilities;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Each check takes the next scene name in turn, so at most one scene is built; an unmatched or
    /// missing argument prints the usage line and returns 1 before any frame runs.
    /// </summary>
    public static int Main()
    {
        if (ArgumentChecker.IsLaunchedWithCorrectParameter("-scene", "arm"))
            Scenes.Arm();
        else if (ArgumentChecker.IsLaunchedWithCorrectParameter("-scene", "sorter"))
            Scenes.Sorter();
        else if (ArgumentChecker.IsLaunchedWithCorrectParameter("-scene", "soccer"))
            Scenes.Soccer();
        else
        {
            Console.WriteLine("usage: example -scene=arm|sorter|soccer");
            return 1;
        }

        // ReadLine blocks, so it waits on a pool thread while this thread keeps calling Frame;
        // every scene message therefore runs on this one thread, and the loop only polls the task
        // for completion.
        var enter = Task.Run(() => Console.ReadLine());
        while (!enter.IsCompleted)
        {
            PlayerLoop.Frame();
            // Frame sets deltaTime from the real time between calls, not from this sleep. A slow
            // frame still moves things by the time that passed, up to a third of a second.
            Thread.Sleep(16);
        }
        // Quit runs OnApplicationQuit on every behaviour and then destroys every object in the
        // scene, so a scene's OnDestroy code runs before the process exits with 0.
        PlayerLoop.Quit();
        return 0;
    }
}

/// <summary>Builds each scene's objects as the Unity scene holds them; a field that the scene sets
/// no array for gets an empty one, as Unity gives it.</summary>
public static class Scenes
{
    /// <summary>
    /// These pins are given to the sorter's output devices. The five pushers take FirstPusherPin +
    /// i, that is 3 to 7, so OrderPin 8 is the first pin after the last pusher.
    /// </summary>
    public const int GeneratorPin = 2;
    public const int FirstPusherPin = 3;
    public const int OrderPin = 8;

    /// <summary>
    /// The GameObject constructor's default puts the new object in the player loop's scene, so the
    /// component gets Start and Update from the next Frame on.
    /// </summary>
    static T Add<T>(string name) where T : Component, new()
    {
        return new GameObject(name).AddComponent<T>();
    }

    public static ServoArmServer Arm()
    {
        var servos = new ServoMover[3];
        for (int i = 0; i < servos.Length; i++)
            servos[i] = Add<ServoMover>("Servo " + i);
        servos[0].axis = 1; // the base turns about the vertical axis

        var server = Add<ServoArmServer>("Server");
        server.servos = servos;
        server.sensors = new Sensor[0];
        server.outputDevices = new OutputDevice[0];
        // The server and PositionFeedback get the same array object, so both see the same three
        // servos.
        Add<PositionFeedback>("Position Feedback").armObjects = servos;
        return server;
    }

    public static ServoArmServer Sorter()
    {
        // Passing false keeps the prefab out of the scene, so no frame runs its Candy. Instantiate
        // copies all four components into objects that are in the scene.
        var candyPrefab = new GameObject("Candy", false);
        candyPrefab.AddComponent<Candy>();
        candyPrefab.AddComponent<SpriteRenderer>();
        candyPrefab.AddComponent<Rigidbody2D>();
        candyPrefab.AddComponent<Collider2D>();

        var generator = Add<CandyGenerator>("Candy Generator");
        generator.pin = GeneratorPin;
        // Five colours. The chute checkers made below get candyIndex 0 to 4 and this generator,
        // one index for each entry here.
        generator.potentialColors = new[]
        {
            new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255),
            new Color32(255, 255, 0, 255), new Color32(255, 128, 0, 255),
        };
        generator.errorColor = new Color32(128, 64, 0, 255);
        generator.candyPrefab = candyPrefab;

        // The order matters: server.sensors takes these three first, so sensors[0], [1] and [2]
        // are R, G and B, and the order switch added later is sensors[3].
        var rgb = new[] { Add<Sensor>("R"), Add<Sensor>("G"), Add<Sensor>("B") };
        Add<ColorSensor>("Color Sensor").rgbSensors = rgb;

        var pushers = new SolenoidPusher[5];
        var checkers = new CandyChecker[5];
        for (int i = 0; i < 5; i++)
        {
            pushers[i] = Add<SolenoidPusher>("Pusher " + i);
            pushers[i].pin = FirstPusherPin + i;
            // The rod is its own object, parented to the pusher. Transform.position adds the
            // parent's position, so the rod's localPosition is measured from the pusher.
            pushers[i].childPusher = new GameObject("Pusher " + i + " Rod").transform;
            pushers[i].childPusher.parent = pushers[i].transform;
            checkers[i] = Add<CandyChecker>("Chute " + i);
            checkers[i].candyIndex = i;
            checkers[i].cGen = generator;
        }

        var orderChecker = Add<OrderChecker>("Order");
        orderChecker.pin = OrderPin;
        orderChecker.colorCheckers = checkers;
        orderChecker.screenLeft = new Vector3(-2, 4, 0);
        orderChecker.loadingPosition = new Vector3(0, 4, 0);
        orderChecker.screenRight = new Vector3(2, 4, 0);
        // The switch sits on the Order object itself, not on an object of its own.
        var orderSwitch = orderChecker.gameObject.AddComponent<Sensor>();

        Add<ErrorChecker>("Disposal");
        // Of the two ErrorCheckers, only this one has isErrorDisposal set.
        Add<ErrorChecker>("Error Disposal").isErrorDisposal = true;
        Add<GravityFlipper>("Gravity Flipper");
        var qualityChecker = Add<QualityChecker>("Quality Checker");
        qualityChecker.qcLight = Add<SpriteRenderer>("Quality Light");
        qualityChecker.okLight = new Color32(0, 255, 0, 255);
        qualityChecker.errorLight = new Color32(255, 0, 0, 255);

        var server = Add<ServoArmServer>("Server");
        server.servos = new ServoMover[0];
        server.sensors = rgb.Concat(new[] { orderSwitch }).ToArray();
        // The device order is fixed: generator at 0, pushers at 1 to 5, order checker at 6. The
        // tests cast outputDevices[0] and [1] by these positions.
        server.outputDevices = new OutputDevice[] { generator }.Concat(pushers).Concat(new[] { orderChecker }).ToArray();
        server.orderChecker = orderChecker;
        return server;
    }

    public static TCPTestServer Soccer()
    {
        var ball = Add<PositionTracker>("Ball");
        ball.gameObject.AddComponent<JoystickFollower>();
        var shoe = Add<PositionTracker>("Shoe");
        shoe.moveableObj = true;
        // The shoe's Rigidbody goes into the field mb. Its MovePosition sets the transform's
        // position at once.
        shoe.mb = shoe.gameObject.AddComponent<Rigidbody>();

        var server = Add<TCPTestServer>("Server");
        server.soccerBall = ball;
        server.soccerShoe = shoe;
        return server;
    }
}
