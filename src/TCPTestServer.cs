/*
 * Runs a test TCP server on localhost port 8052 that reads ASCII text commands on a background
 * thread. A message containing G is treated as G-code, and a G0 with X and Y words sets a fast
 * target on soccerShoe. M100 and M101 reply with soccerBall's scaled x or z as a 4-byte big-endian
 * float. It serves one client at a time until that client closes. It listens on the same address
 * and port as ServoArmServer, so starting either one while the other is listening fails with a
 * SocketException.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using System.Text;
using System.Linq;
using System.IO;

public class TCPTestServer : MonoBehaviour
{
    public PositionTracker soccerBall;
    public PositionTracker soccerShoe;
    #region private members 	
    /// <summary> 	
    /// TCPListener to listen for incomming TCP connection 	
    /// requests. 	
    /// </summary> 	
    private TcpListener tcpListener;
    /// <summary> 
    /// Background thread for TcpServer workload. 	
    /// </summary> 	
    private Thread tcpListenerThread;
	
    /// <summary> 	
    /// Create handle to connected tcp client. 	
    /// </summary> 	
    private TcpClient connectedTcpClient;
    #endregion
	
	// Use this for initialization
	void Start ()
    {
		// Start TcpServer background thread 		
		tcpListenerThread = new Thread (new ThreadStart(ListenForIncommingRequests));
		// A background thread does not keep the process alive once the main thread ends.
		tcpListenerThread.IsBackground = true;
		tcpListenerThread.Start();
	}
	
	// Update is called once per frame
	void Update ()
    {

    }
	
	void OnDestroy ()
    {
        // Aborts the thread before stopping the listener, so the thread never accepts on a stopped
        // listener, and the port is released.
		tcpListenerThread.Abort();
        tcpListener.Stop();
	}
	
	/// <summary> 	
	/// Runs in background TcpServerThread; Handles incomming TcpClient requests 	
	/// </summary> 	
	private void ListenForIncommingRequests () {
		try { 			
			// Create listener on localhost port 8052. 			
			tcpListener = new TcpListener(IPAddress.Parse("127.0.0.1"), 8052); 			
			tcpListener.Start();             
			Debug.Log("Server is listening");

			Byte[] bytes = new Byte[1024];
			while (true)
            { 				
                // Blocks until a client connects; the next client is accepted only after this one
                // disconnects.
                using (connectedTcpClient = tcpListener.AcceptTcpClient())
                { 				
					// Get a stream object for reading and writing 					
					try {
					using (NetworkStream stream = connectedTcpClient.GetStream())
                    { 						
						int length;                        
						// Read returns 0 when the client closes, which ends the session.
						while ((length = stream.Read(bytes, 0, bytes.Length)) != 0)
                        {
							var incomingData = new byte[length];
							Array.Copy(bytes, 0, incomingData, 0, length);  										
							// The whole chunk is decoded as one message, so a single Read may hold
							// part of a command or several commands.
							string clientMessage = Encoding.ASCII.GetString(incomingData);
							Debug.Log("client message received as: " + clientMessage);

                            // This is checked first, so any message containing a G is handled as
                            // G-code, even if it also contains M100.
                            if (clientMessage.Contains("G"))
                            {
                                //do gcode stuff
                                String[] split = clientMessage.Split(' ');
                                foreach (var x in split)
                                {
                                    Debug.Log(x);
                                }
                                if (split[0].Contains("G0"))
                                {
                                    // For example, "G0 X3.5 Y2" splits into G0, X3.5 and Y2, which
                                    // gives SetNewFastTarget(3.5, 2); Parse reads a dot as the
                                    // decimal point in any culture and accepts trailing whitespace
                                    // such as a newline.
                                    soccerShoe.SetNewFastTarget(System.Single.Parse(split[1].Replace("X", ""), System.Globalization.CultureInfo.InvariantCulture), System.Single.Parse(split[2].Replace("Y", ""), System.Globalization.CultureInfo.InvariantCulture));
                                }

                            }
                            else if(clientMessage.Contains("M100"))
                            {
                                //return X position
                                SendTcpMessage(soccerBall.x / 14);
                            }
                            else if (clientMessage.Contains("M101"))
                            {
                                // The table's Y is the ball's z; it is divided by 29, while X is divided by 14.
                                SendTcpMessage(soccerBall.z / 29);
                            }
                        }
                    }
					}
					catch (Exception e) {
						// A client that drops the connection, or a G0 without X and Y numbers, ends only
						// this session; the loop goes on to accept the next client.
						Debug.Log("Client session ended: " + e.ToString());
					}
				}
			}
		}
		catch (SocketException socketException) {
			// The thread ends after this log and does not restart the listener.
			Debug.Log("SocketException " + socketException.ToString());
		}
	}

    /// <summary>
    /// BinaryWriter writes a float as 4 little-endian bytes, and reversing them makes the value
    /// big-endian; for example, 1.0 becomes 3F 80 00 00.
    /// </summary>
    private void SendTcpMessage(float serverMessage)
    {
        if (connectedTcpClient == null)
        {
            Debug.Log("Returning?...");
            return;
        }

        try
        {
            Debug.Log("Starting send...");
            NetworkStream stream = connectedTcpClient.GetStream();
            if (stream.CanWrite)
            {
                Debug.Log("Can write!");
                MemoryStream memoryStream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(memoryStream);
                writer.Write(serverMessage);
                writer.Flush();
                byte[] serverMessageAsByteArray = memoryStream.ToArray();
                Array.Reverse(serverMessageAsByteArray);
                // Sends exactly 4 bytes, the size of the float written.
                stream.Write(serverMessageAsByteArray, 0, 4);
                Debug.Log("Server sent his message - should be received by client");
            }
        }
        catch (SocketException socketException)
        {
            Debug.Log("Socket exception: " + socketException);
        }
    }
}
