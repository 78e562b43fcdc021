/*
 * Turns objects into XElement trees in the shape Deserializer reads. Encoder-backed types become
 * one element holding encoded text, optionally as CDATA. Other types use their cached ComplexType:
 * traits become attributes, children are serialized recursively under their runtime type,
 * collections go through SerializeArrayNode, then text is written. Any element may get a name
 * attribute and static header attributes. A required child or collection left null throws, while
 * optional ones are omitted.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Pro.Common.Collections;
using Pro.Common.DataStore;
using Pro.Common.Reflection;
using Pro.Serialization.Utility;

namespace Pro.Serialization.XSerialization
{
    public static class Serializer
    {
        /// <summary>
        /// Uses the static type T, so pass the runtime type to the non-generic overload to write a
        /// subtype's own properties.
        /// </summary>
        public static XElement SerializeNode<T>(
            T instance,
            string alias = null,
            bool isEscaped = false,
            bool displayName = false,
            string name = null,
            IEnumerable<KeyValuePair<string, string>> staticHeaders = null)
        {
            return SerializeNode(instance, typeof(T), alias, isEscaped, displayName, name, staticHeaders);
        }
        
        public static XElement SerializeNode(
            object instance,
            Type type,
            string nameAlias = null,
            bool isEscaped = false,
            bool displayName = false,
            string name = null,
            IEnumerable<KeyValuePair<string, string>> staticHeaders = null)
        {
            XElement node;

            // The type decides the path: encoder-backed values become text, everything else is
            // built from metadata.
            if (!CommonTypeEncoders.HasEncoder(type))
            {
                // The element is named after the type's simple Name unless an alias is given.
                // FindItemType matches on this name when reading.
                node = new XElement(string.IsNullOrWhiteSpace(nameAlias) ? type.Name : nameAlias);
                ComplexType metadata = type.GetComplexType();

                foreach (PropertyMetadata pMetadata in metadata.Traits)
                {
                    var getter = pMetadata.Getter;
                    string value = EncodeValue(getter.TargetType, getter.Invoke(instance));
                    // A required trait is written even when it encodes to empty text, while an
                    // optional one is written only when non-empty. For example, an optional null
                    // string encodes to "" and is omitted.
                    if (!pMetadata.IsOptional || !string.IsNullOrEmpty(value))
                    {
                        node.Add(new XAttribute(getter.Name, value) );
                    }
                }

                foreach (ChildPropertyMetadata pMetadata in metadata.Children)
                {
                    var getter = pMetadata.Getter;
                    var childValue = getter.Invoke(instance);
                    if (childValue != null)
                    {
                        // The runtime type is passed so a subtype writes its own properties and
                        // element name.
                        node.Add(SerializeNode(
                            childValue,
                            childValue.GetType(),
                            pMetadata.NameAlias,
                            pMetadata.IsEscaped,
                            pMetadata.IsNameDisplayed,
                            getter.Name,
                            pMetadata.StaticHeaders
                            ));
                    } else if (!pMetadata.IsOptional)
                    {
                        throw new Exception("Non optional child was not set");
                    }
                }

                foreach (CollectionPropertyMetadata pMetadata in metadata.Collections)
                {
                    var getter = pMetadata.Getter;
                    // The loader only classifies IList-assignable properties as collections, so
                    // this cast holds for them.
                    var collectionValue = (System.Collections.IList)getter.Invoke(instance);
                    if (collectionValue != null)
                    {
                        var arrayNode = SerializeArrayNode(
                            collectionValue,
                            pMetadata.NameAlias,
                            pMetadata.IsEscaped,
                            pMetadata.IsNameDisplayed,
                            getter.Name,
                            pMetadata.StaticHeaders
                            );
                        // A mixed collection's items go straight under the owner, where the reader
                        // looks for them.
                        node.Add(pMetadata.IsMixed ? arrayNode.Elements() : (object)arrayNode);
                    } else if (!pMetadata.IsOptional)
                    {
                        throw new Exception("Non optional collection was not set");
                    }
                }

                if (metadata.Text != null)
                {
                    var getter = metadata.Text.Getter;
                    // Assigning Value replaces every child node added above with this text.
                    // Attributes are kept.
                    node.Value = EncodeValue(getter.TargetType, getter.Invoke(instance));
                }

                // An enum that produced no text gets its number as content, which Deserializer
                // decodes from the element text.
                if (string.IsNullOrWhiteSpace(node.Value) && instance.GetType().IsEnum)
                    node.Value = EncodeValue(instance.GetType(), instance);
            } else
            {
                var encoded = EncodeValue(type, instance);
                // The name defaults to SimpleTypeChildElement, which Deserializer requires for
                // simple list items. The "as object" cast gives both branches of the conditional a
                // common type.
                node = new XElement(!string.IsNullOrWhiteSpace(nameAlias) ? nameAlias : Constants.SimpleTypeChildElement, isEscaped ? new XCData(encoded) : encoded as object);
            }

            // The name attribute is written when there is no alias, or when displayName forces it.
            // FindElement depends on it when no alias is set.
            if (!string.IsNullOrWhiteSpace(name) && (string.IsNullOrWhiteSpace(nameAlias) || displayName))
            {
                node.Add(new XAttribute(Constants.ElementNameAttribute, name));
            }

            if (staticHeaders != null)
            {
                staticHeaders.ForEach(h => node.Add(new XAttribute(h.Key, h.Value)));
            }

            return node;
        }

        /// <summary>
        /// Encodes a value
        /// </summary>
        private static string EncodeValue(Type targetType, object value)
        {
            if (targetType.IsEnum)
            {
                // Enums are stored as their number, e.g. a value of 3 becomes "3" and of -1 "-1".
                return Enum.Format(targetType, value, "D");
            } else if (targetType.IsProtoMessage())
           {
                return ProtoHelper.EncodeBase64((Google.Protobuf.IMessage)value);
            }

            // A null encoder result becomes an empty string, so the optional-trait check above can
            // drop it.
            return CommonTypeEncoders.GetEncoder(targetType)(value) ?? string.Empty;            
        }

      
        public static XElement SerializeArrayNode(System.Collections.IList collection, 
            string nameAlias = null,
            bool isEscaped = false,
            bool displayName = false,
            string name = null,
            IEnumerable<KeyValuePair<string, string>> staticHeaders = null)
        {
            // The wrapper defaults to CollectionElement, the same name Deserializer looks for.
            var node = new XElement(!string.IsNullOrWhiteSpace(nameAlias) ? nameAlias : Constants.CollectionElement);
            if (!string.IsNullOrWhiteSpace(name) && (string.IsNullOrWhiteSpace(nameAlias) || displayName))
            {
                node.Add(new XAttribute(Constants.ElementNameAttribute, name));
            }

            if (staticHeaders != null)
            {
                staticHeaders.ForEach(h => node.Add(new XAttribute(h.Key, h.Value)));
            }

            if (collection != null)
            {
                foreach (var item in collection)
                {
                    // Items get no alias or name, so complex items are named by their runtime type
                    // and simple ones by SimpleTypeChildElement. isEscaped affects only simple
                    // items.
                    node.Add(SerializeNode(item, item.GetType(), isEscaped: isEscaped));
                }
            }

            return node;
        }
    }
}
