/*
 * Builds Modbus request frames for one server address, hands them to a linked ModbusConnection,
 * and turns completed transactions back into typed events. A connection must be attached with
 * assignModbusConnection and be connected before any request method runs. Each request method
 * fills a ModbusTransaction's transmit buffer, appends the Crc16 value, takes an Id from the
 * connection, queues the transaction and returns that Id. When a transaction is passed to
 * transactionComplete, it classifies the reply and raises the exception-translation event where
 * needed. It then dispatches on the request's function code to a handler that decodes registers or
 * identification objects and raises the matching event.
 */
using System;

namespace Modbus
{
    public class ModbusClient
    {
        /// <summary>
        /// Set only by assignModbusConnection and null until then; while it is null, every request
        /// method and isConnected throw.
        /// </summary>
        private ModbusConnection         linkedConnection_ = null;                  // Link'ed serial connection
        /// <summary>
        /// Written as the first byte of every request and compared with the first reply byte in
        /// transactionComplete. The value at completion time is the one compared, so changing it
        /// while requests are queued makes their replies count as unmatched.
        /// </summary>
        private byte                     serverAddress_    = 247;                   // Address of the server addressed by this client

        /// <summary>
        /// Leaves the client unlinked; assignModbusConnection has to run before any request can be
        /// built.
        /// </summary>
        public ModbusClient()
        {
            linkedConnection_ = null;
        }

        /// <summary>
        /// Unlike a plain status query, an unassigned connection is reported by throwing rather
        /// than by returning false; once a connection is assigned, the status comes straight from
        /// it.
        /// </summary>
        public bool isConnected()
        {
            if (linkedConnection_ == null)                                          // Not defined connection, client can't be connected
            {
                throw new System.Exception("Not defined connection");
            }
            else
            {
                return linkedConnection_.isConnected();                             // Connection is here, return status
            }
        }

        /// <summary>
        /// The connection is told about this client before the field is stored, so a null argument
        /// throws before the current link changes; calling again replaces the stored link.
        /// </summary>
        public void assignModbusConnection(ModbusConnection aConnection)      // Establish Modbus connection for this client 
        {
            aConnection.registerClient(this);                                   // Register this client with the connection
            linkedConnection_ = aConnection;                                    // Save connection in local variable
        }

        /// <summary>
        /// Every request method calls this first, so a failed check throws before any transaction
        /// is built, queued or given an Id.
        /// </summary>
        private void validateConnection()                                         // Validate connection
        {
            if (linkedConnection_ == null)                                       // No connection defined, throw exception
            {
                throw new System.Exception("Not defined connection");    
            }
            if (!linkedConnection_.isConnected())                                // Not connected, throw exception
            {
                throw new System.Exception("Not connected");
            }
        }

#region Modbus Transaction API

        // Function : 0x03
        public uint readHoldingRegisters(ushort aStartReg, ushort aRegCount)
        {
            // Frame layout is address, function, start high then low byte, count high then low
            // byte, then the checksum. For example, start 0x0102 and count 3 give address,
            // function, 01 02 00 03 and two checksum bytes, so txCount_ ends at 8.
            this.validateConnection();                                          // Throw exception if not connected.
            byte index = 0;
            ModbusTransaction transaction = new ModbusTransaction();
            transaction.txBuf_[index++] = serverAddress_;
            transaction.txBuf_[index++] = (byte)ModbusFunctions.READ_MULTIPLE_REGISTERS;
            transaction.txBuf_[index++] = (byte)(aStartReg >> 8);
            transaction.txBuf_[index++] = (byte)aStartReg;
            transaction.txBuf_[index++] = (byte)(aRegCount >> 8);
            transaction.txBuf_[index++] = (byte)aRegCount;
            // The checksum covers the index bytes written so far, and the two lines below store it
            // high byte first.
            Crc16 crc = new Crc16(transaction.txBuf_, index);
            transaction.txBuf_[index++] = (byte)((uint)crc >> 8);
            transaction.txBuf_[index++] = (byte)(uint)crc;
            // txCount_ tells the connection how many leading bytes of txBuf_ form the frame.
            transaction.txCount_ = index;
            // Records this client as the owner of the transaction before it leaves this class.
            transaction.sender_ = this;
            // The Id is taken before queuing and returned, so a caller can match it against the
            // info_ carried by the later event.
            transaction.info_.Id_ = linkedConnection_.getUniqueId();               // Get an Id
            linkedConnection_.enqueueTransaction(transaction);                      // Transfer to connection layer
            return transaction.info_.Id_;
        }

