using System;
using System.Collections.Generic;
using System.Linq;
using Common.Print.ViewModels.Standard;
using Newtonsoft.Json.Serialization;

namespace Common.Print.ViewModels
{
    /// <summary>
    /// The element types a template may hold: the standard ones and those a module registers while it prints.
    /// A template naming any other type does not load.
    /// </summary>
    public class PrintEditorViewModel
    {
        private static readonly List<Type> s_elementTypes = new List<Type>
        {
            typeof(PrintHeaderClientElementViewModel),
            typeof(PrintLogoTextElementViewModel),
        };

        public static IEnumerable<Type> ElementTypes => s_elementTypes;

        public static void RegisterExternalElement(Type type)
        {
            if (!s_elementTypes.Contains(type))
                s_elementTypes.Add(type);
        }

        public static void UnregisterExternalElement(Type type)
        {
            s_elementTypes.Remove(type);
        }

        /// <summary>Names element types in template files by their full name and resolves only known types.</summary>
        internal class ElementBinder : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName)
            {
                return ElementTypes.FirstOrDefault(t => t.FullName == typeName)
                    ?? throw new InvalidOperationException("Unknown print element: " + typeName);
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }
        }
    }
}
