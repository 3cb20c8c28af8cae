// Stand-in for the device's Java side (AndroidJavaClass, AndroidJavaObject): no device here, each
// call is printed with its class, method and arguments.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;

        /// <summary>What the Java side throws at the next call; the host sets it to play a failing device.</summary>
        public static Exception NextError;

        public AndroidJavaObject(string className)
        {
            this.className = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + fieldName) : default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            Print(methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Print(methodName, args);
        }

        private void Print(string methodName, object[] args)
        {
            Exception error = NextError;
            NextError = null;
            if (error != null)
            {
                throw error;
            }
            Console.WriteLine("[Java] {0}.{1}({2})", className, methodName, string.Join(", ", args));
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
