/*
 * Turns a resource key into the text of the current UI culture through WPFLocalizeExtension, as
 * the views do; a key without a text comes back unchanged.
 */
using WPFLocalizeExtension.Extensions;

namespace Privivia.ObdeRex
{
    public static class Translation
    {
        public static string TranslateString(string key)
        {
            if (key == null)
                return null;
            new LocExtension(key).ResolveLocalizedValue(out string text);
            return text;
        }
    }
}