        // Function : 0x06
        public uint writeSingleRegister(ushort aRegAddr, ushort aRegValue)
        {
            // Same eight-byte shape as the holding-register read, with register address and new
            // value in place of start and count; register 0x0010 with value 0x00FF gives the bytes
            // 00 10 00 FF.
            this.validateConnection();                                                // Throw exception if not connected.
            byte index = 0;
            ModbusTransaction transaction = new ModbusTransaction();
            transaction.txBuf_[index++] = serverAddress_;
            transaction.txBuf_[index++] = (byte)ModbusFunctions.WRITE_SINGLE_REGISTER;
            transaction.txBuf_[index++] = (byte)(aRegAddr >> 8);
            transaction.txBuf_[index++] = (byte)aRegAddr;
            transaction.txBuf_[index++] = (byte)(aRegValue >> 8);
            transaction.txBuf_[index++] = (byte)aRegValue;
            Crc16 crc = new Crc16(transaction.txBuf_, index);
            transaction.txBuf_[index++] = (byte)((uint)crc >> 8);
            transaction.txBuf_[index++] = (byte)(uint)crc;
            transaction.txCount_ = index;
            transaction.sender_ = this;
            transaction.info_.Id_ = linkedConnection_.getUniqueId();               // Get an Id
            linkedConnection_.enqueueTransaction(transaction);                      // Transfer to connection layer
            return transaction.info_.Id_;
        }

        // Function : 0x10
        public uint writeMultipleRegisters(ushort aStartReg, ushort[] aRegValues, ushort aRegCount)
        {
            this.validateConnection();                                                                // Throw exception if not connected.
            // A request frame is 9 bytes of header and checksum plus 2 bytes per register and must
            // fit in 256 bytes, so at most 123 registers are sent at once (123 * 2 + 9 = 255). The
            // check only runs after the connection check.
            if ((aRegCount * 2) + 9 > 256) throw new System.Exception("Too many registers to send in ONE frame!");
            // index is a byte; with the limit above, the longest frame is 123 * 2 + 9 = 255 bytes,
            // so it never wraps.
            byte index = 0;
            ModbusTransaction transaction = new ModbusTransaction();
            transaction.txBuf_[index++] = serverAddress_;
            transaction.txBuf_[index++] = (byte)ModbusFunctions.WRITE_MULTIPLE_REGISTERS;
            transaction.txBuf_[index++] = (byte)(aStartReg >> 8);
            transaction.txBuf_[index++] = (byte)aStartReg;
            transaction.txBuf_[index++] = (byte)(aRegCount >> 8);
            transaction.txBuf_[index++] = (byte)aRegCount;
            // Byte count of the data that follows; with at most 123 registers it is at most 246,
            // so the cast to byte does not wrap.
            transaction.txBuf_[index++] = (byte)(aRegCount * 2);

            // Only the first aRegCount entries of aRegValues are sent, high byte first, and an
            // array shorter than aRegCount throws IndexOutOfRangeException before anything is
            // queued. For two registers the frame is 7 header bytes, 4 data bytes and 2 checksum
            // bytes, so txCount_ is 13.
            for (int scan = 0; scan < aRegCount; scan++)
            {
                transaction.txBuf_[index++] = (byte)(aRegValues[scan] >> 8);
                transaction.txBuf_[index++] = (byte)(aRegValues[scan] & 0xFF);
            }
            // Checksum over header and all register data written so far.
            Crc16 crc = new Crc16(transaction.txBuf_, index);
            transaction.txBuf_[index++] = (byte)((uint)crc >> 8);
            transaction.txBuf_[index++] = (byte)(uint)crc;
            transaction.txCount_ = index;
            transaction.sender_ = this;
            transaction.info_.Id_ = linkedConnection_.getUniqueId();               // Get an Id
            linkedConnection_.enqueueTransaction(transaction);                      // Transfer to connection layer
            return transaction.info_.Id_;
        }

        // Function : 0x2B
        public uint readDeviceIdentification(DeviceId aDeviceId, ObjectId aObjectId)
        {
            // The request is address, function, the Mei.TYPE byte, the device id code and the
            // object id, then the checksum: seven bytes in all.
            this.validateConnection();                                          // Throw exception if not connected.
            byte index = 0;
            ModbusTransaction transaction = new ModbusTransaction();
            transaction.txBuf_[index++] = serverAddress_;
            transaction.txBuf_[index++] = (byte)ModbusFunctions.READ_DEVICE_IDENTIFICATION;
            transaction.txBuf_[index++] = (byte)Mei.TYPE;
            transaction.txBuf_[index++] = (byte)aDeviceId;
            transaction.txBuf_[index++] = (byte)aObjectId;
            Crc16 crc = new Crc16(transaction.txBuf_, index);
            transaction.txBuf_[index++] = (byte)((uint)crc >> 8);
            transaction.txBuf_[index++] = (byte)(uint)crc;
            transaction.txCount_ = index;
            transaction.sender_ = this;
            transaction.info_.Id_ = linkedConnection_.getUniqueId();               // Get an Id
            linkedConnection_.enqueueTransaction(transaction);                      // Transfer to connection layer
            return transaction.info_.Id_;
        }

#endregion

