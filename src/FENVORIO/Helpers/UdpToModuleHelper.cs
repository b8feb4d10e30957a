using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using FENVORIO.Models;

namespace FENVORIO.UDP_toDelete
{
    /// <summary>
    /// Helper class for UDP communications.
    /// </summary>
    public static class UDP_Komunikace
    {
        // Private Variables ---------------------------------------------------------------------------
        private static bool _IsConnected = false;                                       // Flag indicating if UDP is connected
        private static string _CommandToSend = string.Empty;                            // Command to send via UDP
        private static string _Response = string.Empty;                                 // Received response from UDP
        private static string _ResponseValue = string.Empty;                            // Value of the received response
        private static bool _NewResponse = false;                                       // Flag indicating a new response has been received
        /// <summary>
        /// Replaced by UDP_Klient_Start each time Init_UDP_Komunikace runs. All callers share this
        /// one static client.
        /// </summary>
        private static UdpClient _MyUdpClient = new UdpClient();                        // UDP client instance
        private static string _MyServerIP = string.Empty;                               // IP address of the server
        private static bool _Error = false;                                             // Flag indicating an error occurred
        private static int _MyServerPort = 0;                                           // Port number of the server
        private static bool _ClientStarted = false;                                     // Flag indicating if the client has been started

        // Public Variables ----------------------------------------------------------------------------
        public static bool backCommIsRunning;                                           // Flag indicating if background communication is running
        public static string backCommStatus = string.Empty;                             // Status of background communication
        public static string hwVersion = string.Empty;                                  // Hardware version
        /// <summary>
        /// Set from the SocketException of the last failed client start. It is not cleared when a
        /// later start succeeds.
        /// </summary>
        public static int Chyba_Cislo = 0;                                              // Error code variable
        public static string Chyba_Text = string.Empty;                                 // Error message variable


