/*
 * JSON form of the job's UTC times (Job.CreationDateTimeUtc and the last start/complete times):
 * written as a plain local-style time without a time zone ("2024-01-31T13:45:00"), read back as
 * a UTC DateTime.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace RalviRio.Common.Types
{
    internal sealed class LocalTimeConverter : JsonConverter
    {
        private const string Format = "yyyy-MM-ddTHH:mm:ss";

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(((DateTime)value).ToString(Format, CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return objectType == typeof(DateTime?) ? (object)null : DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
            }
            DateTime time = reader.Value is DateTime dt
                ? dt
                : DateTime.ParseExact((string)reader.Value, Format, CultureInfo.InvariantCulture, DateTimeStyles.None);
            return DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }
    }
}
