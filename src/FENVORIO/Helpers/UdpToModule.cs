using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using FENVORIO.Models;

namespace FENVORIO
{
    /// <summary>
    /// Handles UDP communication with a module.
    /// </summary>
    class UdpToModule
    {

        #region Private Variables ------------------------------------------------------------------------------------------
        /// <summary>
        /// Poll period in milliseconds. It is the timer's first due time and its period, and it is
        /// used again to re-arm the timer after each check.
        /// </summary>
        private const int UDP_LISTEN_TIMER_MS = 50;     // Interval for the UDP listener timer (50ms)


        private bool _connected;                        // Flag indicating whether the connection is established

        private string _moduleAddress;                  // IP address of the module
        private int _modulePort;                        // Port number of the module

        /// <summary>
        /// Timer callbacks run on thread-pool threads, so _udpList and the counters below are
        /// touched from there as well as from callers of the public methods.
        /// </summary>
        private Timer _udpTimer;                        // Timer for UDP operations
        private List<string> _udpList;                  // List to store received UDP responses

        private bool _udpIsEnable = true;               // Flag indicating whether UDP communication is enabled

        /// <summary>
        /// Non-zero while a send is in progress. WaitForFreeUdp polls it, so a send only starts
        /// when no other send is running.
        /// </summary>
        private int _tmpCounter;                        // Temporary counter for internal use

        #endregion Private Variables ---------------------------------------------------------------------------------------

        #region Properties -------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the temporary counter as a string representation.
        /// </summary>
        public string TmpCounter => _strCounter;

        /// <summary>
        /// Gets or sets the integer value of the temporary counter.
        /// </summary>
        public int IntCounter
        {
            get => _tmpCounter;
            // Keeps the string form in step with the integer. _tmpCounter is only assigned here,
            // so TmpCounter always matches the last value set.
            set
            {
                _tmpCounter = value;
                _strCounter = _tmpCounter.ToString();
            }
        }
        private string _strCounter = string.Empty;      // String representation of the temporary counter


        #endregion Properties ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Event raised when a UDP response is just received.
        /// </summary>
        public event EventHandler UdpJustReceived;

        /// <summary>
        /// Constructor for the UdpToModule class.
        /// </summary>
        /// <param name="ip">IP address of the module</param>
        /// <param name="port">Port number of the module</param>
        public UdpToModule(string ip, int port)
        {
            // Initialize the module address and port

            _moduleAddress = ip;
            _modulePort = port;

            // Initialize the list to store received UDP responses
            _udpList = new List<string>();

            // Initialize the UDP client
            Init_UDP(_moduleAddress, _modulePort);

            // Dispose the existing UDP timer if it exists
            if (_udpTimer != null)
            {
                _udpTimer.Dispose();
                _udpTimer = null;
            }

            // Create a new UDP timer to periodically check for incoming UDP responses
            _udpTimer = new Timer(new TimerCallback(UdpCheckCallback), null, UDP_LISTEN_TIMER_MS, UDP_LISTEN_TIMER_MS);
        }

        /// <summary>
        /// Destructor for the UdpToModule class.
        /// </summary>
        ~UdpToModule()
        {
            // Dispose the UDP timer
            if (_udpTimer != null)
            {
                _udpTimer.Dispose();
                _udpTimer = null;
            }
        }

        #region Public Functions -------------------------------------------------------------------------------------------

        /// <summary>
        /// Subscribers are called synchronously on the timer thread that received the datagram.
        /// Polling stays paused until they return.
        /// </summary>
        protected virtual void OnUdpJustReceived()
        {
            Console.WriteLine("OnUdpJustReceived activated");
            UdpJustReceived?.Invoke(this, EventArgs.Empty);
        }



        /// <summary>
        /// Checks if there are UDP responses available.
        /// </summary>
        /// <returns>True if there are UDP responses available; otherwise, false.</returns>
        public bool UdpRespAvailable()
        {
            return _udpList.Count() > 0;
        }

        /// <summary>
        /// Gets the next available UDP response.
        /// </summary>
        /// <returns>The next UDP response, if available; otherwise, an empty string.</returns>
        public string GetUdpResp()
        {
            string Result = string.Empty;
            if (_udpList.Count() > 0)
            {
                // Responses are appended by UdpCheckCallback and taken from index 0, so they come
                // out oldest first.
                Result = _udpList[0].ToString();
                _udpList.Remove(Result);
            }
            return Result;
        }

