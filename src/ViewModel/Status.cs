/*
 * Holds a reported value beside its localized label and raises a change on each set; PumpRPM adds
 * nothing, and Therm fixes its key.
 */
using CPLink.Localization;

namespace CPLink.ViewModel
{
    /// <summary>
    /// A value the device reports, shown beside its localized label.
    /// </summary>
    public class Status : Localized
    {
        private string statusValue;

        public Status(string localizationKey) : base(localizationKey)
        {
        }

        public string StatusValue
        {
            get
            {
                return this.statusValue;
            }
            set
            {
                this.statusValue = value;
                // Raised on every set, even when the value is equal.
                this.OnPropertyChanged("StatusValue");
            }
        }
    }

    public class PumpRPM : Status
    {
        public PumpRPM(string localizationKey) : base(localizationKey)
        {
        }
    }

    public class Therm : Status
    {
        public Therm() : base("Therm")
        {
        }
    }
}
