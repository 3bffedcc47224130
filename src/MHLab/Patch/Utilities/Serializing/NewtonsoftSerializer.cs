/*
 * Implements ISerializer with Json.NET. It writes indented JSON and passes VersionConverter in
 * both directions, so IVersion values are written as strings and read back from them.
 */
using MHLab.Patch.Core.Serializing;
using Newtonsoft.Json;

namespace MHLab.Patch.Utilities.Serializing
{
    public sealed class NewtonsoftSerializer : ISerializer
    {
        public string Serialize<TObject>(TObject obj)
        {
            // Indented formatting adds whitespace only; Deserialize reads the result the same way
            // as compact JSON.
            return JsonConvert.SerializeObject(obj, Formatting.Indented, new VersionConverter());
        }

        public TObject Deserialize<TObject>(string data)
        {
            return JsonConvert.DeserializeObject<TObject>(data, new VersionConverter());
        }
    }
}
