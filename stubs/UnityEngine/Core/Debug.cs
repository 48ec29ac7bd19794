// Stand-in for UnityEngine.Debug (Unity engine): warnings, errors and exceptions go to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogWarning(object message, Object context = null) => Write("Warning", message, context);

        public static void LogError(object message, Object context = null) => Write("Error", message, context);

        public static void LogException(Exception exception, Object context = null) => Write("Exception", exception, context);

        private static void Write(string kind, object message, Object context)
        {
            string where = (object)context == null ? string.Empty : $" [{context}]";
            // The context object is printed as text; Unity instead links the console entry to that
            // object.
            Console.Error.WriteLine($"[Unity {kind}]{where} {message}");
        }
    }
}
