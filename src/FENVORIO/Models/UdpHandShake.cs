using System;
using System.Collections.ObjectModel;

namespace FENVORIO.Models
{
    #region  server/client handshake
    /* 1. When Client wants to send UDP Command A, it goes to handshake
     *      C: Command A
     *      C: Expected Respond Command A-ACQ
     * 
     * 2. When client wants to send UDP Command B, it goes to handshake
     *      C: Command A
     *      C: Expected Respond Command A-ACQ
     *      C: Command B
     *      C: Expected Respond Comman B-ACQ
     *      
     * 3. When correct UDP Command A-ACQ has been received, line is deleted from handshake list. The received Respond is processed.
     *      C: Command B
     *      C: Expected Respond Command B-ACQ
     * 
     * 4. When correct UDP command B-ACQ has been received, line is deleted from handshake list. The received Respond is processed.
     *      C: 
     *      C: 
     *      
     *      
     * 5. Sending the same command again increases its retry count. Commands whose retry count exceeds
     *    the maximum number of trials are listed as incorrect commands.
     *      
     *      
     */


    /// <summary>
    /// Represents an item in the UDP handshake collection.
    /// </summary>
    class UdpHandshakeItem
    {
        /// <summary>
        /// Constructs a new instance of UdpHandshakeItem.
        /// </summary>
        public UdpHandshakeItem()
        {
            // Initialize retry counts and maximum trials to default values
            RetryCounts = 0;
            // This is only the default. SendingCommand sets MaxTrials in an object initializer,
            // which runs after this constructor and replaces the 4.
            MaxTrials = 4;
        }

        /// <summary>
        /// Gets or sets the command to be sent via UDP.
        /// </summary>
        public string SendCommand { get; set; }
        /// <summary>
        /// Gets or sets the expected acknowledgment response.
        /// </summary>
        public string ExpectedAcqComm { get; set; }
        /// <summary>
        /// Gets or sets the number of retry attempts.
        /// </summary>
        public int RetryCounts { get; set; } 
        /// <summary>
        /// Gets or sets the maximum number of trials allowed.
        /// </summary>
        public int MaxTrials { get; set; }     
    }

    /// <summary>
    /// Represents a UDP handshake collection.
    /// </summary>
    public class UdpHandshake
    {
        /// <summary>
        /// Items keep insertion order, and the list methods print them in that order.
        /// </summary>
        private Collection<UdpHandshakeItem> _udpHandshake;   // Collection of UDP handshake items

        /// <summary>
        /// Constructs a new instance of UdpHandshake.
        /// </summary>
        public UdpHandshake()
        {
            // Initialize the collection of UDP handshake items
            _udpHandshake = new Collection<UdpHandshakeItem>();
        }

        /// <summary>
        /// Gets the count of UDP handshake items in the collection.
        /// </summary>
        public int Count { get => _udpHandshake.Count; }

        /// <summary>
        /// Adds a UDP command to the handshake collection or increases its retry count if it is already there.
        /// </summary>
        /// <param name="commSend">The command to send.</param>
        /// <param name="acqExp">The expected acknowledgment response.</param>
        /// <param name="maxTrials">The maximum number of trials allowed.</param>
        public void SendingCommand(string commSend, string acqExp, int maxTrials = 4)
        {
            Console.WriteLine("\n\nAdding command {0} to collection. Required acknoledge {1}", commSend, acqExp);

            // Commands match on SendCommand alone. For a repeat, acqExp and maxTrials are ignored,
            // and the stored values stay.
            bool existSameComm = false;
            foreach(UdpHandshakeItem item in _udpHandshake)
            {
                if(commSend == item.SendCommand)
                {
                    // Only the first match is counted. The first send leaves RetryCounts at 0, and
                    // each repeat adds 1.
                    item.RetryCounts++;
                    existSameComm = true;
                    break;
                }
            }

            // A new item starts with RetryCounts 0 and takes maxTrials from the caller.
            if(existSameComm == false)
            _udpHandshake.Add(new UdpHandshakeItem() { SendCommand = commSend, ExpectedAcqComm = acqExp, MaxTrials = maxTrials });

            Console.WriteLine("Total commands in collection: {0}\n", _udpHandshake.Count);

            foreach (UdpHandshakeItem item in _udpHandshake)
            {
                Console.Write("\t");
                Console.WriteLine(item.ExpectedAcqComm);
            }
        }

