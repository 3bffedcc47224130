/*
 * Stand-in for the core types of the MHLab PATCH library that src/MHLab builds on; no package
 * registry serves them. Only the members that src/MHLab uses are here.
 */
using System.Linq;

namespace MHLab.Patch.Core.Client.Progresses
{
    /// <summary>One report of an update's progress, handed to IProgress listeners.</summary>
    public class UpdateProgress
    {
    }
}

namespace MHLab.Patch.Core.Serializing
{
    public interface ISerializer
    {
        string Serialize<TObject>(TObject obj);
        TObject Deserialize<TObject>(string data);
    }
}

namespace MHLab.Patch.Core.Versioning
{
    public interface IVersion
    {
    }

    /// <summary>A dotted version such as 1.4.2: the constructor reads it, ToString writes it back.</summary>
    public class Version : IVersion
    {
        private readonly int[] parts;

        public Version(string version)
        {
            parts = version.Split('.').Select(int.Parse).ToArray();
        }

        public override string ToString()
        {
            return string.Join(".", parts);
        }
    }
}
