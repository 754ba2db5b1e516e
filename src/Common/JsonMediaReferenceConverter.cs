/*
 * Reads JSON into a MediaReference or a MediaReferenceList<MediaReference> by parsing with
 * MediaReferenceBase.Parse. It writes either type back as its ToString() value. The class is
 * registered as a JsonConverter service.
 */
using System;
using EPiServer.ServiceLocation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ImageVault.EPiServer.Common;

namespace ImageVault.EPiServer.UI.Common
{
    [ServiceConfiguration(typeof(JsonConverter))]
    public class JsonMediaReferenceConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (typeof(MediaReferenceList<MediaReference>).IsAssignableFrom(objectType))
            {
                return true;
            }

            return typeof(MediaReference).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                // A single reference expects a JSON object; any other convertible type is read as
                // an array, with one parsed reference per element.
                if (typeof(MediaReference).IsAssignableFrom(objectType))
                {
                    var item = JObject.Load(reader);
                    return MediaReferenceBase.Parse<MediaReference>(item);
                }
                else
                {
                    var refs = JArray.Load(reader);
                    var mediaReferences = new MediaReferenceList<MediaReference>();
                    foreach (var jToken in refs)
                    {
                        var p = MediaReferenceBase.Parse<MediaReference>(jToken);
                        mediaReferences.Add(p);
                    }

                    return mediaReferences;
                }
            }
            catch (Exception)
            {
                // Any load or parse failure returns null rather than throwing, so one bad array
                // element discards the whole list.
                return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Output is a plain JSON string, not the object or array shape that ReadJson consumes.
            writer.WriteValue(value.ToString());
        }
    }
}
