// Stand-in for WPFLocalizeExtension's LocExtension: resolves a "[Assembly:][Dictionary:]Key" through LocalizeDictionary in its current culture.
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        public LocExtension(object key)
        {
            Key = key?.ToString();
        }

        public string Key { get; set; }

        /// <summary>
        /// Looks the key up; true when found. A missing text resolves to the key itself (as the
        /// library shows missing keys), any other missing value to default.
        /// </summary>
        public bool ResolveLocalizedValue<TValue>(out TValue resolvedValue)
        {
            var parts = Key.Split(':');
            var key = parts[^1];
            var dictionary = parts.Length > 1 ? parts[^2] : null;
            var assembly = parts.Length > 2 ? parts[^3] : null;
            var value = LocalizeDictionary.Instance.GetLocalizedObject(assembly, dictionary, key, LocalizeDictionary.Instance.Culture);
            if (value is TValue found)
            {
                resolvedValue = found;
                return true;
            }
            resolvedValue = typeof(TValue) == typeof(string) ? (TValue)(object)key : default;
            return false;
        }
    }
}
