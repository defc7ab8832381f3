// Stands in for Android.Runtime (Mono.Android): the Java object interface, JavaCast and the JNI entry points.
using System;

namespace Android.Runtime
{
    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }

    public struct JValue
    {
        public JValue(bool value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    // There is no Java VM off the phone: lookups find nothing and calls do nothing.
    public static class JNIEnv
    {
        public static IntPtr GetObjectClass(IntPtr jobject) => IntPtr.Zero;

        public static IntPtr GetMethodID(IntPtr jclass, string name, string signature) => IntPtr.Zero;

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
        {
        }
    }
}
