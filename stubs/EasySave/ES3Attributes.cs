// Stand-in for Easy Save's serialization attributes: ES3Serializable, ES3NonSerializable and ES3Ignore (markers the save code reads).
using System;

/// <summary>Saves the member (or the members of the class) even where they would not be saved by default.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class ES3SerializableAttribute : Attribute
{
}

/// <summary>Leaves the member out of saves.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class ES3NonSerializableAttribute : Attribute
{
}

/// <summary>Leaves the member out of saves.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class ES3IgnoreAttribute : Attribute
{
}
