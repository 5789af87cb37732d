/*
 * Turns a type name string into a Type. Generic List and Dictionary names are parsed here: their
 * bracketed argument names are cut out and each is resolved through the same entry point. Every
 * other name, and any List or Dictionary name that these parsers reject, goes to Type.GetType,
 * which throws when the name is unknown.
 */
using System;
using System.Collections.Generic;

namespace Nortaren.Mobile.Core
{
    internal class TypeResolver
    {
        /// <summary>
        /// Holds "System.Collections.Generic", used as a cheap prefix check before any bracket
        /// parsing is tried.
        /// </summary>
        private static readonly string GenericNamespace = typeof(IEnumerable<>).Namespace;
        private static readonly Type ListType = typeof(List<>);
        private static readonly Type DictionaryType = typeof(Dictionary<,>);

        /// <summary>
        /// Because of the throwing fallback, this method throws instead of returning null for an
        /// unknown name.
        /// </summary>
        public Type ResolveType(string typeName)
        {
            return ResolveGenericType(typeName) ?? Type.GetType(typeName, throwOnError: true);
        }

        private Type ResolveGenericType(string typeName)
        {
            // A name in this namespace that is neither a List nor a Dictionary makes both parsers
            // return null, so it falls through to Type.GetType.
            if (typeName.StartsWith(GenericNamespace))
            {
                return ResolveList(typeName, ResolveType)
                       ?? ResolveDictionary(typeName, ResolveType);
            }

            return null;
        }

        private Type ResolveList(string typeName, Func<string, Type> resolveInnerType)
        {
            if (typeName.StartsWith(ListType.FullName))
            {
                // For "System.Collections.Generic.List`1[[System.Int32, mscorlib]]" this yields
                // "System.Int32, mscorlib".
                string innerTypeName = GetInnerTypeName(typeName);

                if (!string.IsNullOrEmpty(innerTypeName))
                {
                    Type innerType = resolveInnerType(innerTypeName);
                    if (innerType != null)
                    {
                        return ListType.MakeGenericType(innerType);
                    }
                }
            }

            return null;
        }

        private Type ResolveDictionary(string typeName, Func<string, Type> resolveInnerType)
        {
            if (typeName.StartsWith(DictionaryType.FullName, StringComparison.Ordinal))
            {
                const int openingBracketsCount = 2;

                // For "System.Collections.Generic.Dictionary`2[[System.String,
                // mscorlib],[System.Int32, mscorlib]]", startIndex skips the "[[" and endIndex is
                // Length-3, the last character before "]]". That gives the key "System.String,
                // mscorlib" and the value "System.Int32, mscorlib". A name without "],[" leaves
                // middleIndex at -1, and then Substring throws.
                int startIndex = DictionaryType.FullName.Length + openingBracketsCount;
                int middleIndex = typeName.IndexOf("],[", StringComparison.Ordinal);
                int endIndex = typeName.Length - (openingBracketsCount + 1);

                string keyTypeName = typeName.Substring(startIndex, middleIndex - startIndex);
                string valueTypeName = typeName.Substring(middleIndex + openingBracketsCount + 1, endIndex - middleIndex - openingBracketsCount);

                if (!string.IsNullOrEmpty(keyTypeName) && !string.IsNullOrEmpty(valueTypeName))
                {
                    Type keyType = resolveInnerType(keyTypeName);
                    Type valueType = resolveInnerType(valueTypeName);

                    if (keyType != null && valueType != null)
                    {
                        return DictionaryType.MakeGenericType(keyType, valueType);
                    }
                }
            }

            return null;
        }

        private string GetInnerTypeName(string typeName)
        {
            int startIndex = 0;
            return GetInnerTypeName(typeName, ref startIndex);
        }

        /// <summary>
        /// Prefers the "[[" form, where arguments are assembly-qualified, over a single "[". It
        /// returns the text between the opening brackets and the closing "]" and moves startIndex
        /// to that "]". It returns null when no bracket is found.
        /// </summary>
        private string GetInnerTypeName(string typeName, ref int startIndex)
        {
            const int openCloseBracketsCount = 2;
            const int openCloseBracketCount = 1;

            int endIndex;
            int innerStartIndex = typeName.IndexOf("[[", startIndex);
            int bracketsCount = openCloseBracketsCount;
            if (innerStartIndex < 0)
            {
                innerStartIndex = typeName.IndexOf("[", startIndex);
                bracketsCount = openCloseBracketCount;
            }
            if (innerStartIndex >= 0)
            {
                innerStartIndex = innerStartIndex + bracketsCount;
                // Searches back from just before the trailing bracket(s) for an inner "]". If
                // there is none, the first "]" after the opening is used, e.g. Length-1 for
                // "List`1[System.Int32]".
                int innerEndIndex = typeName.LastIndexOf("]", typeName.Length - bracketsCount - 1, typeName.Length - bracketsCount - innerStartIndex);
                endIndex = innerEndIndex < 0 ? typeName.IndexOf("]", innerStartIndex) : innerEndIndex;
                if (endIndex >= 0)
                {
                    startIndex = endIndex;
                    return typeName.Substring(innerStartIndex, endIndex - innerStartIndex);
                }
            }

            return null;
        }
    }
}
