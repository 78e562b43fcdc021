/*
 * Keeps one Protocol Buffers message of type T in step with a single file. SyncedData handles the
 * watching, the debounced writes and the callbacks, and this type supplies only the file read and
 * write through ProtoHelper.
 */
using System;
using Google.Protobuf;
using Pro.Common.FileSystem;
using Pro.Serialization.Utility;

namespace Pro.Serialization.DataManagement
{
   public class ProtoSyncedData<T> : SyncedData<ProtoSyncedData<T>, T> where T : IMessage<T>
   {
      public ProtoSyncedData(string targetDirectory,
                             string targetFilename,
                             Action<T> dataUpdated,
                             Action<DataClearSource> dataCleared,
                             SyncedFileValidateParseDelegate<ProtoSyncedData<T>, T> validateParse = null) :
         base(targetDirectory, targetFilename, dataUpdated, dataCleared, validateParse)
      {
         ParseFile();
      }

      protected override bool OnTryParseFile(string filename, string fullPath, out T data)
      {
         return ProtoHelper.TryReadFile(fullPath, out data);
      }

      protected override void OnWriteFile(string filename, string fullPath, T data)
      {
         var savingResult = ProtoHelper.WriteFile(fullPath, data);
         if (!savingResult)
         {
            // Throwing skips the base class's clearing of the pending data, so the update stays
            // queued.
            throw FileIOException.Create(savingResult);
         }
      }
   }
}
