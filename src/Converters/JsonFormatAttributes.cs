using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace WeltaTix.Converters
{
    /// <summary>
    /// A DateTime sent by the API as a number of ticks.
    /// </summary>
    public class JsonDateTimeTicksFormatAttribute : JsonConverterAttribute
    {
        public override JsonConverter CreateConverter(Type typeToConvert) => new TicksConverter();

        class TicksConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => new DateTime(reader.GetInt64());
            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) => writer.WriteNumberValue(value.Ticks);
        }
    }

    /// <summary>
    /// A TimeSpan sent by the API as a number of ticks.
    /// </summary>
    public class JsonTimeSpanTicksFormatAttribute : JsonConverterAttribute
    {
        public override JsonConverter CreateConverter(Type typeToConvert) => new TicksConverter();

        class TicksConverter : JsonConverter<TimeSpan>
        {
            public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => new TimeSpan(reader.GetInt64());
            public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options) => writer.WriteNumberValue(value.Ticks);
        }
    }

    /// <summary>
    /// A DateTime sent by the API as text in the given pattern, read with the invariant culture.
    /// </summary>
    public class JsonDateTimeFormatAttribute : JsonConverterAttribute
    {
        private readonly string format;

        public JsonDateTimeFormatAttribute(string format)
        {
            this.format = format;
        }

        public override JsonConverter CreateConverter(Type typeToConvert) => new PatternConverter(format);

        class PatternConverter(string format) : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
                DateTime.ParseExact(reader.GetString(), format, CultureInfo.InvariantCulture);
            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
                writer.WriteStringValue(value.ToString(format, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// A DateTime sent by the API as "/Date(milliseconds since 1970 UTC)/", with an optional
    /// "+hhmm" offset that does not change the instant; read as local time.
    /// </summary>
    public class MicrosoftDateFormatAttribute : JsonConverterAttribute
    {
        public override JsonConverter CreateConverter(Type typeToConvert) => new MicrosoftDateConverter();

        class MicrosoftDateConverter : JsonConverter<DateTime>
        {
            static readonly Regex Pattern = new(@"^/Date\((-?\d+)([+-]\d{4})?\)/$");

            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var match = Pattern.Match(reader.GetString() ?? "");
                if (!match.Success)
                    throw new JsonException($"Not a /Date(ms)/ value: {reader.GetString()}");

                return DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(match.Groups[1].Value)).LocalDateTime;
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
                writer.WriteStringValue($"/Date({new DateTimeOffset(value).ToUnixTimeMilliseconds()})/");
        }
    }
}