        /// <summary>
        /// Classifies the reply, then dispatches on the function code of the request in txBuf_, not
        /// of the reply, so a reply whose function byte carries the 0x80 flag still reaches the
        /// handler for the function that was asked. Dispatch runs for every reply kind, so handlers
        /// also receive exception and unmatched replies and must check info_.reply_.
        /// </summary>
        public void transactionComplete(ModbusTransaction aTransaction)
        {
            // Only replies marked NORMAL_REPLY are inspected; any other reply_ keeps the
            // exceptionCode_ already stored and just goes through translation.
            if (aTransaction.info_.reply_ == ServerReply.NORMAL_REPLY)                          // No pre-defined exception code
            {
                // A first byte that differs from the current server address marks the reply as
                // unmatched; its code byte is copied, but no translation event is raised on this
                // path.
                if (aTransaction.rxBuf_[0] != (byte)(serverAddress_))                           // Unsolicited message
                {
                    aTransaction.info_.reply_ = ServerReply.UNMATCHED_REPLY;
                    aTransaction.info_.serverException_ = ServerException.UNKNOWN;
                    aTransaction.info_.exceptionCode_ = aTransaction.rxBuf_[(int)ExceptionByteIndex.E_CODE];
                }
                else if ((aTransaction.rxBuf_[(int)ExceptionByteIndex.E_FUNCTION] & 0x80) > 0)  // Exception in function frame, use this byte information
                {
                    // The high bit of the function byte marks a Modbus exception reply; the code
                    // byte is stored before translation so the translate event sees it.
                    aTransaction.info_.reply_ = ServerReply.EXCEPTION_REPLY;
                    aTransaction.info_.serverException_ = ServerException.UNKNOWN;
                    aTransaction.info_.exceptionCode_ = aTransaction.rxBuf_[(int)ExceptionByteIndex.E_CODE];
                    doTranslateExceptionCode(aTransaction);
                }
                else
                {
                    // Plain success: the byte at E_CODE is still stored in exceptionCode_ even
                    // though no exception is reported.
                    aTransaction.info_.serverException_ = ServerException.UNKNOWN;              // No exception, set information
                    aTransaction.info_.exceptionCode_ = aTransaction.rxBuf_[(int)ExceptionByteIndex.E_CODE];
                }
            }
            else // Exception handling...
            {
                doTranslateExceptionCode(aTransaction);
            }

            // Function codes without a case here raise no event, and the two file-record handlers
            // below are empty, so those codes raise none either.
            switch ((ModbusFunctions)(aTransaction.txBuf_[(int)ExceptionByteIndex.E_FUNCTION]))
            {
                case ModbusFunctions.READ_MULTIPLE_REGISTERS:               // READ HOLDING REGISTERs, FC 0x03
                    doReadHoldingRegisters(aTransaction);
                    break;
                case ModbusFunctions.WRITE_SINGLE_REGISTER:                 // WRITE SINGLE REGISTER, FC 0x06
                    doWriteSingleRegister(aTransaction);
                    break;
                case ModbusFunctions.WRITE_MULTIPLE_REGISTERS:              // WRITE MULTIPLE REGISTERS
                    doWriteMultipleRegisters(aTransaction);
                    break;
                case ModbusFunctions.READ_FILE_RECORD:                      // READ FILE RECORD, FC 0x14
                    doReadFileRecord(aTransaction);
                    break;
                case ModbusFunctions.WRITE_FILE_RECORD:                     // WRITE FILE RECORD, FC 0x15
                    doWriteFileRecord(aTransaction);
                    break;
                case ModbusFunctions.READ_DEVICE_IDENTIFICATION:            // READ DEVICE IDENTIFICATION, FC 0x2B
                    doReadDeviceIdentification(aTransaction);
                    break;
            }
        }

