// Stand-in for the Java runtime types (Java.Lang, Java.Lang.Reflect) that the app uses through Xamarin.Android.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Class Class => new Class(GetType().FullName);
        /// <summary>
        /// Dispose releases nothing in this stub. Xamarin.Android frees the object's Java peer
        /// reference.
        /// </summary>
        public void Dispose() { }
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public class NullPointerException : Exception
    {
        public NullPointerException(string message) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message) { }
    }

    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message) : base(message) { }
    }

    /// <summary>A Java class name. There is no Java runtime here, so no class can be loaded by name.</summary>
    public class Class : Object
    {
        public Class(string name) { Name = name; }
        public string Name { get; }
        public static Class ForName(string name) => throw new ClassNotFoundException(name);
        /// <summary>
        /// This stub throws NoSuchMethodException here. Java throws NoSuchFieldException for a
        /// field that is not found.
        /// </summary>
        public Reflect.Field GetDeclaredField(string name) => throw new NoSuchMethodException(name);
        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) => throw new NoSuchMethodException(name);
    }

    public sealed class Boolean : Object
    {
        public static Class Type { get; } = new Class("boolean");
    }

    /// <summary>A thread of its own, as Java.Lang.Thread starts one.</summary>
    public class Thread : Object
    {
        readonly System.Threading.Thread thread;
        public Thread(Action runnable) { thread = new System.Threading.Thread(() => runnable()) { IsBackground = true }; }
        public void Start() => thread.Start();
        public static void Sleep(long milliseconds) => System.Threading.Thread.Sleep((int)milliseconds);
    }
}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        public Java.Lang.Object Get(Java.Lang.Object target) => throw new NoSuchMethodException("Get");
    }

    public class Method : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        public object Invoke(Java.Lang.Object target, params object[] args) => throw new NoSuchMethodException("Invoke");
    }
}
