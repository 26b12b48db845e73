// Stand-in for ServiceStack.DataAnnotations (not served): the attributes the models carry, read by the OrmLite stand-in.
using System;

namespace ServiceStack.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public class AliasAttribute : Attribute
    {
        public string Name { get; set; }
        public AliasAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SchemaAttribute : Attribute
    {
        public string Name { get; set; }
        public SchemaAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultAttribute : Attribute
    {
        public Type Type { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Only the (Type, string) constructor exists here, unlike ServiceStack, whose
        /// DefaultAttribute also takes a plain int, double or string.
        /// </summary>
        public DefaultAttribute(Type type, string value) { Type = type; Value = value; }
    }
}
