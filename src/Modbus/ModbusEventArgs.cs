/*
 * Event argument classes that carry a Modbus transaction's outcome to the handlers of a client's
 * events. Each holds its own copy of the TransactionInfo, so a handler can check reply_ before
 * using the payload, as MainForm.registersRead does.
 */
using System;

namespace Modbus
{
    /// <summary>
    /// MainForm treats registers_[i] as register startRegister_ + i, so for a read starting at 16,
    /// index 0 holds register 16.
    /// </summary>
    public class MultipleRegistersAccessEventArgs : EventArgs
    {
        public TransactionInfo info_;
        public uint startRegister_;
        public uint regCount_;
        /// <summary>
        /// Only meaningful when info_.reply_ is NORMAL_REPLY; MainForm returns before indexing it
        /// otherwise.
        /// </summary>
        public ushort[] registers_;
        public MultipleRegistersAccessEventArgs(TransactionInfo aInfo, uint aStartRegister, uint aRegCount, ushort[] aRegisters)
        {
            info_ = aInfo;
            startRegister_ = aStartRegister;
            regCount_ = aRegCount;
            registers_ = aRegisters;
        }
    }

    public class ReadDeviceIdentificationEventArgs : EventArgs
    {
        public TransactionInfo info_;
        public ObjectList objects_;
        public ObjectResponseInfo responseInfo_;
        public ReadDeviceIdentificationEventArgs(TransactionInfo aInfo, ObjectList aObjects, ObjectResponseInfo aResponseInfo)
        {
            info_ = aInfo;
            objects_ = aObjects;
            responseInfo_ = aResponseInfo;
        }
    }

    public class TranslateExceptionCodeEventArgs : EventArgs
    {
        public TransactionInfo info_;
        /// <summary>
        /// The exception code byte as it came in the reply; text_ is the readable form that
        /// MainForm shows in the status line.
        /// </summary>
        public byte code_;
        public string text_;
        public TranslateExceptionCodeEventArgs(TransactionInfo aInfo, byte aCode, string aText)
        {
            info_ = aInfo;
            code_ = aCode;
            text_ = aText;
        }
    }

    // Only the types of declared events; nothing raises them.
    public class TransactionDoneEventArgs : EventArgs
    {
    }

    public class MultipleBitsAccessEventArgs : EventArgs
    {
    }

    public class DiagnosticsEventArgs : EventArgs
    {
    }

    public class FileRecordAccessEventArgs : EventArgs
    {
    }

    public class FakeEventArgs : EventArgs
    {
    }
}
