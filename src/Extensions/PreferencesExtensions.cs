/*
 * Stores objects in IPreferences as JSON strings under a key and reads them back.
 */
using System.Text.Json;

namespace WeltaTix.Extensions
{
    public static class PreferencesExtensions
    {
        public static T GetObject<T>(this IPreferences preferences, string key, T defaultValue)
            where T : class
        {
            // A missing key returns the default without deserializing, but a stored JSON null
            // deserializes to null rather than the default.
            var objString = preferences.Get<string>(key, null);
            return objString == null
                ? defaultValue
                : JsonSerializer.Deserialize<T>(objString);
        }

        public static void SetObject<T>(this IPreferences preferences, string key, T value)
        {
            var objString = JsonSerializer.Serialize(value);

            preferences.Set(key, objString);
        }
    }
}
