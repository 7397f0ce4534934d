using System;
using System.Web;
using Newtonsoft.Json;

namespace FenneNix
{
    /// <summary>Writes a string property HTML-encoded into JSON (menu captions, links shown in the page) and decodes it when read back.</summary>
    public class HTMLPropertyConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : HttpUtility.HtmlDecode(Convert.ToString(reader.Value));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(HttpUtility.HtmlEncode((string)value));
        }
    }
}
