// Stand-in for AnyClone (not served): its Clone() extension, a deep copy of an object's data.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace AnyClone
{
    public static class CloneExtensions
    {
        /// <summary>
        /// A deep copy of the object and the data it references. Delegates (events, callbacks) are
        /// no data of the object: the copy's are empty, so the copy never reaches their targets.
        /// </summary>
        public static T Clone<T>(this T source)
        {
            return (T)Copy(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object Copy(object source, Dictionary<object, object> copies)
        {
            if (source == null || source is Delegate)
                return null;
            var type = source.GetType();
            if (type.IsPrimitive || type.IsEnum || source is string || source is decimal || source is MemberInfo)
                return source;
            if (copies.TryGetValue(source, out var done))
                return done;
            if (source is Array array)
            {
                var arrayCopy = (Array)array.Clone();
                copies[source] = arrayCopy;
                if (array.Rank == 1 && !type.GetElementType()!.IsPrimitive)
                    for (int i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(Copy(array.GetValue(i), copies), i);
                return arrayCopy;
            }
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            copies[source] = copy;
            for (var t = type; t != null; t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(copy, Copy(field.GetValue(source), copies));
            return copy;
        }
    }
}