        // Event : 0x03
        private void doReadHoldingRegisters(ModbusTransaction aTransaction)
        {
            // Decoding is skipped entirely when nobody subscribes. Start and count come from the
            // request, and the values start at reply byte 3, after address, function and byte
            // count, so a count of 3 reads bytes 3 to 8.
            if (this.onHoldingRegistersRead != null)
            {
                uint startRegister = ((uint)aTransaction.txBuf_[2] << 8) + aTransaction.txBuf_[3];              // Get start register number
                uint regCount = ((uint)aTransaction.txBuf_[4] << 8) + aTransaction.txBuf_[5];                   // Get total register count
                ushort[] registers;                                                                             // Transfer byte into unsigned 16 bits values
                byteTab2WordTab(out registers, aTransaction.rxBuf_, regCount, 3);
                this.onHoldingRegistersRead(this, new MultipleRegistersAccessEventArgs(aTransaction.info_, startRegister, regCount, registers));
            }
        }

        // Event : 0x14
        private void doReadFileRecord(ModbusTransaction aTransaction)
        {
        }

        // Event : 0x15
        private void doWriteFileRecord(ModbusTransaction aTransaction)
        {
        }

        // Event : 0x06
        private void doWriteSingleRegister(ModbusTransaction aTransaction)
        {
            if (this.onSingleRegisterWrite != null)
            {
                // Register address and value are read back from the request frame, bytes 2..5.
                uint register = ((uint)aTransaction.txBuf_[2] << 8) + aTransaction.txBuf_[3];                   // Get register number
                byteTab2WordTab(out ushort[] registers, aTransaction.txBuf_, 1, 4);                             // TX buffer holds the value!
                this.onSingleRegisterWrite(this, new MultipleRegistersAccessEventArgs(aTransaction.info_, register, 1, registers));
            }
        }

        // Event : 0x10
        private void doWriteMultipleRegisters(ModbusTransaction aTransaction)
        {
            // As with the single write, nothing from the reply except info_ reaches the event; it
            // reports what was sent.
            if (this.onMultipleRegistersWrite != null)
            {
                uint startRegister = ((uint)aTransaction.txBuf_[2] << 8) + aTransaction.txBuf_[3];              // Get start register number
                uint regCount = ((uint)aTransaction.txBuf_[4] << 8) + aTransaction.txBuf_[5];                   // Get total register count
                // The values written are read back from the request frame, from byte 7 (after
                // address, function, start, count and byte count).
                byteTab2WordTab(out ushort[] registers, aTransaction.txBuf_, regCount, 7);                      // TX buffer holds the registers!

                this.onMultipleRegistersWrite(this, new MultipleRegistersAccessEventArgs(aTransaction.info_, startRegister, regCount, registers));
            }
        }

        // Event : 0x2B
        private void doReadDeviceIdentification(ModbusTransaction aTransaction)
        {
            if (this.onReadDeviceIdentification != null)
            {
                ObjectList objects = new ObjectList();
                ObjectResponseInfo info;

                int index = 0;
                // Taking the smaller value keeps the object loop inside rxBuf_ even when rxCount_
                // is larger than the buffer.
                int limit = Math.Min(aTransaction.rxCount_, aTransaction.rxBuf_.Length);    // bytes actually available in reply
                // Bytes 2 to 7 hold the fixed response header; the object list starts at byte 8,
                // which is why every index below is offset by 8.
                info.MEI_type = aTransaction.rxBuf_[2];
                info.DeviceIdCode = aTransaction.rxBuf_[3];
                info.ConformityLevel = aTransaction.rxBuf_[4];
                info.MoreFollows = aTransaction.rxBuf_[5];
                info.NextObjectId = aTransaction.rxBuf_[6];
                info.NumberOfObjects = aTransaction.rxBuf_[7];

                ModbusObjectIdent m;
                // Each object is an id byte, a length byte and that many value bytes. With length
                // 5, the first object has its id at byte 8, length at 9 and value at 10 to 14, and
                // the next starts at 15. The loop stops at the first object that does not fit
                // within limit, and objects already parsed are still delivered.
                for (uint nbObj = info.NumberOfObjects; nbObj > 0; nbObj--)               // for each object provided by device...
                {
                    if (8 + index + 2 > limit) break;                                       // object header not in reply

                    m = new ModbusObjectIdent();

                    m.id_ = (ObjectId)(aTransaction.rxBuf_[8 + index++]);                   // fetch properties
                    m.size_ = aTransaction.rxBuf_[8 + index++];
                    if (8 + index + m.size_ > limit) break;                                  // object value not in reply
                    // The extra slot holds a terminating '\0' after the copied value bytes.
                    m.string_ = new char[m.size_ + 1];
                    Array.Copy(aTransaction.rxBuf_, 8 + index, m.string_, 0, m.size_);
                    m.string_[m.size_] = '\0';

                    index += m.size_;                                                       // update index

                    objects.Add(m);                                                         // add to list

                    if (index > aTransaction.rxCount_) break;                               // avoid troubles!
                }
                this.onReadDeviceIdentification(this, new ReadDeviceIdentificationEventArgs(aTransaction.info_, objects, info));
            }
        }

