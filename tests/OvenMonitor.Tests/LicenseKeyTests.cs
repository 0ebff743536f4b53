/*
 * Checks LicenseKey file handling in memory: saving a key set with no keys, loading it back,
 * rejecting damaged headers and refusing arbitrary key bytes. Each validation loads the bytes and
 * validates them against device 1, 2, 3.
 */
using System.IO;
using System.Linq;
using License;
using Xunit;

namespace OvenMonitor.Tests
{
    public class LicenseKeyTests
    {
        private const int KEY_COUNT_OFFSET = 36 + 12;                           // file header, then Type, VerMajor, VerMinor

        private static byte[] savedWithoutKeys()
        {
            MemoryStream stream = new MemoryStream();
            new LicenseKey().save(stream);
            return stream.ToArray();
        }

        private static LicenseKey.ValidationResult validate(byte[] aFile)
        {
            LicenseKey key = new LicenseKey();
            key.load(new MemoryStream(aFile));
            key.setDevice(new LicenseKey.Device(1, 2, 3));
            return key.validateAny();
        }

        [Fact]
        public void savedFileLoadsItsHeadersAndWithoutKeysFails()
        {
            byte[] file = savedWithoutKeys();

            // An empty key file is the 36-byte header plus 20 bytes of licence fields.
            Assert.Equal(36 + 20, file.Length);
            Assert.Equal(LicenseKey.ValidationResult.FAIL, validate(file));
        }

        [Theory]
        [InlineData(0)]                                                         // file tag
        [InlineData(8)]                                                         // magic number
        [InlineData(12)]                                                        // file type
        [InlineData(16)]                                                        // file version
        [InlineData(24)]                                                        // header size
        [InlineData(36)]                                                        // licence type
        [InlineData(40)]                                                        // licence version
        public void badHeaderThrowsReadError(int aOffset)
        {
            byte[] file = savedWithoutKeys();
            file[aOffset] ^= 0x55;

            // Flipping bits in any of the listed header fields must throw ReadError instead of
            // returning a validation result.
            Assert.Throws<LicenseKey.ReadError>(() => validate(file));
        }

        [Fact]
        public void arbitraryOrMissingKeyBytesDoNotPass()
        {
            byte[] file = savedWithoutKeys();
            file[KEY_COUNT_OFFSET] = 2;                                         // two keys announced, one present
            // Appends 32 made-up bytes as the one key that is present.
            byte[] withKey = file.Concat(Enumerable.Range(0, 32).Select(i => (byte)(i * 37 + 11))).ToArray();

            Assert.NotEqual(LicenseKey.ValidationResult.PASS, validate(withKey));
            // A file that claims two keys but holds none must give FAIL, not a read error.
            Assert.Equal(LicenseKey.ValidationResult.FAIL, validate(file));
        }
    }
}
