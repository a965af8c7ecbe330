/*
 * Holds one protocol step's parameter with its variable and a '|'-separated key=value property
 * string. GetProperties, GetProperty and SetProperty parse and edit that string, and SetProperty
 * raises PropertyChanged for Properties after each change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Protocol;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public sealed class TestParameter : INotifyPropertyChanged
    {
        #region Fields
        private const char KeySeparator = '|';
        private const char ValueSeparator = '=';
        #endregion

        #region Events
        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of the serialized object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties
        public int TestParameterId { get; set; }

        public Variable TestVar { get; set; }

        public string Properties { get; set; }

        public ProtocolStep ProtocolStep { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Keys compare case-sensitively here and the first occurrence wins. Pairs without '=' are
        /// skipped, and a value holding '=' is cut at it.
        /// </summary>
        public Dictionary<string, string> GetProperties()
        {
            var dictionary = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(Properties))
                return dictionary;
            var values = from kvp in Properties.Split(KeySeparator)
                         let pair = kvp.Split(ValueSeparator)
                         where pair.Length > 1
                         let key = pair[0]
                         let value = pair[1]
                         select new KeyValuePair<string, string>(key, value);

            foreach (var pair in values)
            {
                if (dictionary.ContainsKey(pair.Key))
                    continue;
                dictionary.Add(pair.Key, pair.Value);
            }

            return dictionary;
        }

        /// <summary>
        /// Unlike GetProperties, keys here match case-insensitively; the first match is returned,
        /// or an empty string if none matches.
        /// </summary>
        public string GetProperty(string key)
        {
            if (string.IsNullOrEmpty(Properties))
                return "";

            var values = from kvp in Properties.Split(KeySeparator)
                         let pair = kvp.Split(ValueSeparator)
                         where pair.Length > 1 && pair[0].ToLower() == key.ToLower()
                         select pair;

            foreach (var pair in values)
                return pair[1];

            return string.Empty;
        }

        public void SetProperty(string key, string value)
        {
            var sep = KeySeparator.ToString(CultureInfo.InvariantCulture);
            var ass = ValueSeparator.ToString(CultureInfo.InvariantCulture);

            if (string.IsNullOrEmpty(Properties))
            {
                Properties = string.Empty;
                sep = string.Empty;
            }

            // Prefixing '|' lets the first key match and stops a key from matching the tail of a
            // longer one, and the index in the prefixed string equals the key's start in
            // Properties. For "a=1|b=2", key b and value 9, start is 4, the old value spans 6 to
            // 7, and the result is "a=1|b=9".
            var start = (KeySeparator + Properties).IndexOf(KeySeparator + key + ass, StringComparison.CurrentCultureIgnoreCase);
            if (start == -1)
            {
                Properties += string.Format("{0}{1}{2}{3}", sep, key, ass, value);
            }
            else
            {
                var valueStart = Properties.IndexOf(ass, start, StringComparison.CurrentCulture) + 1;
                var valueEnd = Properties.IndexOf(sep, start, StringComparison.CurrentCulture);
                if (valueEnd == -1)
                    valueEnd = Properties.Length;

                Properties = Properties.Remove(valueStart, valueEnd - valueStart);
                Properties = Properties.Insert(valueStart, value);
            }

            // Raised on every call, even when the value did not change.
            NotifyPropertyChanged("Properties");
        }

        #endregion

        #region Others

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
