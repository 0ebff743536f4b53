using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace Modbus
{
    /// <summary>
    /// The serial link (19200 baud, 8 data bits, even parity, 1 stop bit). Transactions are sent
    /// one at a time, in queue order, by a worker thread, so client events arrive on that thread.
    /// </summary>
    public class ModbusConnection
    {
        private const int                FIRST_BYTE_TIMEOUT = 500;                  // ms to wait for the start of a reply
        private const int                SILENCE_TIMEOUT    = 30;                   // ms of line silence that ends a reply

        private volatile SerialPort      port_             = null;                  // Opened serial port, null when closed
        private Thread                   worker_           = null;                  // Sends the queued transactions
        private Queue<ModbusTransaction> queue_            = new Queue<ModbusTransaction>();
        private int                      lastId_           = 0;                     // Last Id handed out

        public void open(string aPortName)
        {
            SerialPort port = new SerialPort(aPortName, 19200, Parity.Even, 8, StopBits.One);
            port.Handshake = Handshake.None;
            port.Open();
            port_ = port;
            worker_ = new Thread(() => run(port));                                  // Ends when port_ no longer holds this port
            worker_.IsBackground = true;
            worker_.Start();
        }

        /// <summary>
        /// A transaction in flight is dropped without an event; the worker ends at the latest when
        /// its reply wait does.
        /// </summary>
        public void close()
        {
            SerialPort port;
            lock (queue_)
            {
                port = port_;
                port_ = null;
                queue_.Clear();
                Monitor.PulseAll(queue_);                                           // Wake an idle worker
            }
            if (worker_ != null && worker_ != Thread.CurrentThread)                 // Not when called from an event handler
            {
                worker_.Join(2 * FIRST_BYTE_TIMEOUT);
            }
            worker_ = null;
            if (port != null)
            {
                port.Close();
            }
        }

        public bool isConnected()
        {
            SerialPort port = port_;
            return port != null && port.IsOpen;
        }

        // Replies go back through each transaction's sender_, so no client list is kept.
        public void registerClient(ModbusClient aClient)
        {
        }

        public uint getUniqueId()
        {
            return (uint)Interlocked.Increment(ref lastId_);
        }

        public void enqueueTransaction(ModbusTransaction t)
        {
            lock (queue_)
            {
                queue_.Enqueue(t);
                Monitor.Pulse(queue_);
            }
        }

        private void run(SerialPort aPort)
        {
            while (true)
            {
                ModbusTransaction transaction;
                lock (queue_)
                {
                    while (port_ == aPort && queue_.Count == 0)
                    {
                        Monitor.Wait(queue_);
                    }
                    if (port_ != aPort) return;                                     // Closed
                    transaction = queue_.Dequeue();
                }
                transfer(aPort, transaction);
                if (port_ != aPort) return;                                         // Closed meanwhile
                try
                {
                    transaction.sender_.transactionComplete(transaction);
                }
                catch (Exception)                                                   // A faulty event handler must not stop the link
                {
                }
            }
        }

        // Sends the request and reads the reply until the line stays silent.
        private void transfer(SerialPort aPort, ModbusTransaction aTransaction)
        {
            aTransaction.rxCount_ = 0;
            aTransaction.info_.reply_ = ServerReply.NONE;
            try
            {
                aPort.DiscardInBuffer();                                            // Drop a late reply to an earlier request
                aPort.Write(aTransaction.txBuf_, 0, aTransaction.txCount_);
                aPort.ReadTimeout = FIRST_BYTE_TIMEOUT;
                while (aTransaction.rxCount_ < aTransaction.rxBuf_.Length)
                {
                    aTransaction.rxCount_ += aPort.Read(aTransaction.rxBuf_, aTransaction.rxCount_, aTransaction.rxBuf_.Length - aTransaction.rxCount_);
                    aPort.ReadTimeout = SILENCE_TIMEOUT;
                }
            }
            catch (TimeoutException)                                                // Line silent: reply complete
            {
            }
            catch (Exception)                                                       // Port failed or closed: what came is checked below
            {
            }
            // The checksum over a whole frame, its own two bytes included, is 0.
            if (aTransaction.rxCount_ >= 4 && (uint)new Crc16(aTransaction.rxBuf_, aTransaction.rxCount_) == 0)
            {
                aTransaction.info_.reply_ = ServerReply.NORMAL_REPLY;
            }
        }
    }
}
