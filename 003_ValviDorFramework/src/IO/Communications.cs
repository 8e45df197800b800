using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// Abstract class to provide message based communications for an instrument. 
    /// This class assumes messages are sent and received as bytes of data through
    /// a reliable (e.g. TCPIP or RS232) connection.
    /// The implementation of the communications is specified by <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">A type inheriting from IMessage, defining the message format.</typeparam>
    public abstract class Communications<T> where T : IMessage, new()
    {
        /// <summary>
        /// The default time interval in milliseconds to wait for a response to a message sent.
        /// </summary>
        const int RX_TIMEOUT = 10000;
        /// <summary>
        /// The com port
        /// </summary>
        ITransport port = null;
        /// <summary>
        /// FIFO queue to hold incoming messages not processes (e.g. OOB)
        /// </summary>
        Queue msgQueue = new Queue();
        /// <summary>
        /// Signals that an 'out of bounds' message is received when processing messages
        /// </summary>
        AutoResetEvent msgEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set true to simulate the instrument
        /// </summary>
        public bool Simulate = false;
        /// <summary>
        /// Manual reset event that signals to abort receive
        /// </summary>
        ManualResetEvent abortEvent = new ManualResetEvent(false);
        /// <summary>
        /// The background thread that runs to pull messages off the queue and process them.
        /// </summary>
        Thread recvThread = null;
        /// <summary>
        /// 'Out of bounds' simulator timer to send OOB messages at an interval, 
        /// to simulate, e.g. height bursts.
        /// </summary>
        System.Timers.Timer oobSimulator = new System.Timers.Timer();
        /// <summary>
        /// Command for OOB message
        /// </summary>
        byte oobCommand;
        /// <summary>
        /// Waitable timer whose Event is the third handle in RecvMessage's WaitAny, so a reply wait
        /// ends with the timeout status once rxTimeout elapses.
        /// </summary>
        WaitableTimer recvTimout = new WaitableTimer();
        /// <summary>
        /// The time to wait for a response before returning a timeout error.
        /// </summary>
        protected int rxTimeout = RX_TIMEOUT;
        /// <summary>
        /// The packetizer/unpacketizer (converts to/from packets of bytes) for the message implementation.
        /// </summary>
        IPacketizer<T> Packetizer;
        /// <summary>
        /// Number of messages to sent simultaneously during the OOB simulation.
        /// </summary>
        protected int oobBurst = 1;
        /// <summary>
        /// True to abort receive if OOB is received.
        /// </summary>
        bool abortReceive = false;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="packetizer">The message specific packetizer/unpacketizer to use.</param>
        public Communications(IPacketizer<T> packetizer)
        {
            // The packetizer is kept as given and never checked for null here, so DataReceived,
            // SendMessage and DebugComms assert on it at use instead.
            Packetizer = packetizer;
            // The elapsed handler is wired once here, so StartOutOfBoundsSimulator only needs to
            // set the command and interval and start the timer.
            oobSimulator.Elapsed += new System.Timers.ElapsedEventHandler(oobSimulator_Elapsed);
        }

        /// <summary>
        /// The transport layer used to send and receive data (e.g. COM port or TCP/IP socket).
        /// Note: this can only be set once.
        /// </summary>
        public ITransport TransportLayer
        {
            get { return port; }
            set
            {
                // A second assignment would attach comPort_DataReceived a second time and unpack
                // the same data twice, so replacing the transport is refused.
                if (port != null)
                    throw new InvalidOperationException("Transport layer already defined!");
                port = value;
                // Subscribing here means every received chunk is unpacked and queued for the life
                // of this object, whether or not a send or monitor is waiting.
                port.DataReceived += new TransportDataReceivedEventHandler(comPort_DataReceived);
            }
        }

        /// <summary>
        /// Indicates whether the com port is open.
        /// </summary>
        public bool IsOpen { get { return Simulate || port.IsOpen; } }

        /// <summary>
        /// Closes the com port and receive monitor.
        /// </summary>
        public void Close()
        {
            // The monitor thread is stopped before the port closes so it is not left blocked on
            // events that will never be signalled again.
            StopReceiveMonitor();
            StopOutOfBoundsSimulator();
            if (port != null)
                port.Close();
        }

        /// <summary>
        /// Opens the com port.
        /// </summary>
        /// <returns>True if the port is open, false otherwise.</returns>
        public bool Open()
        {
            if (Simulate)
                return true;
            if (port == null)
                return false;
            return port.Open();
        }

        /// <summary>
        /// Callback event for when data is available on the com port. Unpackets data into
        /// messages and enqueues on receive queue. If one or more messages are present on 
        /// the queue, set the message signal event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void comPort_DataReceived(object sender, TransportDataReceivedEventArgs e)
        {
            // Packets are unpacked in a loop, because one chunk can hold several complete packets;
            // any trailing partial packet stays in e.Buffer with e.BufSize cut down by the
            // unpacker.
            Trace.Assert(Packetizer != null);
            if (!port.IsOpen)
                return;
            T msg;
            while (Packetizer.Unpack(e.Buffer, ref e.BufSize, out msg))
            {
                DebugComms(msg);
                // Enqueue goes through the synchronized wrapper because this handler runs on the
                // transport's thread while RecvMessage or the monitor thread dequeues.
                Queue.Synchronized(msgQueue).Enqueue(msg);
                // AutoResetEvent wakes exactly one waiter, so only one of RecvMessage or the
                // monitor thread should be waiting on it at a time.
                msgEvent.Set();
            }
        }

        /// <summary>
        /// Virtual function called to process Out Of Bounds messages (events) from the instrument.
        /// Override to implement.
        /// </summary>
        /// <param name="msg">Received message to be processed</param>
        protected virtual void OnOOBMessageReceived(T msg)
        {
        }

        /// <summary>
        /// Gets a message specific error message for a given code.
        /// </summary>
        /// <param name="code">The error code to process</param>
        /// <returns>A descriptive error message string</returns>
        public string GetErrorMessage(ushort code)
        {
            // A throwaway message is built only because IMessage supplies the error text; the
            // new() constraint on T makes this possible.
            T msg = new T();
            return msg.GetErrorMessage(code);
        }

        /// <summary>
        /// Main method of the receive thread. Monitors a queue and waits for 
        /// the queue to be signalled before processing the queue.
        /// </summary>
        void MonitorRecvQueue()
        {
            WaitHandle[] Events = new WaitHandle[] { msgEvent, abortEvent };
            bool loop = true;
            while (loop)
            {
                // Index 0 is msgEvent and anything else is abortEvent, so the array order must
                // match the cases below.
                switch (WaitHandle.WaitAny(Events))
                {
                    case 0:
                        // The whole queue is drained on each signal, since one auto-reset signal
                        // may stand for several enqueued messages.
                        while (Queue.Synchronized(msgQueue).Count > 0)
                        {
                            // Process messages
                            T msg = (T)Queue.Synchronized(msgQueue).Dequeue();
                            OnOOBMessageReceived(msg);
                            // exit if abort OOB receive
                            if (abortReceive)
                            {
                                loop = false;
                                break;
                            }
                        }
                        break;
                    default:
                        loop = false;
                        break;
                } // switch
            } // while (loop)
            // abortEvent is manual-reset, so it stays set until cleared here; otherwise the next
            // monitor or RecvMessage wait would end at once.
            abortEvent.Reset(); // reset for next receive
        } // MonitorRecvQueue

        /// <summary>
        /// Starts the background receive queue monitor thread.
        /// </summary>
        protected void StartReceiveMonitor()
        {
            // Only one monitor thread may run, because two threads would compete for msgEvent and
            // the queue.
            if (recvThread != null && recvThread.IsAlive)
                throw new Exception("Monitor already active");
            // The flag must be cleared before the thread starts or the new loop would quit after
            // its first message.
            abortReceive = false;
            recvThread = new Thread(new ThreadStart(MonitorRecvQueue));
            recvThread.Start();
        }

        /// <summary>
        /// Stops the background receive queue monitor thread and waits for it to die.
        /// </summary>
        public void StopReceiveMonitor()
        {
            abortReceive = true;
            if (recvThread != null && recvThread.IsAlive)
            {
                abortEvent.Set();
                // Busy-waits on the thread and spins a CPU core until MonitorRecvQueue returns.
                do { } while (recvThread.IsAlive);
                // The monitor may have reset the event before it was set here.
                abortEvent.Reset();
            }
            recvThread = null;
        }

        /// <summary>
        /// Starts the OOB simulator with a command and interval.
        /// </summary>
        /// <param name="cmd">The command that will be simulated.</param>
        /// <param name="interval">The time in milliseconds to wait between OOB simulated messages.</param>
        protected void StartOutOfBoundsSimulator(byte cmd, double interval)
        {
            oobCommand = cmd;
            // Interval is in milliseconds; with oobBurst = 3 and an interval of 500, six simulated
            // messages are queued per second.
            oobSimulator.Interval = interval;
            oobSimulator.Start();
        }

        /// <summary>
        /// Stops the OOB simulator thread.
        /// </summary>
        protected void StopOutOfBoundsSimulator()
        {
            oobSimulator.Stop();
        }

        /// <summary>
        /// Virtual method to receive a message. This method waits for a set timeout time,
        /// then returns a timeout status on fail.
        /// A specific message can be found in the message data by 
        /// setting a 'data' and 'cmd' before return)
        /// </summary>
        /// <param name="cmd">The command that ios expected, derived from the last message sent.</param>
        /// <param name="data">Any data associated with the command.</param>
        /// <returns>Message specific status error code, 0=no error.</returns>
        protected virtual ushort RecvMessage(byte cmd, ref byte[] data)
        {
            // The order of handles matters: index 0 is the message queue; abort and timeout both
            // land in the default case.
            WaitHandle[] Events = new WaitHandle[] { msgEvent, abortEvent, recvTimout.Event };
            bool loop = true;
            // Status starts at timeout, so an abort or an expired timer returns
            // STATUS_RESPONSE_TIMEOUT unless a matching reply has set it.
            ushort status = ErrorCodes.STATUS_RESPONSE_TIMEOUT;
            recvTimout.Start(rxTimeout);
            while (loop)
            {
                switch (WaitHandle.WaitAny(Events))
                {
                    case 0: // OOB message queue
                        // Messages whose command differs from cmd are dequeued and dropped here,
                        // so they never reach OnOOBMessageReceived.
                        while (Queue.Synchronized(msgQueue).Count > 0)
                        {
                            T msg = (T)Queue.Synchronized(msgQueue).Dequeue();
                            // Replies are matched by command byte only, so an unrequested message
                            // carrying the same command is taken as the reply.
                            if (msg.Command == cmd)
                            {
                                data = msg.Data;
                                status = msg.Status;
                                loop = false;
                                break;
                            }
                        }
                        break;
                    default: // timeout, or abort
                        loop = false;
                        break;
                } // switch
            }
            // The timer is stopped on every exit path so a later wait does not see a stale timeout
            // signal.
            recvTimout.Stop();
            return status;
        }

        /// <summary>
        /// Virtual method to send a message. This method waits for a set timeout time,
        /// then returns a timeout status on fail.
        /// Calls pack function on packetizer, then either simulates, fails if not open
        /// or calls Send() async on com port followed by a call to RecvMessage
        /// to wait for reply/fail/timeout.
        /// </summary>
        /// <param name="cmd">Instrument specific command code</param>
        /// <param name="data">Any associated data with the message.</param>
        /// <param name="raiseException">True to raise an exception on fail.</param>
        /// <returns></returns>
        protected virtual ushort SendMessage(byte cmd, ref byte[] data, bool raiseException)
        {
            Trace.Assert(Packetizer != null);
            ushort result;
            // The port check is skipped when simulating, so a simulated instrument needs no
            // transport at all.
            if (!Simulate && !port.IsOpen)
            {
                result = ErrorCodes.STATUS_PORT_NOT_OPEN;
                if (raiseException)
                    throw new Exception(GetErrorMessage(result));
                else
                    return result;
            }
            // The queue is cleared before sending so a message left from earlier cannot be taken
            // as the reply to this command.
            Queue.Synchronized(msgQueue).Clear(); // remove OOBs from queue
            // Pack runs even when simulating, so the debug trace below shows the packet that would
            // have been sent.
            byte[] packet = Packetizer.Pack(cmd, data);
            if (Simulate)
                Simulator(cmd, data);
            else
                port.Send(packet, 0, packet.Length);
            DebugComms(packet);
            // data is replaced by the reply's payload only when a reply with the same command
            // arrives; after a timeout it keeps what the caller passed in.
            result = RecvMessage(cmd, ref data);
            if (raiseException && result != ErrorCodes.STATUS_OK)
            {
                T msg = new T();
                throw new Exception(msg.GetErrorMessage(result));
            }
            else
                return result;
        }

        /// <summary>
        /// Event used to debug/trace communications activity.
        /// </summary>
        public event DebugCommsEventHandler DebugCommsEvent;
        /// <summary>
        /// Debugs transmitted bytes.
        /// Raises event with byte packet converted to string.
        /// </summary>
        /// <param name="data">The packet sent.</param>
        void DebugComms(byte[] data)
        {
            Trace.Assert(Packetizer != null);
            if (DebugCommsEvent != null)
                DebugCommsEvent(this, new DebugCommsEventArgs(DebugCommsType.Transmit, Packetizer.ToString(data)));
        }
        /// <summary>
        /// Debugs a received message.
        /// Raises event with message converted to string.
        /// </summary>
        /// <param name="msg"></param>
        void DebugComms(T msg)
        {
            if (DebugCommsEvent != null)
                DebugCommsEvent(this, new DebugCommsEventArgs(DebugCommsType.Receive, msg.ToString()));
        }
        /// <summary>
        /// Virtual method to simulate the instrument, using sent data, to create a new
        /// received message.
        /// </summary>
        /// <param name="msg">Message to construct.</param>
        /// <param name="data">Data associated with the command or message.</param>
        protected virtual void OnSimulateReceive(ref T msg, byte[] data)
        {
        }

        /// <summary>
        /// Simulates the instrument. Simulates the sending of a message
        /// to the instrument, and the instrument returning a response.
        /// Creates and enqueues a message then signals that a message is 
        /// available.
        /// </summary>
        /// <param name="cmd">instrument command</param>
        /// <param name="data">command data, if any</param>
        void Simulator(byte cmd, byte[] data)
        {
            // Only Command is preset; status, data and length come from OnSimulateReceive, so the
            // default override yields status 0 and no data.
            T msg = new T();
            msg.Command = cmd;
            OnSimulateReceive(ref msg, data);
            DebugComms(msg);
            Queue.Synchronized(msgQueue).Enqueue(msg);
            msgEvent.Set();
        }

        /// <summary>
        /// OOB simulation timer event. Simulates sending of oobBurst messages.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void oobSimulator_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Each Elapsed call queues oobBurst messages; System.Timers raises Elapsed on a pool
            // thread, so these enqueues run alongside the caller's thread.
            for (int i = 0; i < oobBurst; i++)
                Simulator(oobCommand, null);
        }
    }
}