        /// <summary>
        /// Uses only the code already stored in info_; the code and its text from
        /// exceptionCodeToStr go to subscribers, and nothing happens when there are none.
        /// </summary>
        private void doTranslateExceptionCode(ModbusTransaction aTransaction)
        {
            if (this.onTranslateExceptionCode != null)
            {
                byte exceptionCode = aTransaction.info_.exceptionCode_;
                this.onTranslateExceptionCode(this, new TranslateExceptionCodeEventArgs(aTransaction.info_, exceptionCode, exceptionCodeToStr(exceptionCode)));
            }
        }

        /// <summary>
        /// Codes 1 to 6, 8, 10 and 11 have names; any other value, including 0, 7 and 9, yields the
        /// default text.
        /// </summary>
        private string exceptionCodeToStr(byte ExceptionCode)
        {
            switch (ExceptionCode)
            {
                case 1:  return "ILLEGAL FUNCTION";
                case 2:  return "ILLEGAL DATA ADDRESS";
                case 3:  return "ILLEGAL DATA VALUE";
                case 4:  return "SLAVE DEVICE FAILURE";
                case 5:  return "ACKNOWLEDGE";
                case 6:  return "SLAVE DEVICE BUSY";
                case 8:  return "MEMORY PARITY ERROR";
                case 10: return "GATEWAY PATH UNAVAILABLE";
                case 11: return "GATEWAY TARGET DEVICE FAILED TO RESPOND";
                default: return "unknown error";
            }
        }

        // Extract from a buffer (usually holding a modbus frame) words at aOffset position.
        // Resulting extracted words are saved in aRegisters array.
        // Register count tells-us how many registers are expected in aBuffer at aOffset position
        private void byteTab2WordTab(out ushort[] aRegisters, byte[] aData, uint aRegCount, uint aOffset)
        {
            // Each word is built big-endian from two consecutive bytes, so aOffset advances by 2
            // per register; bytes 0x12 and 0x34 give 0x1234. A count of zero gives an empty array,
            // and aData must hold 2 * aRegCount bytes from aOffset or indexing throws.
            aRegisters = new ushort[aRegCount];
            for (uint nb = 0; nb < aRegCount; nb++)
            {
                ushort val = aData[aOffset++];
                val = (ushort)(val << 8);
                val = (ushort)(val + aData[aOffset++]);
                aRegisters[nb] = val;
            }
        }

        /// <summary>
        /// No range check: any byte is accepted, and it affects only requests built afterwards and
        /// the address match of replies completed afterwards.
        /// </summary>
        public byte serverAddress { set { serverAddress_ = value; } get { return serverAddress_; } }

        #region events
        /// <summary>
        /// Handlers run synchronously inside transactionComplete on whichever thread calls it. Of
        /// these events, the code in this class raises onHoldingRegistersRead,
        /// onSingleRegisterWrite, onMultipleRegistersWrite, onReadDeviceIdentification and
        /// onTranslateExceptionCode.
        /// </summary>
        public event EventHandler<TransactionDoneEventArgs> onTransactionComplete;
        public event EventHandler<MultipleBitsAccessEventArgs> onCoilsRead;
        public event EventHandler<DiagnosticsEventArgs> onDiagnostics;
        public event EventHandler<MultipleBitsAccessEventArgs> onDiscreteInputsRead;
        public event EventHandler<FileRecordAccessEventArgs> onFileRecordRead;
        public event EventHandler<FileRecordAccessEventArgs> onFileRecordWrite;
        public event EventHandler<MultipleRegistersAccessEventArgs> onHoldingRegistersRead;
        public event EventHandler<MultipleRegistersAccessEventArgs> onInputRegistersRead;
        public event EventHandler<MultipleBitsAccessEventArgs> onMultipleCoilsWrite;
        public event EventHandler<MultipleRegistersAccessEventArgs> onMultipleRegistersWrite;
        public event EventHandler<FakeEventArgs> onSingleCoilWrite;
        public event EventHandler<FakeEventArgs> onSingleRegisterMaskWrite;
        public event EventHandler<MultipleRegistersAccessEventArgs> onSingleRegisterWrite;
        public event EventHandler<ReadDeviceIdentificationEventArgs> onReadDeviceIdentification;
        public event EventHandler<TranslateExceptionCodeEventArgs> onTranslateExceptionCode;
        #endregion
    }
}
