using System.IO;
using System.Text;
using App.Security;
using Xunit;

namespace ChannelPackager.Tests
{
    public class CipherTests
    {
        private const string Text = "Geheimnis: grüße 42";
        /// <summary>
        /// Sixteen ASCII bytes make a 128-bit key.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("0123456789abcdef");
        private static readonly byte[] WrongKey = Encoding.ASCII.GetBytes("fedcba9876543210");

        [Fact]
        public void StringsRoundTrip()
        {
            string secret = RijndaelCipher.EncryptString(Text, Key);
            Assert.NotEqual(Text, secret);
            Assert.Equal(Text, RijndaelCipher.DecryptString(secret, Key));
            // A one-character string checks that short input round-trips.
            Assert.Equal("x", RijndaelCipher.DecryptString(RijndaelCipher.EncryptString("x", Key), Key));
            Assert.Equal(Text, RijndaelCipher.DecryptStringDefault(RijndaelCipher.EncryptStringDefault(Text)));
            // A wrong key is expected to give different text rather than throw. An exception here
            // would fail the test.
            Assert.NotEqual(Text, RijndaelCipher.DecryptString(secret, WrongKey));
        }

        [Fact]
        public void BytesRoundTrip()
        {
            // This is 17 bytes, not a multiple of 16, and it includes bytes above 127.
            byte[] clear = { 0, 1, 2, 3, 250, 251, 252, 253, 254, 255, 9, 8, 7, 6, 5, 4, 3 };
            byte[] secret = RijndaelCipher.EncryptBytesDefaultIv(clear, Key);
            Assert.NotEqual(clear, secret);
            Assert.Equal(clear, RijndaelCipher.DecryptBytesDefaultIv(secret, Key));
            Assert.NotEqual(clear, RijndaelCipher.DecryptBytesDefaultIv(secret, WrongKey));
        }

        [Fact]
        public void FilesRoundTrip()
        {
            string path = Path.GetTempFileName();
            try
            {
                RijndaelCipher.EncryptToFile(Text, path, Key);
                // The file must not contain the plaintext word.
                Assert.DoesNotContain("Geheimnis", File.ReadAllText(path));
                Assert.Equal(Text, RijndaelCipher.DecryptFromFile(path, Key));
                // The default-key variant overwrites the same file.
                RijndaelCipher.EncryptToFileDefault(Text, path);
                Assert.Equal(Text, RijndaelCipher.DecryptFromFileDefault(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