        /// <summary>
        /// Timer callback function to check for incoming UDP responses.
        /// </summary>
        /// <param name="state">Timer state</param>
        private void UdpCheckCallback(object state)
        {
            try
            {
                _udpTimer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                // IPAddress.Any with port 0 accepts a datagram from any sender. Receive overwrites
                // this endpoint with the actual sender.
                if (Udp_Listen(new IPEndPoint(IPAddress.Any, 0)))
                {
                    string resp = Response();
                    Console.WriteLine("UDP_Listen method Received UDP Response :" + resp);

                    // Responses of 9 characters or fewer are consumed and dropped. They are not
                    // queued, not acknowledged and raise no event.
                    if (resp.Length > 9)
                    {
                        _udpList.Add(resp);
                        // The acknowledgement key is the text up to the second space. For "AB 12
                        // rest", IndexOfRepeatedChar returns 5 and the key is "AB 12".
                        _udpHandshake.ReceivingAcq(resp.Substring(0, CommonFunc.IndexOfRepeatedChar(resp, ' ', 2)));
                        // Raised after the response is queued, so a handler can already read it
                        // through GetUdpResp.
                        OnUdpJustReceived();
                    }
                }
                _udpTimer?.Change(UDP_LISTEN_TIMER_MS, UDP_LISTEN_TIMER_MS);
            }
            catch (SocketException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sends a UDP command and registers its expected response.
        /// </summary>
        /// <param name="udpToSend">The UDP command to send</param>
        /// <param name="udpExpectedResponse">The expected UDP response</param>
        public async Task SendUdp(string udpToSend, string udpExpectedResponse)
        {
            try
            {
                // Failures in the send path are shown as an alert and are not passed to the
                // caller.
                await UdpSendAndWaitForResponse(udpToSend, udpExpectedResponse);
            }
            catch (Exception ex)
            {
                CommonFunc.ShowAlertNoAsync("CHYBA", ex.TargetSite?.ToString() + "\n\n" + ex.StackTrace + "\n\n" + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Waits until no other UDP command is being sent.
        /// </summary>
        private async Task WaitForFreeUdp()
        {
            Console.WriteLine("Waiting for free UDP");
            // Checks every 100 ms with no upper limit. Returns at once when no send is in
            // progress.
            while (IntCounter > 0)
            {
                await Task.Delay(100); // Wait for 100 milliseconds
                Console.WriteLine("\t ... Waiting for free UDP");
            }
        }

        /// <summary>
        /// Sends a UDP command and registers its expected response in the handshake collection.
        /// </summary>
        /// <param name="udpCommand">The UDP command to send</param>
        /// <param name="udpAcq">The expected UDP response</param>
        private async Task UdpSendAndWaitForResponse(string udpCommand, string udpAcq)
        {
            try
            {
                Console.WriteLine("  ");
                Console.WriteLine("***********************************************");
                Console.WriteLine("START Procedure UdpSendAndWaitorResopnse in:{0}", this);

                // While UDP is disabled, the call returns without sending or registering anything.
                if (_udpIsEnable)
                {
                    // Waiting for free UDP
                    Console.WriteLine("Start waiting for free UDP");
                    await WaitForFreeUdp();
                    Console.WriteLine("Finish waiting for free UDP");

                    // Increment the counter to lock another sending request
                    IntCounter++;


                    Console.WriteLine("Before sending UDP command");

                    // Add the command to the Collection
                    _udpHandshake.SendingCommand(udpCommand, udpAcq, 4);

                    // Send UDP
                    await UDP_Send(udpCommand);
                    Console.WriteLine("After sending UDP command");

                    // Decrement the counter to enable next command
                    IntCounter--;
                }
            }
            catch (Exception ex)
            {
                await CommonFunc.ShowAlert("CHYBA", ex.TargetSite?.ToString() + "\n\n" + ex.StackTrace + "\n\n" + ex.Message, "OK");
            }
        }


        
        #endregion Public Functions ----------------------------------------------------------------------------------------

        #region Private Functions ------------------------------------------------------------------------------------------

        // Private Variables ---------------------------------------------------------------------------
        private string _CommandToSend = string.Empty;                           // Variable to store the command to be sent
        private string _Response = string.Empty;                                // Variable to store the received response
        private string _ResponseValue = string.Empty;                           // Variable to store the response value
        private bool _NewResponse = false;                                      // Flag indicating if a new response has been received
        private UdpClient _MyUdpClient = new();                                 // UDP client instance
        private bool _IsConnected;                                              // Flag indicating if the UDP client is connected
        private string _MyServerIP = string.Empty;                              // Variable to store the server IP address
        private bool _Error = false;                                            // Flag indicating if an error occurred
        private int _MyServerPort = 0;                                          // Variable to store the server port number
        private bool _ClientStarted = false;                                    // Flag indicating if the UDP client has been started
        public bool backCommIsRunning;                                          // Flag indicating if the background communication is running
        public string backCommStatus = string.Empty;                            // Variable to store the background communication status


        UdpHandshake _udpHandshake = new UdpHandshake();



        // Functions -----------------------------------------------------------------------------------

        /// <summary>
        /// Starts the UDP client.
        /// </summary>
        private void UDP_Klient_Start()
        {
            try
            {
                // Cleared first so that a failed Connect leaves it false, which Init_UDP then
                // copies into _IsConnected.
                _ClientStarted = false;
                Console.WriteLine("Před vytvořením UDP klienta.");
                _MyUdpClient = new UdpClient();
                // Connect on a UDP socket only fixes the default remote endpoint and sends
                // nothing. Success does not show that the module is reachable.
                _MyUdpClient.Connect(_MyServerIP, _MyServerPort);
                _ClientStarted = true;
                Console.WriteLine("Po vytvoření UDP klienta.");
            }
            catch (SocketException)
            {
                Console.WriteLine("Došlo k chybě při vytvoření UDP klienta.");
            }
        }

        /// <summary>
        /// Initializes the UDP client.
        /// </summary>
        /// <param name="UDP_ServerIP">The IP address of the UDP server.</param>
        /// <param name="UDP_ServerPort">The port number of the UDP server.</param>
        public void Init_UDP(string UDP_ServerIP, int UDP_ServerPort)
        {
            // Resets the per-session state before the client is replaced.
            _CommandToSend = string.Empty;
            _NewResponse = false;
            _Response = string.Empty;
            _ResponseValue = string.Empty;
            _Error = false;
            _MyServerIP = UDP_ServerIP;
            _MyServerPort = UDP_ServerPort;
            try
            {
                // The previous client is closed only if the last start succeeded.
                if (_IsConnected)
                {
                    _MyUdpClient.Close();
                    _IsConnected = false;
                }
                UDP_Klient_Start();
                int WaitCounter = 0;
                // UDP_Klient_Start is synchronous, so _ClientStarted is already final here. The
                // loop only runs after a failed start and gives up after 31 passes.
                while (!_ClientStarted)
                {
                    if (WaitCounter++ > 30) break;
                    Console.WriteLine("Client Starting ... Counter {0}", WaitCounter);
                    Task.Delay(100);
                }
                // Udp_Listen receives only while this flag is set.
                _IsConnected = _ClientStarted;
            }
            catch (Exception ex)
            {
                CommonFunc.ShowAlert("CHYBA", ex.TargetSite?.ToString() + "\n\n" + ex.StackTrace + "\n\n" + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Sends a UDP message asynchronously.
        /// </summary>
        /// <param name="textToSend">The text to send via UDP.</param>
        /// <returns>True if the message was sent successfully, otherwise False.</returns>
        async public Task<bool> UDP_Send(string textToSend)
        {
            bool UDP_Result = true;
            try
            {
                Console.WriteLine("\n========================================\nSTART ... UDP_Send s parametrem ({0})\n========================================)", textToSend);
                // The text is trimmed, then ASCII-encoded, which turns any non-ASCII character
                // into '?'.
                _CommandToSend = textToSend.Trim();
                _Error = false;
                Console.WriteLine("\nZačátek odesílání příkazu {0}", _CommandToSend);
                Byte[] sendBytes = Encoding.ASCII.GetBytes(_CommandToSend);
                // Connected is true after a successful Connect. When it is false, the failure is
                // recorded as text instead of thrown.
                if (_MyUdpClient.Client.Connected)
                {
                    int UDP_BytesSend = _MyUdpClient.Send(sendBytes, sendBytes.Length);
                    Console.WriteLine("\nOdesláno {0} bytů.", UDP_BytesSend);
                }
                else
                {
                    // The failure text is kept in _ResponseValue. Callers only see the false
                    // result.
                    _ResponseValue = "ERROR:No client connected.";
                    UDP_Result = false;
                };
            }
            catch (Exception ex)
            {
                _ResponseValue = "ERROR:" + ex.Message;
                UDP_Result = false;
            }
            return UDP_Result;
        }

        /// <summary>
        /// Listens for UDP messages.
        /// </summary>
        /// <param name="remoteIpEndPoint">The remote IP endpoint.</param>
        /// <returns>True if the message is received successfully.</returns>
        public bool Udp_Listen(IPEndPoint remoteIpEndPoint)
        {
            bool Wait_Result = false;
            try
            {
                if (_IsConnected)
                {
                    // Available is checked first, so Receive is only called when a datagram is
                    // waiting and does not block the timer thread.
                    if (_MyUdpClient.Available > 0)
                    {
                        Byte[] receiveBytes = _MyUdpClient.Receive(ref remoteIpEndPoint);
                        _Response = Encoding.ASCII.GetString(receiveBytes);
                        Console.WriteLine("\nUDP Receive ... {0}", _Response);
                        Wait_Result = true;
                    }
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine("Příjem UDP dat skončil chybou: {0}", ex.Message);
                // Any receive error is recorded under this fixed text. The false return makes the
                // callback ignore it.
                _Response = "ERROR:Timeout";
            }
            return Wait_Result;
        }

        /// <summary>
        /// Returns the response to a UDP request and sets the NewResponse flag to false.
        /// </summary>
        /// <returns>The response to a UDP request.</returns>
        public string Response()
        {
            // Returns the last datagram received. The same text comes back again until the next
            // Receive overwrites it.
            _NewResponse = false;
            return _Response;
        }
        #endregion Private Functions ---------------------------------------------------------------------------------------
    }
}
