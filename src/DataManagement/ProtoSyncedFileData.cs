/*
 * Binds SyncedFileData, keyed by an extension and a directory, to Protocol Buffers messages of
 * type K read and written through ProtoHelper. The callbacks go straight to the base constructor.
 * ParseAllFiles runs only after that constructor has finished, so the first pass uses the
 * overrides below.
 */
using Google.Protobuf;
using Pro.Common.FileSystem;
using Pro.Common.Logging;
using Pro.Serialization.Utility;

namespace Pro.Serialization.DataManagement
{
   public class ProtoSyncedFileData<K, T> : SyncedFileData<ProtoSyncedFileData<K, T>, K, T> where K : IMessage<K> where T : class
   {
      public ProtoSyncedFileData(string targetExtension,
                                 string targetDirectory,
                                 SyncedFileDeserializeDelegate<ProtoSyncedFileData<K, T>, K, T> deserializeFile,
                                 SyncedFileLoadedDelegate<ProtoSyncedFileData<K, T>, T> fileLoaded,
                                 SyncedFileDeletedDelegate<ProtoSyncedFileData<K, T>, T> fileDeleted,
                                 SyncedFileRenamedDelegate<ProtoSyncedFileData<K, T>, T> fileRenamed,
                                 SyncedFileUpdatedDelegate<ProtoSyncedFileData<K, T>, K, T> fileUpdated,
                                 SyncedFileValidateParseDelegate<ProtoSyncedFileData<K, T>, K> validateParse = null,
                                 SyncedFilePrefixFileDelegate prefixFile = null) :
         base(targetExtension, targetDirectory, deserializeFile, fileLoaded, fileDeleted, fileRenamed, fileUpdated, validateParse, prefixFile)
      {
         ParseAllFiles();
      }

      protected override bool OnTryParseFile(string filename, string fullPath, out K data)
      {
         // A failed read is only logged as a warning. The method still returns true, leaving data
         // as ProtoHelper set it.
         if (!ProtoHelper.TryReadFile(fullPath, out data))
         {
            Log.Warning($"ProtoHelper was unable to parse the file {fullPath}. Skipping.");
         }

         return true;
      }

      protected override bool OnWriteFile(string filename, string fullPath, K data)
      {
         var savingResult = ProtoHelper.WriteFile(fullPath, data);
         if (!savingResult)
         {
            // A failed save is thrown as a FileIOException, so the only result this method returns
            // is a successful one.
            throw FileIOException.Create(savingResult);
         }

         return savingResult;
      }
   }
}
