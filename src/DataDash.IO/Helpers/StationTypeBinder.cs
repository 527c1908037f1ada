using System.Runtime.Serialization;

namespace DataDash.IO.Helpers;

/// <summary>
/// Lets BinaryFormatter build only the types that a station's answer is made of; a payload that
/// names any other type is refused.
/// </summary>
public sealed class StationTypeBinder(params Type[] types) : SerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName) =>
        types.FirstOrDefault(type => type.FullName == typeName)
        ?? throw new SerializationException("A station's answer may not hold a " + typeName);
}
