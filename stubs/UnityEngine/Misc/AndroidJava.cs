// Stand-in for the engine's AndroidJavaObject and AndroidJavaClass (UnityEngine): this host has no Android runtime, so every
// call logs that and answers the type's default; a caller that goes on using the default (null) object fails as off-device.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            NoRuntime(methodName);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            NoRuntime(methodName);
            return default(T);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            NoRuntime(methodName);
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            NoRuntime(fieldName);
            return default(T);
        }

        public void Dispose()
        {
        }

        private void NoRuntime(string member)
        {
            Debug.Log("No Android runtime: " + className + "." + member + " answers its default");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
