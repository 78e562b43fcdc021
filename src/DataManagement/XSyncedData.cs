/*
 * Binds SyncedData to XML files read and written through XHelper, in two forms. One holds a single
 * value of type T; the other holds a list type T of items I, whose reads can be given extra known
 * types. Both store an optional XDocument validator that XHelper applies when reading and before
 * saving.
 */
using System;
using System.Xml.Linq;
using Pro.Common.FileSystem;
using Pro.Serialization.Utility;

namespace Pro.Serialization.DataManagement
{
   public class XSyncedData<T> : SyncedData<XSyncedData<T>, T>
   {
      private Func<XDocument, bool> _validator;

      public XSyncedData(string targetDirectory,
                         string targetFilename,
                         Action<T> dataUpdated,
                         Action<DataClearSource> dataCleared,
                         SyncedFileValidateParseDelegate<XSyncedData<T>, T> validateParse = null,
                         Func<XDocument, bool> validator = null) :
         base(targetDirectory, targetFilename, dataUpdated, dataCleared, validateParse)
      {
         _validator = validator;
         // ParseFile comes after the validator is stored, so the first read is checked too.
         ParseFile();
      }

      protected override bool OnTryParseFile(string filename, string fullPath, out T data)
      {
         return XHelper.TryReadFile(fullPath, out data, _validator);
      }

      protected override void OnWriteFile(string filename, string fullPath, T data)
      {
         // A validator rejection or failed file access is thrown, so the update stays pending.
         var savingResult = XHelper.WriteFile(fullPath, data, _validator);
         if (!savingResult)
         {
            throw FileIOException.Create(savingResult);
         }
      }
   }

   public class XSyncedData<T, I> : SyncedData<XSyncedData<T, I>, T> where T : System.Collections.IList, System.Collections.Generic.IList<I>
   {
      private Func<XDocument, bool> _validator;
      private Type[] _knownTypes;

      public XSyncedData(string targetDirectory,
                         string targetFilename,
                         Action<T> dataUpdated,
                         Action<DataClearSource> dataCleared,
                         SyncedFileValidateParseDelegate<XSyncedData<T, I>, T> validateParse = null,
                         Func<XDocument, bool> validator = null,
                         Type[] knownTypes = null) :
         base(targetDirectory, targetFilename, dataUpdated, dataCleared, validateParse)
      {
         _validator = validator;
         // The known types reach only the read; writes use the validator alone.
         _knownTypes = knownTypes;
         ParseFile();
      }

      protected override bool OnTryParseFile(string filename, string fullPath, out T data)
      {
         return XHelper.TryReadFile<T, I>(fullPath, out data, _validator, _knownTypes);
      }

      protected override void OnWriteFile(string filename, string fullPath, T data)
      {
         // This overload returns nothing. A failed file access is only logged, and the base class
         // then clears the update as written, while a validator rejection throws and leaves the
         // update pending.
         XHelper.WriteFile<T, I>(fullPath, data, _validator);
      }
   }
}
