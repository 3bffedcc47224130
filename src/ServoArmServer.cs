/*
 * Runs a localhost TCP server on a background thread that lets one client at a time drive the
 * scene's servos, output devices, sensors and order checker with single-byte commands. Start
 * launches the listener thread. For each connection, the thread reads chunks of bytes and scans
 * each chunk for command bytes. Depending on the byte, it resets every device, sends back one byte
 * per sensor, moves one servo, forwards a pin write to every output device, or sends back the
 * current order. Replies go to the same client through SendTcpMessage. The thread records its
 * progress in threadedDebugMsgs and nextDebugMsg, and Update writes these to the Unity log on the
 * main thread and then clears them.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Threading;
using System.Net;
using System.Net.Sockets;

public class ServoArmServer : MonoBehaviour
{
    /// <summary>
    /// The command bytes that the read loop matches.
    /// </summary>
    public const byte kInitMachine = 212;
    public const byte kReadSensors = 213;
    public const byte kWriteServos = 214;
    public const byte kWriteDigitalPin = 215;
    public const byte kReadOrder = 216;

    /// <summary>
    /// Event name broadcast through Dispatcher each time an init byte (212) arrives.
    /// </summary>
    public const string kOnMachineInit = "OnMachineInit";
	
	// local server setup
    private TcpListener tcpListener;
    private Thread tcpListenerThread;
    /// <summary>
    /// Assigned by the accept loop and read by SendTcpMessage and OnResetServer, so replies and
    /// resets always reach the client whose commands are being handled.
    /// </summary>
    private TcpClient connectedTcpClient;
	
    /// <summary>
    /// Written by the listener thread without a lock; Update logs it on the main thread and sets it
    /// back to null.
    /// </summary>
    private SocketException nextDebugMsg = null;
    /// <summary>
    /// Appended to by the listener thread and logged and emptied by Update once per frame.
    /// </summary>
    private string threadedDebugMsgs = "";

    /// <summary>
    /// Read timeout in milliseconds; with 10000, a client that sends nothing for 10 seconds makes
    /// Read throw, and the session's catch closes that client.
    /// </summary>
    public int serverTimeoutMs = 10000;

    // control levers
    public ServoMover[] servos;
    /// <summary>
    /// Each sensor value is sent back as one byte, in array order.
    /// </summary>
    public Sensor[] sensors;
    /// <summary>
    /// Every device in this array receives each pin write and each reset.
    /// </summary>
    public OutputDevice[] outputDevices;
    public OrderChecker orderChecker;
	
	// Use this for initialization
	void Start ()
    {
		// A background thread does not keep the process alive once the main thread ends.
		tcpListenerThread = new Thread(new ThreadStart(ListenForIncommingRequests));
		tcpListenerThread.IsBackground = true;
		tcpListenerThread.Start();
	}
	
	// Update is called once per frame
	void Update ()
    {
        // for debugging only, pop threaded messages into main logs
		if (nextDebugMsg != null)
        {
            Debug.Log(nextDebugMsg.ToString());
            nextDebugMsg = null;
        }

        if (threadedDebugMsgs != "")
        {
            Debug.Log(threadedDebugMsgs);
            threadedDebugMsgs = "";
        }

	}

    /// <summary>
    /// Closes only the current client; the listener keeps running, and the next pending connection
    /// is accepted.
    /// </summary>
    public void OnResetServer()
    {
        Debug.Log("Closing client connection");
        connectedTcpClient?.Close();
    }

    private void OnApplicationQuit()
    {
        // Aborts the thread before stopping the listener, so the thread never polls a stopped
        // listener, and the port is released.
        tcpListenerThread.Abort();
        tcpListener.Stop();
    }

    private void ListenForIncommingRequests()
    {
        try
        {
            // Create listener on localhost port 8052. 			
            tcpListener = new TcpListener(IPAddress.Parse("127.0.0.1"), 8052);
            tcpListener.Start();
            threadedDebugMsgs = "Server is listening";
            Byte[] bytes = new Byte[1024];
            // Polls Pending instead of blocking in AcceptTcpClient, sleeping 1 ms between checks.
            while (true)
            {
                if (tcpListener.Pending())
                {
                    // The using block closes the client when its session ends; the field still
                    // refers to it afterwards.
                    using (connectedTcpClient = tcpListener.AcceptTcpClient())
                    {
                        // Get a stream object for reading and writing 			
                        try
                        {
                            using (NetworkStream stream = connectedTcpClient.GetStream())
                            {
                                stream.ReadTimeout = serverTimeoutMs;
                                int length;
                                // The session ends when the client disconnects or Read returns 0
                                // because the peer closed the connection.
                                while (connectedTcpClient.Connected && (length = stream.Read(bytes, 0, bytes.Length)) != 0)
                                {
                                    // Copies only the bytes actually received, because the shared
                                    // buffer may still hold older data beyond length.
                                    var incomingData = new byte[length];
                                    Array.Copy(bytes, 0, incomingData, 0, length);

                                    //num 212 is init candy sorter
                                    //num 213 is read sensor - we respond by querying sensor, send back to python
                                    //num 214 is move servos - reading two bytes later for xxx position
                                    //num 215 is turn on a pin related to wind or laser, only used for sorter
                                    foreach (var x in incomingData)
                                    {
                                        threadedDebugMsgs +=  ("Byte:" + x + "\n");
                                    }
                                    // One chunk may hold several commands, and bytes that match no
                                    // command are passed over; for example, 214, 2, 128 sets servo
                                    // 2 to 128/255, about 0.502, and the two bytes after 214 are
                                    // stepped over, so they are never read as commands.
                                    for (int i = 0; i < incomingData.Length; i++)
                                        if (incomingData[i] == kInitMachine)
                                        {
                                            // Broadcasts first, then resets every servo and output
                                            // device; the devices apply the reset on their own
                                            // next frame.
                                            Dispatcher.Broadcast(kOnMachineInit);
                                            threadedDebugMsgs += "Init Candy Sorter\n";
                                            foreach (var x in servos)
                                                x.ResetPosition();
                                            foreach (var x in outputDevices)
                                                x.ResetPosition();
                                            // Holds the listener thread for 150 ms after a reset,
                                            // so later bytes in the chunk and later reads wait.
                                            Thread.Sleep(150);
                                        }
                                        else if (incomingData[i] == kReadSensors)
                                        {
                                            threadedDebugMsgs += "Read Sensors\n";
                                            var res = new byte[sensors.Length];
                                            for (int j = 0; j < sensors.Length; j++)
                                            {
                                                // The cast to byte is unchecked: 300 wraps to 44.
                                                res[j] = (byte)Mathf.RoundToInt(sensors[j].value);
                                            }

                                            SendTcpMessage(res);
                                        }
                                        else if (incomingData[i] == kWriteServos)
                                        {
                                            threadedDebugMsgs += "Move Servos\n";
                                            // The byte after 214 selects the servo, and the next
                                            // byte divided by 255 gives a position from 0 to 1;
                                            // for example, 255 gives 1.0 and 0 gives 0.
                                            servos[incomingData[i + 1]].SetPosition(incomingData[i + 2] / 255f);
                                            i += 2;
                                        }
                                        else if (incomingData[i] == kWriteDigitalPin)
                                        {
                                            // The pin number and value are the two bytes after
                                            // 215, and the same pair goes to every output device.
                                            threadedDebugMsgs += "Write Digital Pin " + incomingData[i + 1] + ", " + incomingData[i + 2] + "\n";
                                            foreach (var x in outputDevices)
                                            {
                                                x.SetPinState(incomingData[i + 1], incomingData[i + 2]);
                                            }
                                            i += 2;
                                        }
                                        else if (incomingData[i] == kReadOrder)
                                        {
                                            threadedDebugMsgs += "Read Current Order\n";
                                            // Each order entry is cast to one byte, and the whole
                                            // array is sent in one write.
                                            var res = new byte[orderChecker.currentOrder.Length];
                                            for (int j = 0; j < orderChecker.currentOrder.Length; j++)
                                            {
                                                res[j] = (byte)orderChecker.currentOrder[j];
                                            }
                                            SendTcpMessage(res);
                                        }
                                    Thread.Sleep(1);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception during a session, including a read timeout, closes the
                            // client and returns to polling for the next connection.
                            threadedDebugMsgs += "Resetting Server\n";
                            OnResetServer();
                            Thread.Sleep(1);
                            threadedDebugMsgs += (e.ToString() + "\n");
                            continue;
                        }
                    }
                }
                Thread.Sleep(1);
            }
        }
        catch (SocketException socketException)
        {
            // Only a SocketException from creating or running the listener ends the thread; it is
            // handed to Update to log.
            threadedDebugMsgs += ("errored out");
            nextDebugMsg = socketException;
        }
    }


    /// <summary>
    /// Writes the raw bytes to the current client with no length prefix, and returns without
    /// sending if no client has ever connected.
    /// </summary>
    private void SendTcpMessage(byte[] serverMessage)
    {
        if (connectedTcpClient == null)
        {
            Debug.Log("Returning?...");
            return;
        }

        try
        {
            NetworkStream stream = connectedTcpClient.GetStream();
            if (stream.CanWrite)
            {
                stream.Write(serverMessage, 0, serverMessage.Length);
            }
        }
        catch (SocketException socketException)
        {
            // Only SocketException is caught here; other exceptions, such as an IOException from
            // Write, propagate to the session's catch, which resets the client.
            Debug.Log("Socket exception: " + socketException);
        }
    }
}
