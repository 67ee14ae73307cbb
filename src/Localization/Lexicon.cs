using CPLink.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace CPLink.Localization
{
    /// <summary>
    /// The texts of every language in the Language resource: each Language element has a Code, a
    /// Name and Text elements with a Key. The first language is the current one at start. The
    /// indexer serves fixed labels in the window and is refreshed on every language change.
    /// </summary>
    public class Lexicon : INotifyPropertyChanged
    {
        private static readonly Lexicon instance = new Lexicon();

        private readonly Dictionary<string, Dictionary<string, string>> texts;
        private LanguageInfo currentLanguage;

        public event EventHandler LanguageChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public static Lexicon Instance
        {
            get
            {
                return instance;
            }
        }

        public ObservableCollection<LanguageInfo> AvailableLanguages { get; private set; }

        public LanguageInfo CurrentLanguage
        {
            get
            {
                return this.currentLanguage;
            }
            set
            {
                this.currentLanguage = value;
                if (this.LanguageChanged != null)
                {
                    this.LanguageChanged(this, EventArgs.Empty);
                }
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
                }
            }
        }

        public string this[string key]
        {
            get
            {
                return this.GetLocalizedValue(key);
            }
        }

        private Lexicon()
        {
            IEnumerable<XElement> languages = XDocument.Parse(Resources.Language).Root.Elements("Language");
            this.texts = languages.ToDictionary(l => l.Attribute("Code").Value, l => l.Elements("Text").ToDictionary(t => t.Attribute("Key").Value, t => t.Value));
            this.AvailableLanguages = new ObservableCollection<LanguageInfo>(languages.Select(l => new LanguageInfo(l.Attribute("Code").Value, l.Attribute("Name").Value)));
            this.currentLanguage = this.AvailableLanguages.First();
        }

        /// <summary>
        /// The text of the key in the current language, else the key itself.
        /// </summary>
        public string GetLocalizedValue(string key)
        {
            string text;
            return this.texts[this.currentLanguage.Code].TryGetValue(key, out text) ? text : key;
        }
    }
}
