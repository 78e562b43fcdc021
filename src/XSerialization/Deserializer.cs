/*
 * Rebuilds objects from the XML that Serializer writes. DeserializeNode decodes element text
 * directly for encoder-backed and enum types. For other types it constructs an instance and fills
 * it from its ComplexType: traits from attributes, children from nested elements, collections
 * through DeserializeArrayNode, then the text content. FindElement locates elements by alias or by
 * the name attribute, and FindItemType picks the concrete type from the alias, the element name
 * and the known subtypes. Missing required data throws, while list elements whose type cannot be
 * resolved are skipped.
 */
using Pro.Common.DataStore;
using Pro.Common.Logging;
using Pro.Common.Reflection;
using Pro.Serialization.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Pro.Serialization.XSerialization
{
    public static class Deserializer
    {
        public static T DeserializeNode<T>(XElement node, string rootNamespace)
        {
            return (T)DeserializeNode(node, typeof(T), rootNamespace);
        }

        public static object DeserializeNode(XElement node, Type type, string rootNamespace)
        {
            // Types with a common encoder and enums are read straight from the element text;
            // others are built property by property.
            if (!CommonTypeEncoders.HasEncoder(type) && !type.IsEnum)
            {
                // Properties without metadata keep whatever value the construction gave them.
                var instance = type.Construct();
                var metadata = type.GetComplexType();

                foreach (var trait in metadata.Traits)
                {
                    var setter = trait.Setter;
                    // Looked up under the setter's name with no namespace, matching how Serializer
                    // writes each trait under its getter's name.
                    var attributeNode = node.Attribute(setter.Name);
                    if (attributeNode != null)
                    {
                        setter.Invoke(instance, DecodeValue(setter.TargetType, attributeNode.Value));
                    } else if (!trait.IsOptional)
                    {
                        throw new Exception("Trait data is missing");
                    }
                }

                foreach (var child in metadata.Children)
                {
                    var setter = child.Setter;
                    var elementNode = FindElement(node.Elements(), child.NameAlias, setter.Name);
                    if (elementNode != null)
                    {
                        // A type alias on the child takes precedence over the element's name.
                        var childType = FindItemType(elementNode, child.TypeAlias, setter.TargetType, child.SubTypes);

                        if (childType != null)
                        {
                            setter.Invoke(instance, DeserializeNode(elementNode, childType, rootNamespace));
                        } else
                        {
                            throw new Exception("Child type is unknown");
                        }
                    } else if (!child.IsOptional)
                    {
                        throw new Exception("Child element is missing");
                    }
                }

                foreach (var collection in metadata.Collections)
                {
                    var setter = collection.Setter;
                    if (!collection.IsMixed)
                    {
                        // With a root namespace, the name takes XName's "{namespace}local" form.
                        // For example, "urn:a" with alias "Items" gives "{urn:a}Items".
                        string collectionName = !string.IsNullOrWhiteSpace(collection.NameAlias) ? collection.NameAlias : Constants.CollectionElement;

                        if (!string.IsNullOrEmpty(rootNamespace))
                        {
                            collectionName = $"{{{rootNamespace}}}{collectionName}";
                        }

                        // Only elements with the expected wrapper name are candidates. FindElement
                        // then picks one by alias or by name attribute.
                        var collectionNode = FindElement(node.Elements(collectionName), collection.NameAlias, setter.Name);
                        if (collectionNode != null)
                        {
                            setter.Invoke(instance, DeserializeArrayNode(collectionNode, setter.TargetType, collection.ItemType, rootNamespace, collection.SubTypes));
                        } else if (!collection.IsOptional)
                        {
                            throw new Exception("Collection is missing");
                        }
                    } else
                    {
                        // Mixed items sit directly under the owner, so every child element is
                        // tried. An element is kept only if FindItemType resolves a type for it.
                        setter.Invoke(instance, DeserializeArrayNode(node, setter.TargetType, collection.ItemType, rootNamespace, collection.SubTypes));
                    }
                }

                if (metadata.Text != null)
                {
                    var setter = metadata.Text.Setter;
                    // XElement.Value joins the text of all descendants. Whitespace-only content
                    // counts as missing.
                    if (!string.IsNullOrWhiteSpace(node.Value))
                    {
                        setter.Invoke(instance, DecodeValue(setter.TargetType, node.Value));
                    } else if (!metadata.Text.IsOptional)
                    {
                        throw new Exception("Text data is missing");
                    }
                }

                return instance;
            }
            // This covers the encoder-backed and enum types excluded above.
            return DecodeValue(type, node.Value);
        }

        /// <summary>
        /// With no alias, an element matches when its name attribute equals the property name. With
        /// an alias, the local element name is compared, ignoring any namespace. In both cases the
        /// first match wins.
        /// </summary>
        private static XElement FindElement(IEnumerable<XElement> elements, string alias, string name)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                return elements.FirstOrDefault(e => e.Attribute(Constants.ElementNameAttribute)?.Value == name);
            } else
            {
                return elements.FirstOrDefault(e => alias == e.Name.LocalName);
            }
        }

        /// <summary>
        /// Decodes a value
        /// </summary>
        private static object DecodeValue(Type targetType, string value)
        {
            if (targetType.IsEnum)
            {
                // Enum.Parse accepts the numeric text Serializer writes; for example, "3" gives
                // the value 3 whether or not it is a named member.
                return Enum.Parse(targetType, value);
            } else if (targetType.IsProtoMessage())
            {
                return ProtoHelper.DecodeBase64(targetType, value);
            }

            return CommonTypeEncoders.GetDecoder(targetType)(value);
        }

        public static T DeserializeArrayNode<T, I>(XElement node, string rootNamespace, Type[] subTypes = null) where T : IList<I>
        {
            return (T)DeserializeArrayNode(node, typeof(T), typeof(I), rootNamespace, subTypes);
        }

        public static IList DeserializeArrayNode(XElement node, Type collectionType, Type itemType, string rootNamespace, Type[] subTypes = null)
        {
            // The collection type needs a public parameterless constructor and must implement
            // IList.
            var collection = (IList)Activator.CreateInstance(collectionType);

            foreach (var child in node.Elements())
            {
                // For complex item types, each element resolves its own type. For encoder-backed
                // items, only elements named SimpleTypeChildElement are read and the rest are
                // ignored.
                if (!CommonTypeEncoders.HasEncoder(itemType))
                {
                    var childType = FindItemType(child, null, itemType, subTypes);

                    if (childType != null)
                    {
                        // Elements with no resolvable type are silently dropped.
                        collection.Add(DeserializeNode(child, childType, rootNamespace));
                    }
                } else if (child.Name.LocalName == Constants.SimpleTypeChildElement)
                {
                    collection.Add(DeserializeNode(child, itemType, rootNamespace));
                }
                
            }

            return collection;
        }

        /// <summary>
        /// Resolution order is the explicit alias, then a simple-value element, then the item
        /// type's own name, then the first subtype with that name. For example, with item type
        /// Shape and subtypes [Circle, Square], &lt;circle&gt; gives Circle and &lt;Triangle&gt;
        /// gives null.
        /// </summary>
        private static Type FindItemType(XElement element, Type typeAlias, Type itemType, Type[] subTypes)
        {
            if (typeAlias != null)
            {
                return typeAlias;
            }

            var elementName = element.Name.LocalName;

            // Simple values are written as NSString elements rather than under their type's name.
            if (elementName == Constants.SimpleTypeChildElement && CommonTypeEncoders.HasEncoder(itemType)) return itemType;

            // Only simple type names are compared, ignoring case, so same-named types from
            // different namespaces cannot be told apart.
            if (!itemType.Name.Equals(elementName, StringComparison.OrdinalIgnoreCase))
            {
                return subTypes?.FirstOrDefault(t => t.Name.Equals(elementName, StringComparison.OrdinalIgnoreCase));
            } else
            {
                return itemType;
            }
        }
        
    }
}
