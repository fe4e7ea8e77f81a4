using System.Diagnostics;

namespace Ellemex.Library.Extensions
{
    /// <summary>
    /// Extension methods for any object.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Reports an object that reached its finalizer without being disposed.
        /// </summary>
        public static void ObjectNotDisposedError(this object obj)
        {
            Trace.TraceError("Object of type {0} was not disposed.", obj.GetType().FullName);
        }
    }
}
