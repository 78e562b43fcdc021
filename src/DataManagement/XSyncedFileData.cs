/*
 * Binds SyncedFileData to XML files of one extension in a directory, reading and writing each K
 * through XHelper with an optional XDocument validator. No prefixFile delegate is passed to the
 * base class. All files are parsed at the end of construction, after the validator is stored, so
 * it applies to that first pass.
 */
using System;
using System.Xml.Linq;
using Pro.Common.FileSystem;
using Pro.Serialization.Utility;

namespace Pro.Serialization.DataManagement
{
   public class XSyncedFileData<K, T> : SyncedFileData<XSyncedFileData<K, T>, K, T> where T : class
   {
      private Func<XDocument, bool> _validator;

      public XSyncedFileData(string targetExtension,
                             string targetDirectory,
                             SyncedFileDeserializeDelegate<XSyncedFileData<K, T>, K, T> deserializeFile,
                             SyncedFileLoadedDelegate<XSyncedFileData<K, T>, T> fileLoaded,
                             SyncedFileDeletedDelegate<XSyncedFileData<K, T>, T> fileDeleted,
                             SyncedFileRenamedDelegate<XSyncedFileData<K, T>, T> fileRenamed,
                             SyncedFileUpdatedDelegate<XSyncedFileData<K, T>, K, T> fileUpdated,
                             SyncedFileValidateParseDelegate<XSyncedFileData<K, T>, K> validateParse = null,
                             Func<XDocument, bool> validator = null) :
         base(targetExtension, targetDirectory, deserializeFile, fileLoaded, fileDeleted, fileRenamed, fileUpdated, validateParse, null)
      {
         _validator = validator;
         ParseAllFiles();
      }

      protected override bool OnTryParseFile(string filename, string fullPath, out K data)
      {
         var readResult = XHelper.TryReadFile(fullPath, out data, _validator);
         if (!readResult)
         {
            // Any failed read, including a validator rejection, is thrown as a FileIOException
            // rather than returned, so a returned result is always a success.
            throw FileIOException.Create(readResult);
         }

         return readResult;
      }

      protected override bool OnWriteFile(string filename, string fullPath, K data)
      {
         var savingResult = XHelper.WriteFile(fullPath, data, _validator);
         if (!savingResult)
         {
            // Likewise a failed save throws, so the return is reached only on success.
            throw FileIOException.Create(savingResult);
         }

         return savingResult;
      }
   }
}