        /// <summary>
        /// Receives an acknowledgment for a UDP command and removes it from the handshake collection.
        /// </summary>
        /// <param name="acqReceived">The received acknowledgment.</param>
        public void ReceivingAcq(string acqReceived)
        {
            try
            {
                Console.WriteLine("Asked to REMOVE [{0}] command", acqReceived);
                // The loop walks backwards so that RemoveAt does not shift an unvisited item into
                // the current index. Every item with this acknowledgment is removed, not only the
                // first. An unknown acknowledgment removes nothing.
                for (int counter = _udpHandshake.Count - 1; counter >= 0; counter--)
                {
                    if (acqReceived == _udpHandshake[counter].ExpectedAcqComm)
                    {
                        Console.WriteLine("REMOVING item Command [{0}] ACQ [{1}]", _udpHandshake[counter].SendCommand, _udpHandshake[counter].ExpectedAcqComm);
                        _udpHandshake.RemoveAt(counter);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UDP Collection ERROR: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Gets a list of remaining commands in the handshake collection.
        /// </summary>
        /// <returns>A string containing the list of remaining commands.</returns>
        public string ListOfRemainComm()
        {
            String RetComm = string.Empty;
            string addText = string.Empty;
            foreach (UdpHandshakeItem item in _udpHandshake)
            {
                // An item stays pending while RetryCounts <= MaxTrials. With MaxTrials 4, it
                // survives 5 sends (counts 0 to 4) and moves to the incorrect list on the 6th send
                // (count 5).
                if(item.RetryCounts <= item.MaxTrials)
                {
                    // The result is a flat list, as in cmdA;ackA;cmdB;ackB, with no trailing
                    // separator. When nothing qualifies, it is an empty string. Readers must take
                    // the fields in pairs.
                    RetComm += addText;
                    RetComm += item.SendCommand;
                    RetComm += ";";
                    RetComm += item.ExpectedAcqComm;
                    addText = ";";
                }
            }

            return RetComm;
        }

        /// <summary>
        /// Gets a list of incorrect commands in the handshake collection.
        /// </summary>
        /// <returns>A string containing the list of incorrect commands.</returns>
        public string ListOfIncorrectComm()
        {
            String RetComm = string.Empty;
            string addText = string.Empty;

            foreach (UdpHandshakeItem item in _udpHandshake)
            {
                // This is the exact complement of the test in ListOfRemainComm, so each item
                // appears in exactly one of the two lists.
                if (item.RetryCounts > item.MaxTrials)
                {
                    RetComm += addText;
                    RetComm += item.SendCommand;
                    RetComm += ";";
                    RetComm += item.ExpectedAcqComm;
                    addText = ";";
                }
            }

            return RetComm;
        }

        /// <summary>
        /// Deletes a command from the handshake collection.
        /// </summary>
        /// <param name="commToDelete">The command to delete.</param>
        public void DeleteComm(string commToDelete)
        {
            try
            {
                // The loop removes by SendCommand, not by acknowledgment, and drops every match.
                // It walks backwards for the same index-shift reason as ReceivingAcq.
                for (int counter = _udpHandshake.Count - 1; counter >= 0; counter--)
                {
                    if (commToDelete == _udpHandshake[counter].SendCommand)
                    {
                        Console.WriteLine("DELETING incorrect Command [{0}] ACQ [{1}]", _udpHandshake[counter].SendCommand, _udpHandshake[counter].ExpectedAcqComm);
                        _udpHandshake.RemoveAt(counter);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UDP Collection ERROR: {0}", ex.Message);
            }
        }
    }
    #endregion
}
