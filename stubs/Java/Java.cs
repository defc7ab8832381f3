// Stands in for the Java.* bindings of Mono.Android (Java.Lang, Java.Lang.Reflect, Java.Net, Java.Util, Java.Nio).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        /// <summary>
        /// Always IntPtr.Zero here; in Mono.Android this is the JNI reference of the Java peer.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public Class Class => new Class(GetType());

        public static implicit operator Object(bool value) => new Boolean(value);
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value)
        {
            Value = value;
        }

        public bool Value { get; }

        public override string ToString() => Value ? "true" : "false";
    }

    public sealed class Class : Object
    {
        readonly Type type;

        internal Class(Type type)
        {
            this.type = type;
        }

        public Reflect.Field GetDeclaredField(string name)
        {
            // Searches the .NET fields of the C# type, not the fields of a Java class.
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (field == null)
                throw new NoSuchFieldException(name);
            return new Reflect.Field(field);
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        readonly FieldInfo field;

        internal Field(FieldInfo field)
        {
            this.field = field;
        }

        public bool Accessible { get; set; }

        public void SetBoolean(Java.Lang.Object obj, bool value)
        {
            // Accessible is never checked, so private fields are set whether or not it is true.
            field.SetValue(field.IsStatic ? null : obj, value);
        }
    }
}

namespace Java.Util
{
    public interface IEnumeration : Android.Runtime.IJavaObject
    {
        bool HasMoreElements { get; }
        Java.Lang.Object NextElement();
    }
}

namespace Java.Util.Concurrent.Atomic
{
    public class AtomicBoolean : Java.Lang.Object
    {
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
    }
}

namespace Java.Net
{
    // The host's network interfaces.
    public sealed class NetworkInterface : Java.Lang.Object
    {
        readonly System.Net.NetworkInformation.NetworkInterface nic;

        NetworkInterface(System.Net.NetworkInformation.NetworkInterface nic)
        {
            this.nic = nic;
        }

        public string Name => nic.Name;

        public byte[] GetHardwareAddress() => nic.GetPhysicalAddress().GetAddressBytes();

        public static Java.Util.IEnumeration NetworkInterfaces
        {
            get
            {
                var list = new List<Java.Lang.Object>();
                foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    list.Add(new NetworkInterface(nic));
                return new Enumeration(list);
            }
        }

        sealed class Enumeration : Java.Lang.Object, Java.Util.IEnumeration
        {
            readonly List<Java.Lang.Object> items;
            int next;

            public Enumeration(List<Java.Lang.Object> items)
            {
                this.items = items;
            }

            public bool HasMoreElements => next < items.Count;

            /// <summary>
            /// Past the end this throws ArgumentOutOfRangeException, where Java throws
            /// NoSuchElementException.
            /// </summary>
            public Java.Lang.Object NextElement() => items[next++];
        }
    }
}
