/*
 * Looks up a key in Lexicon each time Text is read, and tells bindings to read Text again whenever
 * Lexicon's language changes.
 */
using System.ComponentModel;

namespace CPLink.Localization
{
    /// <summary>
    /// Something shown under a localization key; its Text follows the selected language.
    /// </summary>
    public class Localized : INotifyPropertyChanged
    {
        private readonly string localizationKey;

        public event PropertyChangedEventHandler PropertyChanged;

        public Localized(string localizationKey)
        {
            this.localizationKey = localizationKey;
            // With this subscription, each instance hears CurrentLanguage's setter with no further
            // call.
            Lexicon.Instance.LanguageChanged += (s, e) => this.OnPropertyChanged("Text");
        }

        public string Text
        {
            get
            {
                // A key with no text reads back as the key itself.
                return Lexicon.Instance.GetLocalizedValue(this.localizationKey);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
