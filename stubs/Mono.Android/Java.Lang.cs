// Stand-in for Mono.Android's Java.Lang (Java.Lang.Object, Java.Lang.String): the base type that values coming from the
// Java side arrive as; a String wraps a .NET string and gives it back from ToString().
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public sealed class String : Object
    {
        readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }
}
