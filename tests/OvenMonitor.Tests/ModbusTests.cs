/*
 * Tests the Modbus client in two ways. ModbusTests talks to the oven on OvenFixture.PORT through a
 * real ModbusConnection, while ModbusReplyTests hands hand-built transactions straight to
 * transactionComplete with no line at all. The client reports results through events, so the
 * constructor funnels all five into one blocking queue; next<T> takes them in arrival order and
 * fails after 3 s. The error cases show the translation event arriving before the access event it
 * explains.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Modbus;
using Xunit;

namespace OvenMonitor.Tests
{
    [Collection("oven")]
    public class ModbusTests : IDisposable
    {
        private readonly ModbusConnection connection_ = new ModbusConnection();
        private readonly ModbusClient client_ = new ModbusClient();
        /// <summary>
        /// Lets the test thread wait for each event as the replies arrive.
        /// </summary>
        private readonly BlockingCollection<EventArgs> events_ = new BlockingCollection<EventArgs>();

        public ModbusTests()
        {
            connection_.open(OvenFixture.PORT);
            client_.assignModbusConnection(connection_);
            client_.onHoldingRegistersRead += (s, e) => events_.Add(e);
            client_.onSingleRegisterWrite += (s, e) => events_.Add(e);
            client_.onMultipleRegistersWrite += (s, e) => events_.Add(e);
            client_.onReadDeviceIdentification += (s, e) => events_.Add(e);
            client_.onTranslateExceptionCode += (s, e) => events_.Add(e);
        }

        public void Dispose()
        {
            connection_.close();
        }

        private T next<T>()
        {
            EventArgs e;
            // Three seconds without an event fail the test instead of leaving it hanging.
            Assert.True(events_.TryTake(out e, 3000), "no event");
            return Assert.IsType<T>(e);
        }

        private ushort[] read(ushort aStart, ushort aCount)
        {
            // read asserts a normal reply for the requested start register and returns the
            // registers.
            client_.readHoldingRegisters(aStart, aCount);
            MultipleRegistersAccessEventArgs e = next<MultipleRegistersAccessEventArgs>();
            Assert.Equal(ServerReply.NORMAL_REPLY, e.info_.reply_);
            Assert.Equal(aStart, e.startRegister_);
            return e.registers_;
        }

        [Fact]
        public void readsWritesAndIdentifiesTheOven()
        {
            // All 16 descriptor registers are non-zero.
            Assert.Equal(16, read(0, 16).Count(r => r != 0));

            // The single write is echoed as a one-register access carrying the written value.
            client_.writeSingleRegister(48, 1000);
            MultipleRegistersAccessEventArgs written = next<MultipleRegistersAccessEventArgs>();
            Assert.Equal(ServerReply.NORMAL_REPLY, written.info_.reply_);
            Assert.Equal(new ushort[] { 1000 }, written.registers_);
            Assert.Equal(new ushort[] { 1000 }, read(48, 1));

            client_.writeMultipleRegisters(48, new ushort[] { 1500, 1800 }, 2);
            Assert.Equal(new ushort[] { 1500, 1800 }, next<MultipleRegistersAccessEventArgs>().registers_);
            Assert.Equal(new ushort[] { 1500, 1800 }, read(48, 2));

            // Reading the basic identification from the vendor name returns three objects: vendor
            // name, product code and revision. Each object's size matches the length of its string
            // without trailing NULs.
            client_.readDeviceIdentification(DeviceId.GET_BASIC_IDENT, ObjectId.VENDOR_NAME);
            ReadDeviceIdentificationEventArgs ident = next<ReadDeviceIdentificationEventArgs>();
            Assert.Equal(new[] { ObjectId.VENDOR_NAME, ObjectId.PRODUCT_CODE, ObjectId.MAJOR_MINOR_REVISION }, ident.objects_.Select(o => o.id_).ToArray());
            Assert.All(ident.objects_, o => Assert.Equal(o.size_, new string(o.string_).TrimEnd('\0').Length));
        }

        [Fact]
        public void exceptionAndMissingRepliesAreTranslated()
        {
            // Register 100 lies outside the oven's map, giving exception code 2. Its translation
            // comes first, then the access event marked as an exception reply.
            client_.readHoldingRegisters(100, 1);
            Assert.Equal("ILLEGAL DATA ADDRESS", next<TranslateExceptionCodeEventArgs>().text_);
            Assert.Equal(ServerReply.EXCEPTION_REPLY, next<MultipleRegistersAccessEventArgs>().info_.reply_);

            client_.serverAddress = 5;                                          // nobody answers
            client_.readHoldingRegisters(0, 1);
            // With no reply at all, the text is unknown error and the reply is NONE.
            Assert.Equal("unknown error", next<TranslateExceptionCodeEventArgs>().text_);
            Assert.Equal(ServerReply.NONE, next<MultipleRegistersAccessEventArgs>().info_.reply_);
        }

        [Fact]
        public void requestsNeedAConnectionAndFitOneFrame()
        {
            ModbusClient unlinked = new ModbusClient();
            Assert.Equal("Not defined connection", Assert.Throws<Exception>(() => unlinked.readHoldingRegisters(0, 1)).Message);

            // 124 registers exceed one frame, and the request is refused with an exception.
            Assert.Equal("Too many registers to send in ONE frame!",
                Assert.Throws<Exception>(() => client_.writeMultipleRegisters(48, new ushort[124], 124)).Message);

            // Once the connection is closed, the linked client throws Not connected.
            connection_.close();
            Assert.Equal("Not connected", Assert.Throws<Exception>(() => client_.writeSingleRegister(48, 1)).Message);
        }
    }

    /// <summary>
    /// Needs neither the oven nor a collection, because the replies are injected directly.
    /// </summary>
    public class ModbusReplyTests
    {
        private readonly ModbusClient client_ = new ModbusClient();

        /// <summary>
        /// Fills the request and reply buffers as if the line had delivered the reply and marks it
        /// normal, so transactionComplete judges only the bytes.
        /// </summary>
        private static ModbusTransaction transaction(byte[] aRequest, byte[] aReply)
        {
            ModbusTransaction t = new ModbusTransaction();
            aRequest.CopyTo(t.txBuf_, 0);
            aReply.CopyTo(t.rxBuf_, 0);
            t.rxCount_ = aReply.Length;
            t.info_.reply_ = ServerReply.NORMAL_REPLY;
            return t;
        }

        [Fact]
        public void crcIsSentLowByteFirst()
        {
            // The well-known frame 01 03 00 00 00 01 ends with the bytes 84 0A. The conversion to
            // uint gives those bytes in sending order, 0x840A.
            Assert.Equal(0x840Au, (uint)new Crc16(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 }, 6));
        }

        [Fact]
        public void repliesFromOtherAddressesOrWithExceptionFlagAreMarked()
        {
            string text = null;
            client_.onTranslateExceptionCode += (s, e) => text = e.text_;
            byte[] request = { 247, 0x03, 0, 0, 0, 1 };

            // A reply from address 5 to a request sent to 247 is marked unmatched, and no
            // exception text is raised.
            ModbusTransaction other = transaction(request, new byte[] { 5, 0x03, 2, 0, 7 });
            client_.transactionComplete(other);
            Assert.Equal(ServerReply.UNMATCHED_REPLY, other.info_.reply_);
            Assert.Null(text);

            // Function 0x83 is 0x03 with the exception bit set, and code 3 translates to ILLEGAL
            // DATA VALUE.
            ModbusTransaction exception = transaction(request, new byte[] { 247, 0x83, 3 });
            client_.transactionComplete(exception);
            Assert.Equal(ServerReply.EXCEPTION_REPLY, exception.info_.reply_);
            Assert.Equal("ILLEGAL DATA VALUE", text);
        }

        [Fact]
        public void identificationCutShortKeepsTheObjectsParsed()
        {
            ObjectList objects = null;
            client_.onReadDeviceIdentification += (s, e) => objects = e.objects_;
            // The header is address, function 0x2B, MEI type 0x0E, read code 1, conformity 1, no
            // more to follow, next object 0, and 3 objects. Object 0 is AB; object 1 claims 9
            // bytes but only X follows, and the third object is absent.
            byte[] reply = { 247, 0x2B, 0x0E, 1, 1, 0, 0, 3, 0, 2, (byte)'A', (byte)'B', 1, 9, (byte)'X' };

            client_.transactionComplete(transaction(new byte[] { 247, 0x2B, 0x0E, 1, 0 }, reply));

            // Only the complete object is kept, and its characters end with a NUL after AB.
            Assert.Equal("AB\0", new string(Assert.Single(objects).string_));
        }
    }
}
