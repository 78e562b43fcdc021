/*
 * Extension helpers that move protobuf messages and images between byte, Base64 and file forms.
 * Images are encoded as a single PNG frame into a ByteString and decoded back through ImageHelper.
 * Messages are written with WriteTo and read by constructing an instance of the runtime type and
 * merging bytes into it. The XML encoders use this Base64 pair for message-typed values. The file
 * methods first wait for access through FileHelper.WaitForFileAccess, then open the stream, and
 * report failures as a FileIOResult instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using Google.Protobuf;
using Pro.Common.FileSystem;
using Pro.Common.Utility;
using Pro.Common.Logging;
using Pro.Common.Time;
using Pro.Common.Reflection;
using System.Windows.Media.Imaging;

namespace Pro.Serialization.Utility
{
    public static class ProtoHelper
    {
        /// <summary>
        /// Both XML encoders call this to send message-typed values down the Base64 path.
        /// </summary>
        public static bool IsProtoMessage(this Type type) => typeof(IMessage).IsAssignableFrom(type);

        public static ByteString ToByteString(this byte[] bytes)  => ByteString.CopyFrom(bytes);

        /// <summary>
        /// Only one frame is written, and it must be added to the encoder before Save. The bytes
        /// are copied out with ToArray before the memory stream is disposed.
        /// </summary>
        public static ByteString ToByteString(this BitmapSource bitmapSource)
        {
            var encoder = new PngBitmapEncoder();
            using (var memoryStream = new MemoryStream())
            {
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(memoryStream);
                return memoryStream.ToArray().ToByteString();
            }
        }

        public static BitmapSource ToBitmapSource(this ByteString byteString)
        {
            var value = byteString.ToByteArray();
            // An empty ByteString yields null rather than an image.
            if (value.Length == 0) return null;
            return ImageHelper.ToBitmapSource(value);
        }

        public static BitmapSource ToBitmapSource(this String imageData)
        {
            // Null or empty text yields null. Text that is not valid Base64 makes
            // Convert.FromBase64String throw.
            if (string.IsNullOrEmpty(imageData)) return null;
            byte[] imageBytes = Convert.FromBase64String(imageData);
            if (imageBytes.Length == 0) return null;
            return ImageHelper.ToBitmapSource(imageBytes);
        }

        public static string EncodeBase64(this IMessage message)
        {
            // A null message encodes as an empty string. Decoding an empty string gives a fresh
            // default message, not null.
            if (message == null) return string.Empty;

            using (var memoryStream = new MemoryStream())
            {
                message.WriteTo(memoryStream);
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public static IMessage DecodeBase64(this Type messageType, string encodedMessage)
        {
            // The type must be constructible through Construct. The decoded fields are merged into
            // that new, empty instance.
            var instance = (IMessage)messageType.Construct();
            instance.MergeFrom(Convert.FromBase64String(encodedMessage));
            return instance;
        }

        public static T DecodeBase64<T>(string encodedMessage) where T : IMessage => (T)typeof(T).DecodeBase64(encodedMessage);

        public static FileIOResult TryReadFile<K>(string fullPath, out K data) where K : IMessage<K>
        {
            FileIOResult result = FileHelper.WaitForFileAccess(fullPath, true, default(TimeSlice?), FileAccess.Read, true);
            // The result is tested through its boolean conversion. The out parameter must still be
            // assigned before returning.
            if (!result)
            {
                data = default(K);
                Log.Warning($"Failed to gain read access to file [{fullPath}]");
                return result;
            }

            // Set before the try, so an exception during the merge leaves the caller with
            // default(K).
            data = default(K);
            var message = (IMessage)typeof(K).Construct();

            try
            {
                using (var instream = File.OpenRead(fullPath))
                {
                    message.MergeFrom(instream);
                    // This cast is valid because the instance was constructed from typeof(K).
                    data = (K)message;
                    Log.Info($"Opened [{fullPath}]");
                    return FileIOResult.Success();
                }
            } catch (Exception ex)
            {
                Log.Error($"Unable to read data from file [{fullPath}]");
                return FileIOResult.Exception(fullPath, ex);
            }
        }

        public static FileIOResult WriteFile<K>(string fullPath, K data) where K : IMessage
        {
            FileIOResult result = FileHelper.WaitForFileAccess(fullPath, false, null, FileAccess.ReadWrite, true);
            if (!result)
            {
                Log.Warning($"Failed to gain write access to file [{fullPath}]");
                return result;
            }

            try
            {
                // FileMode.Create replaces any existing file content.
                using (var outStream = new FileStream(fullPath, FileMode.Create))
                {
                    data.WriteTo(outStream);
                    Log.Info($"Saved [{fullPath}]");
                }

                // Returned after the stream is disposed, so errors raised while closing the file
                // are also caught below.
                return FileIOResult.Success();
            } catch (Exception ex)
            {
                Log.Error($"Unable to write data to file [{fullPath}]");
                return FileIOResult.Exception(fullPath, ex);
            }
        }
    }
}
