using System;
using System.IO;

namespace AlveZa
{
    /// <summary>
    /// A file as it travels to the station: its name and its bytes, serialized with BinaryFormatter.
    /// </summary>
    [Serializable]
    public class BeltaDorFile
    {
        public string Name { get; set; }
        public byte[] FileBytes { get; set; }

        public BeltaDorFile(string path)
        {
            Name = Path.GetFileName(path);
            FileBytes = File.ReadAllBytes(path);
        }
    }
}
