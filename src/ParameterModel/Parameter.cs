using CPLink.Localization;
using System.Collections.Generic;
using System.Linq;

namespace CPLink.ParameterModel
{
    /// <summary>
    /// A device parameter: its options, the functions and pump modes it applies to, and the option
    /// selected. A value read from the device is taken only while AllowLoad is true; after that the
    /// selection is kept, edited or not, until AllowLoad is set again.
    /// </summary>
    public class Parameter : Localized
    {
        private readonly string[] functions;
        private readonly string[] pumps;
        private Option selectedOption;

        public Parameter(string name, IEnumerable<Option> options, string[] functions, string[] pumps) : base(name)
        {
            this.Name = name;
            this.Options = options.ToList();
            this.functions = functions;
            this.pumps = pumps;
            this.AllowLoad = true;
        }

        public string Name { get; private set; }

        public List<Option> Options { get; private set; }

        /// <summary>
        /// True after an edit in the window or from a settings file, until the device's value is
        /// taken again.
        /// </summary>
        public bool NeedSave { get; private set; }

        public bool AllowLoad { get; set; }

        public Option SelectedOption
        {
            get
            {
                return this.selectedOption;
            }
            set
            {
                this.selectedOption = value;
                this.NeedSave = true;
                this.OnPropertyChanged("SelectedOption");
            }
        }

        /// <summary>
        /// Takes the value read from the device while AllowLoad is true. A value that is none of the
        /// options is passed over.
        /// </summary>
        public void Select(string value)
        {
            Option option = this.Options.FirstOrDefault(o => o.Value == value);
            if (this.AllowLoad && option != null)
            {
                this.SelectedOption = option;
                this.NeedSave = false;
                this.AllowLoad = false;
            }
        }

        public bool HasFunction(string function)
        {
            return this.functions.Contains(function);
        }

        public bool HasPump(string pump)
        {
            return this.pumps.Contains(pump);
        }

        public ParameterData GetData()
        {
            return new ParameterData { ParameterName = this.Name, OptionValue = this.SelectedOption.Value };
        }

        /// <summary>
        /// Selects the option of a settings file as an edit; throws when the file's value is none of
        /// the options.
        /// </summary>
        public void LoadData(ParameterData data)
        {
            this.SelectedOption = this.Options.First(o => o.Value == data.OptionValue);
        }
    }
}