        // Functions -----------------------------------------------------------------------------------
        /// <summary>
        /// Initialize UDP communication.
        /// </summary>
        /// <param name="UDP_ServerIP">IP address of the server.</param>
        /// <param name="UDP_ServerPort">Port number of the server.</param>
        public static void Init_UDP_Komunikace(string UDP_ServerIP, int UDP_ServerPort)
        {
            _CommandToSend = string.Empty;
            _NewResponse = false;
            _Response = string.Empty;
            _ResponseValue = string.Empty;
            _Error = false;
            _MyServerIP = UDP_ServerIP;
            _MyServerPort = UDP_ServerPort;
            try
            {
                // The old client is closed only if the previous start succeeded.
                if (_IsConnected)
                {
                    _MyUdpClient.Close();
                    _IsConnected = false;
                }
                UDP_Klient_Start();
                int WaitCounter = 0;
                // Delay blocks the calling thread. After a failed start this loop makes 31 passes
                // of 100 ms, holding the caller for about 3.1 s.
                while (!_ClientStarted)
                {
                    if (WaitCounter++ > 30) break;
                    Console.WriteLine("Client Starting ... Counter {0}", WaitCounter);
                    Delay(100);
                }
                _IsConnected = _ClientStarted;

            }
            catch (Exception ex)
            {
                // DisplayAlert's task is not awaited, so the method returns while the alert may
                // still be open.
                Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("CHYBA", ex.TargetSite?.ToString() + "\n\n" + ex.StackTrace + "\n\n" + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Close UDP communication.
        /// </summary>
        public static void Close()
        {
            // _ClientStarted is left as it is. IsConnected reports false until the next init.
            _MyUdpClient.Close();
            _IsConnected = false;
            Console.WriteLine("Probehlo: KONEC Klienta");
        }

        /// <summary>
        /// Check if UDP communication is connected.
        /// </summary>
        /// <returns>True if connected, otherwise False.</returns>
        public static bool IsConnected()
        {
            return _IsConnected;
        }

        /// <summary>
        /// Check if a new response has been received.
        /// </summary>
        /// <returns>True if a new response is received, otherwise False.</returns>
        public static bool NewResponse()
        {
            return _NewResponse;
        }

        /// <summary>
        /// Get the received response and reset the flag for new response.
        /// </summary>
        /// <returns>The received response.</returns>
        public static string Response()
        {
            _NewResponse = false;
            return _Response;
        }

        /// <summary>
        /// Check if an error occurred during UDP communication.
        /// </summary>
        /// <returns>True if an error occurred, otherwise False.</returns>
        public static bool Error()
        {
            return _Error;
        }

        /// <summary>
        /// Start UDP client.
        /// </summary>
        private static void UDP_Klient_Start()
        {
            try
            {
                _ClientStarted = false;
                Console.WriteLine("Před vytvořením UDP klienta.");
                _MyUdpClient = new UdpClient();
                _MyUdpClient.Connect(_MyServerIP, _MyServerPort);
                _ClientStarted = true;
                Console.WriteLine("Po vytvoření UDP klienta.");

            }
            catch (SocketException ex)
            {
                Chyba_Text = ex.Message;
                // NativeErrorCode is the operating system's socket error number.
                Chyba_Cislo = ex.NativeErrorCode;
                Console.WriteLine("Došlo k chybě při vytvoření UDP klienta.");
            }
        }

        /// <summary>
        /// Delay for a specified time.
        /// </summary>
        /// <param name="MiliSekundy">Number of milliseconds to delay.</param>
        public static void Delay(int MiliSekundy)
        {
            // A busy wait: the calling thread spins until the one-shot timer fires on a pool
            // thread. With AutoReset false, Enabled drops to false after that single Elapsed.
            // Delay(100) holds the thread for about 100 ms.
            System.Timers.Timer Wait = new System.Timers.Timer();
            Wait.Interval = MiliSekundy;
            Wait.AutoReset = false;
            Wait.Start();
            do { } while (Wait.Enabled);
        }

        /// <summary>
        /// Send a message via UDP asynchronously.
        /// </summary>
        /// <param name="textToSend">The text to send.</param>
        /// <returns>True if the message is sent successfully, otherwise False.</returns>
        async public static Task<bool> UDP_Send(string textToSend)
        {
            bool UDP_Result = true;
            try
            {
                Console.WriteLine("\n========================================\nSTART ... UDP_Send s parametrem ({0})\n========================================)", textToSend);
                _CommandToSend = textToSend.Trim();
                _Error = false;
                Console.WriteLine("\nZačátek odesílání příkazu {0}", _CommandToSend);
                Byte[] sendBytes = Encoding.ASCII.GetBytes(_CommandToSend);
                if (_MyUdpClient.Client.Connected)
                {
                    int UDP_BytesSend = _MyUdpClient.Send(sendBytes, sendBytes.Length);
                    Console.WriteLine("\nOdesláno {0} bytů.", UDP_BytesSend);
                }
                else
                {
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
        /// Listen for incoming UDP messages.
        /// </summary>
        /// <param name="remoteIpEndPoint">The remote IP endpoint to listen to.</param>
        /// <returns>True if a message is received, otherwise False.</returns>
        public static bool Udp_Listen(IPEndPoint remoteIpEndPoint)
        {
            bool Wait_Result = false;
            try
            {
                if (_IsConnected)
                {
                    // Available is checked first so Receive is only called when a datagram is
                    // already waiting.
                    if (_MyUdpClient.Available > 0)
                    {
                        Byte[] receiveBytes = _MyUdpClient.Receive(ref remoteIpEndPoint);
                        _Response = Encoding.ASCII.GetString(receiveBytes);
                        // Stays true until Response() is called, so NewResponse() reports unread
                        // data until then.
                        _NewResponse = true;
                        Console.WriteLine("\nUDP Receive ... {0}", _Response);
                        Wait_Result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Příjem UDP dat skončil chybou: {0}", ex.Message);
                // The error text is stored in _Response, so a later Response() call returns it.
                _Response = "ERROR:Timeout";
            }
            return Wait_Result;
        }
    }
}
