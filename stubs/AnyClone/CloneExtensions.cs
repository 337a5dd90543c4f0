// Stand-in for AnyClone (not served): its Clone() extension, done by the served DeepCloner.
using Force.DeepCloner;

namespace AnyClone
{
    public static class CloneExtensions
    {
        /// <summary>
        /// A deep copy of the object and all it references.
        /// </summary>
        public static T Clone<T>(this T source)
        {
            return source.DeepClone();
        }
    }
}
