/*
 * Reads and writes XML files and strings as typed values through the XSerialization Deserializer
 * and Serializer, with an optional validator run over the whole XDocument. Each file operation
 * first waits for access through FileHelper, passing true for reads and false for writes. The
 * single-value file methods report through FileIOResult. The list overloads, which take a list
 * type T with item type I, report with a bool or with nothing and have no exception handling of
 * their own.
 */
using System;
using System.Xml.Linq;
using Pro.Common.FileSystem;
using Pro.Common.Logging;
using Pro.Common.Time;
using Pro.Serialization.XSerialization;

namespace Pro.Serialization.Utility
{
   public static class XHelper
   {
      public static T ReadFile<T>(string file, Func<XDocument, bool> validator = null)
      {
         // The ReadFile wrappers turn any failed result into a plain Exception without the
         // FileIOResult detail.
         if (TryReadFile(file, out T data, validator)) return data;

         throw new Exception("Failed to load the file");
      }

      public static FileIOResult TryReadFile<T>(string file, out T data, Func<XDocument, bool> validator = null)
      {
         var accessResult = FileHelper.WaitForFileAccess(file, true);
         if (!accessResult)
         {
            data = default(T);
            Log.Warning($"Failed to gain read access to file [{file}]");
            return accessResult;
         }

         // Set before the try, so a throw during deserialization leaves data at default(T).
         data = default(T);

         try
         {
            var document = XDocument.Load(file);

            // The validator sees the loaded document before deserialization. A rejection returns
            // InvalidOperation with data still at default.
            if (validator != null && !validator(document))
            {
               return FileIOResult.InvalidOperation(file);
            }

            data = Deserializer.DeserializeNode<T>(document.Root, GetRootNamespace(document));
            Log.Info($"Opened [{file}]");
            return FileIOResult.Success();
         }
         catch (Exception e)
         {
            Log.Error(e.ToString());
            return FileIOResult.Exception(file, e);
         }
      }

      public static T ReadRawData<T>(string rawData, Func<XDocument, bool> validator = null)
      {
         if (TryReadRawData(rawData, out T data, validator)) return data;

         throw new Exception("Failed to read the data");
      }

      public static bool TryReadRawData<T>(string rawData, out T data, Func<XDocument, bool> validator = null)
      {
         // There is no access wait or exception handling here, so malformed input makes
         // XDocument.Parse throw to the caller.
         var document = XDocument.Parse(rawData);

         if (validator != null && !validator(document))
         {
            data = default(T);
            return false;
         }

         data = Deserializer.DeserializeNode<T>(document.Root, GetRootNamespace(document));
         return true;
      }

      public static FileIOResult WriteFile<T>(string file, T data, Func<XDocument, bool> validator = null)
      {
         var accessResult = FileHelper.WaitForFileAccess(file, false);
         if (!accessResult)
         {
            Log.Warning($"Failed to gain write access to file [{file}]");
            return accessResult;
         }

         // The value is serialized first so the validator checks exactly what would be saved. On
         // rejection, InvalidArgument is returned and the file is left untouched.
         var document = new XDocument(Serializer.SerializeNode(data));

         if (validator != null && !validator(document))
         {
            return FileIOResult.InvalidArgument(file);
         }

         // DisableFormatting writes the XML without indentation or line breaks.
         document.Save(file, SaveOptions.DisableFormatting);
         Log.Info($"Saved [{file}]");

         return FileIOResult.Success();
      }

      public static T ReadFile<T, I>(string file, Func<XDocument, bool> validator = null, Type[] subTypes = null) where T : System.Collections.Generic.IList<I>
      {
         if (TryReadFile<T, I>(file, out T data, validator, subTypes)) return data;

         throw new Exception("Failed to load the file");
      }

      public static bool TryReadFile<T, I>(string file, out T data, Func<XDocument, bool> validator = null, Type[] subTypes = null) where T : System.Collections.Generic.IList<I>
      {
         if (!FileHelper.WaitForFileAccess(file, true))
         {
            data = default(T);
            Log.Warning($"Failed to gain read access to file [{file}]");
            return false;
         }

         // Unlike the single-value TryReadFile, errors from Load or deserialization are not caught
         // here.
         var document = XDocument.Load(file);

         if (validator != null && !validator(document))
         {
            data = default(T);
            return false;
         }

         data = Deserializer.DeserializeArrayNode<T, I>(document.Root, GetRootNamespace(document), subTypes);
         Log.Info($"Opened [{file}]");

         return true;
      }

      public static void WriteFile<T, I>(string file, T data, Func<XDocument, bool> validator = null) where T : System.Collections.IList, System.Collections.Generic.IList<I>
      {
         // A failed access is only logged and the method returns normally, while a validator
         // rejection below throws.
         if (!FileHelper.WaitForFileAccess(file, false))
         {
            Log.Warning($"Failed to gain write access to file [{file}]");
            return;
         }

         var document = new XDocument(Serializer.SerializeArrayNode(data));

         if (validator != null && !validator(document))
         {
            throw new Exception("Serialized data is not valid");
         }

         document.Save(file, SaveOptions.DisableFormatting);
         Log.Info($"Saved [{file}]");
      }

      private static string GetRootNamespace(XDocument document)
      {
         // Takes the namespace of the root element itself, or an empty string when it has none.
         return document.Root.Name.NamespaceName;
      }
   }
}
