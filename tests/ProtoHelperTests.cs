/*
 * Checks ProtoHelper's base64 and file helpers on protobuf well-known types. Encoding round-trips
 * through both decode forms, and file reads report a missing or unparsable file as false.
 */
using System.IO;
using Google.Protobuf.WellKnownTypes;
using Pro.Serialization.Utility;
using Xunit;

namespace Pro.Serialization.Tests
{
    public class ProtoHelperTests
    {
        [Fact]
        public void Base64_RoundTripsAMessage()
        {
            var message = new Timestamp { Seconds = 1234567890, Nanos = 5 };

            var encoded = message.EncodeBase64();

            Assert.Equal(message, ProtoHelper.DecodeBase64<Timestamp>(encoded));
            Assert.Equal(message, typeof(Timestamp).DecodeBase64(encoded));
            // A null message encodes to the empty string rather than throwing.
            Assert.Equal(string.Empty, ProtoHelper.EncodeBase64(null));
            Assert.True(typeof(Timestamp).IsProtoMessage());
            Assert.False(typeof(string).IsProtoMessage());
            Assert.Equal(new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 3 }.ToByteString().ToByteArray());
        }

        [Fact]
        public void WriteFile_ThenTryReadFile_GivesBackTheMessage()
        {
            using (var folder = new TempFolder())
            {
                var file = folder.File("value.bin");

                // A missing file gives false and leaves the out value null.
                Assert.False(ProtoHelper.TryReadFile(file, out StringValue missing));
                Assert.Null(missing);
                Assert.True(ProtoHelper.WriteFile(file, new StringValue { Value = "hello" }));
                Assert.True(ProtoHelper.TryReadFile(file, out StringValue read));
                Assert.Equal("hello", read.Value);

                // Overwriting the file with one byte that cannot parse as a message makes the read
                // fail instead of throwing.
                File.WriteAllBytes(file, new byte[] { 0xFF });
                Assert.False(ProtoHelper.TryReadFile(file, out StringValue broken));
            }
        }
    }
}
