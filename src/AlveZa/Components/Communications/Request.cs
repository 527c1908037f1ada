using System;

namespace AlveZa.Components.Communications
{
    /// <summary>
    /// A request from a client, found again by its GUID.
    /// </summary>
    [Serializable]
    public class Request
    {
        public Guid GUID = Guid.NewGuid();

        [NonSerialized]
        public UserConnection Client;
    }
}
