using CPLink.Localization;

namespace CPLink.ParameterModel
{
    /// <summary>
    /// One value a parameter can take, with its localized text.
    /// </summary>
    public class Option : Localized
    {
        public string Value { get; private set; }

        public Option(string value, string localizationId) : base(localizationId)
        {
            this.Value = value;
        }
    }
}
