using System;
using MHLab.Patch.Core.Versioning;
using Newtonsoft.Json;

namespace MHLab.Patch.Utilities.Serializing
{
    /// <summary>
    /// Stores any IVersion as a single JSON string and reads it back as a concrete Version.
    /// </summary>
    public sealed class VersionConverter : JsonConverter<IVersion>
    {
        public override void WriteJson(JsonWriter writer, IVersion value, JsonSerializer serializer)
        {
            // The string comes from the version's own ToString, so reading it back depends on the
            // Version constructor accepting that form.
            writer.WriteValue(value.ToString());
        }

        public override IVersion ReadJson(JsonReader reader, Type objectType, IVersion existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null reaches the constructor as null, while a number token makes this cast
            // throw InvalidCastException.
            var rawValue = (string)reader.Value;
            return new MHLab.Patch.Core.Versioning.Version(rawValue);
        }
    }
}
