// Stand-in for WPFLocalizeExtension's LocalizeDictionary: the current localization culture (announced on change), the default assembly and key lookup in .resx resources.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary : INotifyPropertyChanged
    {
        private static readonly ConcurrentDictionary<(Assembly, string), ResourceManager> Managers = new();

        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The culture texts are looked up in; setting it raises PropertyChanged("Culture").</summary>
        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                _culture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
            }
        }

        /// <summary>The assembly (name) a key that names none is looked up in.</summary>
        public string DefaultAssembly { get; set; }

        /// <summary>
        /// Looks key up in the .resx resources (compiled "*.resources") of the named assembly, else
        /// of DefaultAssembly (loaded if need be), or of every loaded assembly when neither is set,
        /// in the dictionary (resource base name ending in it) when one is named. Returns null when
        /// no resource has the key.
        /// </summary>
        public object GetLocalizedObject(string source, string dictionary, string key, CultureInfo culture)
        {
            source ??= DefaultAssembly;
            var assemblies = source != null
                ? new[] { Assembly.Load(source) }
                : AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
            foreach (var assembly in assemblies)
            {
                foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".resources")))
                {
                    var baseName = name.Substring(0, name.Length - ".resources".Length);
                    if (dictionary != null && baseName != dictionary && !baseName.EndsWith("." + dictionary))
                        continue;
                    var manager = Managers.GetOrAdd((assembly, baseName), k => new ResourceManager(k.Item2, k.Item1));
                    var value = manager.GetObject(key, culture);
                    if (value != null)
                        return value;
                }
            }
            return null;
        }
    }
}
