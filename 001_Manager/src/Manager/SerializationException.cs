namespace Manager
{
    using System;

    // Raised by Serialization.Deserialize for a type GUID this version does not know (a newer file).
    public sealed class SerializationException : Exception
    {
    }
}
