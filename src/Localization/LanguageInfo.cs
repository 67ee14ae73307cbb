/*
 * One language from the Language resource: Code selects Lexicon texts, Name is the shown label.
 */
namespace CPLink.Localization
{
    public class LanguageInfo
    {
        public string Code { get; private set; }

        public string Name { get; private set; }

        public LanguageInfo(string code, string name)
        {
            this.Code = code;
            this.Name = name;
        }
    }
}
