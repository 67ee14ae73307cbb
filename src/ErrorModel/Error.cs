using CPLink.Localization;

namespace CPLink.ErrorModel
{
    /// <summary>
    /// One error the device can report, e.g. E01, with its localized text.
    /// </summary>
    public class Error : Localized
    {
        public string Code { get; private set; }

        public Error(string code) : base(code)
        {
            this.Code = code;
        }
    }
}
