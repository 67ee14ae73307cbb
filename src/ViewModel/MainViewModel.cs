/*
 * Serves as the WPF view model for a device settings window. It opens a device connection, turns
 * each answer from the device into updates of bindable status, error, firmware and parameter
 * state, and sends set, action and save commands back. The parameter set stays unknown until the
 * device answers CV_V with its version. That answer picks one of three XML resources, builds the
 * parameter dictionary and the error manager, and only then lets saving, loading and file import
 * take effect. The visible parameter list is filtered by the chosen function and pump mode unless
 * all parameters are requested.
 */
using CP201MCommunication;
using CPLink.ErrorModel;
using CPLink.Localization;
using CPLink.Panel;
using CPLink.ParameterModel;
using CPLink.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace CPLink.ViewModel
{
    /// <summary>
    /// Setters of the bindable properties raise PropertyChanged with the property's name, so the
    /// bound window refreshes after each change.
    /// </summary>
    internal class MainViewModel : INotifyPropertyChanged
    {
        private ControlPanel controlPanel;
        /// <summary>
        /// Created and initialized at the end of the constructor. All command handlers and the
        /// answer handling send and receive through it.
        /// </summary>
        private Communication communication;

        private ObservableCollection<Parameter> parameters;

        /// <summary>
        /// Keyed by the command each parameter answers to. It stays null until a CV_V answer loads
        /// a parameter definition, and the save, load and subset code checks for that.
        /// </summary>
        private Dictionary<CommandEnum, Parameter> parameterDictionary;
        /// <summary>
        /// Created anew for each version reported by CV_V, so error answers are ignored before the
        /// first version is known.
        /// </summary>
        private ErrorManager errorManager;

        private DeviceProperty function;
        private DeviceProperty pump;

        /// <summary>
        /// All parameters of the loaded definition, used when AllParametersChecked bypasses the
        /// function and pump filter.
        /// </summary>
        private IEnumerable<Parameter> allParametersSubset;

        private Status t1;
        private Status t2;
        private PumpRPM n;
        private Therm therm;
        private Status tp;

        private string fwver;

        private object content;
        private bool displayOverlay;
        private int progressMaximum;
        private int progressValue;
        private bool progressVisible;
        private bool isWorking;
        private bool isIndeterminate;
        private bool enableOverlay;

        /// <summary>
        /// Fixed lookup tables filled in the constructor. CV_F and CV_P answers are resolved
        /// against them, and an unknown key throws KeyNotFoundException, which the answer handler
        /// swallows.
        /// </summary>
        private Dictionary<string, DeviceProperty> functions;
        private Dictionary<string, DeviceProperty> pumpModes;

        private bool allParametersChecked;
        private DateTime animationDuration;
        private int errorCount;
        /// <summary>
        /// Version string from the last CV_V answer ("1", "2" or "3"), or null before any. Only "3"
        /// lets function and pump changes go to the device.
        /// </summary>
        private string comVersion;
        private bool isHitTestVisible;
        private string pumpModeContent;
        private string functionContent;
        private bool isPumpFuncChangeable;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool AllParametersChecked
        {
            get
            {
                return this.allParametersChecked;
            }
            set
            {
                this.allParametersChecked = value;
                // The list is rebuilt before notifying, so a listener of AllParametersChecked
                // already sees the new Parameters collection.
                this.ChangeParameterSubset();
                OnPropertyChanged("AllParametersChecked");
            }
        }

        public DeviceProperty Function
        {
            get
            {
                return this.function;
            }
            set
            {
                // A change from the UI writes through to the device but raises no PropertyChanged,
                // because the binding that set it already shows the value.
                this.SetFunction(value, true, false);
            }
        }

        /// <summary>
        /// Stores the function, refilters the visible parameters and optionally notifies and sends
        /// it. Device answers call this with setDevice false so the value is not echoed back, and
        /// with raisePropertyChanged true so the UI follows the device.
        /// </summary>
        public void SetFunction(DeviceProperty function, bool setDevice, bool raisePropertyChanged)
        {
            this.function = function;
            this.ChangeParameterSubset();

            if (raisePropertyChanged)
            {
                OnPropertyChanged("Function");
            }

            // Only a version 3 device accepts the function command. For other versions the choice
            // only filters the local list.
            if (setDevice && communication != null && comVersion != null && comVersion == "3")
            {
                this.communication.Execute(Command.Set(SetCommand.Function, this.function.Name));
            }
        }

        public DeviceProperty Pump
        {
            get
            {
                return this.pump;
            }
            set
            {
                this.SetPumpMode(value, true, false);
            }
        }

        /// <summary>
        /// Same pattern as SetFunction for the pump mode: store, refilter, optionally notify, and
        /// send only to a version 3 device when setDevice is true.
        /// </summary>
        public void SetPumpMode(DeviceProperty pumpMode, bool setDevice, bool raisePropertyChanged)
        {
            this.pump = pumpMode;
            this.ChangeParameterSubset();

            if (raisePropertyChanged)
            {
                OnPropertyChanged("Pump");
            }

            if (setDevice && communication != null && comVersion != null && comVersion == "3")
            {
                this.communication.Execute(Command.Set(SetCommand.Pump, this.pump.Name));
            }
        }
        public ObservableCollection<Parameter> Parameters
        {
            get
            {
                return this.parameters;
            }
            set
            {
                this.parameters = value;
                this.OnPropertyChanged("Parameters");
            }
        }

        public Status T1
        {
            get
            {
                return this.t1;
            }
            private set
            {
                this.t1 = value;
                this.OnPropertyChanged("T1");
            }
        }

        public Status T2
        {
            get
            {
                return this.t2;
            }
            private set
            {
                this.t2 = value;
                this.OnPropertyChanged("T2");
            }
        }

        public PumpRPM N
        {
            get
            {
                return this.n;
            }
            private set
            {
                this.n = value;
                this.OnPropertyChanged("N");
            }
        }

        public Therm THERM
        {
            get
            {
                return this.therm;
            }
            private set
            {
                this.therm = value;
                this.OnPropertyChanged("THERM");
            }
        }

        public Status TP
        {
            get
            {
                return this.tp;
            }
            private set
            {
                this.tp = value;
                this.OnPropertyChanged("TP");
            }
        }

        /// <summary>
        /// Kept in step with the error manager by errorManager_ErrorChanged. ErrorCount mirrors its
        /// Count.
        /// </summary>
        public ObservableCollection<Error> Errors { get; private set; }

        public string FWVER
        {
            get
            {
                return this.fwver;
            }
            set
            {
                this.fwver = value;
                this.OnPropertyChanged("FWVER");
            }
        }
        public object Content
        {
            get
            {
                return this.content;
            }
            private set
            {
                this.content = value;
                this.OnPropertyChanged("Content");
            }
        }

        public bool DisplayOverlay
        {
            get
            {
                return this.displayOverlay;
            }
            private set
            {
                this.displayOverlay = value;
                this.OnPropertyChanged("DisplayOverlay");
            }
        }

        public int ProgressMaximum
        {
            get
            {
                return this.progressMaximum;
            }
            private set
            {
                this.progressMaximum = value;
                this.OnPropertyChanged("ProgressMaximum");
            }
        }

        /// <summary>
        /// Counts the empty-value parameter answers during a save. It is reset to zero only when a
        /// save starts.
        /// </summary>
        public int ProgressValue
        {
            get
            {
                return this.progressValue;
            }
            set
            {
                this.progressValue = value;
                this.OnPropertyChanged("ProgressValue");
            }
        }

        public bool ProgressVisible
        {
            get
            {
                return this.progressVisible;
            }
            private set
            {
                this.progressVisible = value;
                this.OnPropertyChanged("ProgressVisible");
            }
        }

        public bool IsWorking
        {
            get
            {
                return this.isWorking;
            }
            // Also switches the whole application to the wait cursor while true, and restores the
            // default cursor when false.
            private set
            {
                if (value == true)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                else
                {
                    Mouse.OverrideCursor = null;
                }
                this.isWorking = value;
                this.OnPropertyChanged("IsWorking");
            }
        }

        public bool IsIndeterminate
        {
            get
            {
                return this.isIndeterminate;
            }
            private set
            {
                this.isIndeterminate = value;
                this.OnPropertyChanged("IsIndeterminate");
            }
        }

        public DateTime AnimationDuration
        {
            get
            {
                return this.animationDuration;
            }
            set
            {
                this.animationDuration = value;
                this.OnPropertyChanged("AnimationDuration");
            }
        }

        public bool IsHitTestVisible
        {
            get
            {
                return this.isHitTestVisible;
            }
            set
            {
                this.isHitTestVisible = value;
                this.OnPropertyChanged("IsHitTestVisible");
            }
        }

        public bool EnableOverlay
        {
            get
            {
                return this.enableOverlay;
            }
            set
            {
                this.enableOverlay = value;
                this.OnPropertyChanged("EnableOverlay");
            }
        }

        /// <summary>
        /// True when any loaded parameter reports NeedSave. Before a version is known there are no
        /// parameters, so it is false.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (this.parameterDictionary != null)
                {
                    // Decides whether load, file open and file save first ask the user to confirm.
                    return this.parameterDictionary.Select(kvp => kvp.Value).Any(p => p.NeedSave);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Follows the connection state but raises no PropertyChanged.
        /// </summary>
        public bool IsConnected { get; private set; }

        public int ErrorCount
        {
            get
            {
                return this.errorCount;
            }
            private set
            {
                this.errorCount = value;
                this.OnPropertyChanged("ErrorCount");
            }
        }

        /// <summary>
        /// Both language properties delegate to the shared Lexicon instance. Setting
        /// SelectedLanguage fires Lexicon's LanguageChanged, which the constructor routes to
        /// UpdateLanguage.
        /// </summary>
        public ObservableCollection<LanguageInfo> AvailableLanguages { get { return Lexicon.Instance.AvailableLanguages; } }
        public LanguageInfo SelectedLanguage
        {
            get
            {
                return Lexicon.Instance.CurrentLanguage;
            }
            set
            {
                Lexicon.Instance.CurrentLanguage = value;
            }
        }

        public ICommand LoadSettings { get; private set; }

        public ICommand SaveSettings { get; private set; }

        public ICommand FactoryReset { get; private set; }

        public ICommand SaveFile { get; private set; }

        public ICommand OpenFile { get; private set; }

        public string Title
        {
            get
            {
                // Caption of the confirmation dialogs.
                return "GALSANIX ALARMS a.s.";
            }
        }

        #region D363
        /// <summary>
        /// Each read builds a new list from the fixed dictionary, for binding to a selection
        /// control.
        /// </summary>
        public List<DeviceProperty> Functions { get { return this.functions.Select(kvp => kvp.Value).ToList(); } }

        public List<DeviceProperty> PumpModes { get { return this.pumpModes.Select(kvp => kvp.Value).ToList(); } }
        #endregion D363

        /// <summary>
        /// Wires the panel buttons, fills the function and pump lookup tables, creates the status
        /// objects and commands, and only then creates the communication and attaches its handlers
        /// before Initialize, so no early answer or state change arrives without a handler.
        /// </summary>
        public MainViewModel(ControlPanel controlPanel)
        {
            ProgressValue = 0;
            this.controlPanel = controlPanel;
            // TEST and MUTE buttons send their action straight to the device. The handlers run
            // only on clicks, after the communication has been created below.
            this.controlPanel.TEST.Click += (s, e) =>
            {
                this.communication.Execute(Command.Action(ActionCommand.TEST));
            };
            this.controlPanel.MUTE.Click += (s, e) =>
            {
                this.communication.Execute(Command.Action(ActionCommand.MUTE));
            };

            this.functions = new Dictionary<string, DeviceProperty>();
            this.functions.Add("F1", new DeviceProperty("F1"));
            this.functions.Add("F2", new DeviceProperty("F2"));
            this.functions.Add("F3", new DeviceProperty("F3"));
            this.functions.Add("F4", new DeviceProperty("F4"));

            this.pumpModes = new Dictionary<string, DeviceProperty>();
            this.pumpModes.Add("N1", new DeviceProperty("N1"));
            this.pumpModes.Add("N2", new DeviceProperty("N2"));
            this.pumpModes.Add("PP1", new DeviceProperty("PP1"));
            this.pumpModes.Add("PP2", new DeviceProperty("PP2"));

            this.T1 = new Status("T1_Celsius");
            this.T2 = new Status("T2_Celsius");
            this.N = new PumpRPM("Pump_RPM");
            this.THERM = new Therm();
            this.TP = new Status("TP_Celsius");

            this.Errors = new ObservableCollection<Error>();

            // Asks for confirmation only when there are unsaved parameter changes; the dialog
            // defaults to No. AllowLoad runs synchronously between the two IsWorking assignments,
            // so the wait cursor covers just that call.
            this.LoadSettings = new RelayCommand(() =>
            {
                if (this.IsChanged)
                {
                    if (MessageBox.Show(Lexicon.Instance.GetLocalizedValue("MessageBox_LoadSettings_Confirmation") + "\r\n\r\n" + Lexicon.Instance.GetLocalizedValue("MessageBox_Continue_Text"), this.Title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        this.IsWorking = true;
                        this.AllowLoad();
                        this.IsWorking = false;
                    }
                }
                else
                {
                    this.IsWorking = true;
                    this.AllowLoad();
                    this.IsWorking = false;
                }
            });

            this.SaveSettings = new RelayCommand(() =>
            {
                // Until the device reports its version there is no parameter set to send.
                if (this.parameterDictionary == null)
                {
                    return;
                }
                // Progress runs in determinate mode. Each empty-value parameter answer adds one to
                // ProgressValue. For example, with 20 parameters ProgressMaximum is 20, and the
                // twentieth answer switches to indeterminate. The S answer case later clears the
                // busy state.
                this.IsWorking = true;
                this.IsIndeterminate = false;
                this.ProgressVisible = true;
                this.ProgressValue = 0;
                foreach (KeyValuePair<CommandEnum, Parameter> kvp in this.parameterDictionary)
                {
                    // Sends every parameter of the loaded definition, not only the filtered
                    // visible ones, using its selected option's value.
                    this.communication.Execute(Command.Set(CP201MCommunication.Helper.ToSetCommandEnum(kvp.Key), kvp.Value.SelectedOption.Value));
                }
                this.communication.Execute(Command.Action(ActionCommand.SAVE));
            });

            // Needs confirmation every time. Progress is shown as indeterminate because no
            // per-parameter answers are counted; the F answer case clears the busy state.
            this.FactoryReset = new RelayCommand(() =>
            {
                if (MessageBox.Show(Lexicon.Instance.GetLocalizedValue("MessageBox_FactoryReset_Confirmation") + "\r\n\r\n" + Lexicon.Instance.GetLocalizedValue("MessageBox_Continue_Text"), this.Title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    this.IsWorking = true;
                    this.IsIndeterminate = true;
                    this.ProgressVisible = true;
                    this.communication.Execute(Command.Action(ActionCommand.FR));
                }
            });

            this.SaveFile = new RelayCommand(() =>
            {
                // Warns first when there are unsaved changes, then lets the user pick a file. The
                // default name appends the current time as fourteen digits, year through second.
                if (!this.IsChanged || (this.IsChanged && MessageBox.Show(Lexicon.Instance.GetLocalizedValue("MessageBox_SaveFile_Confirmation") + "\r\n\r\n" + Lexicon.Instance.GetLocalizedValue("MessageBox_Continue_Text"), this.Title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes))
                {
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = "CP-Link Settings|*.xml";
                    dialog.FileName = "CP-201M-Settings-" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    if (dialog.ShowDialog() == true)
                    {
                        try
                        {
                            using (Stream s = dialog.OpenFile())
                            {
                                // The root element name "Settings" must match the one used in
                                // OpenFile, or the saved file cannot be read back.
                                XmlSerializer serializer = new XmlSerializer(typeof(List<ParameterData>), new XmlRootAttribute("Settings"));
                                var toSave = this.parameterDictionary.Select(kvp => kvp.Value.GetData()).ToList();
                                serializer.Serialize(s, toSave);
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while writing or serializing ends in the same localized
                            // message. Nothing partial is rolled back.
                            MessageBox.Show(Lexicon.Instance.GetLocalizedValue("MessageBox_SaveFile_Error"));
                        }
                    }
                }
            });

            this.OpenFile = new RelayCommand(() =>
            {
                if (!this.IsChanged || (this.IsChanged && MessageBox.Show(Lexicon.Instance.GetLocalizedValue("MessageBox_OpenFile_Confirmation") + "\r\n\r\n" + Lexicon.Instance.GetLocalizedValue("MessageBox_Continue_Text"), this.Title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes))
                {
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.Filter = "CP-Link Settings|*.xml";
                    if (dialog.ShowDialog() == true)
                    {
                        try
                        {
                            using (Stream s = dialog.OpenFile())
                            {
                                // Reads the list written by SaveFile and hands each entry to the
                                // parameter with the same name.
                                XmlSerializer serializer = new XmlSerializer(typeof(List<ParameterData>), new XmlRootAttribute("Settings"));
                                var deserializedList = (List<ParameterData>)serializer.Deserialize(s);
                                foreach (ParameterData pd in deserializedList)
                                {
                                    // First throws when the file names a parameter missing from
                                    // the current definition. The catch below then reports the
                                    // error, and entries read before it stay applied.
                                    KeyValuePair<CommandEnum, Parameter> entry = this.parameterDictionary.First(kvp => kvp.Value.Name == pd.ParameterName);
                                    entry.Value.LoadData(pd);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(Lexicon.Instance.GetLocalizedValue("MessageBox_OpenFile_Error"));
                        }
                    }
                }
            });

            // A language change relabels the pump and function captions for the current device
            // version.
            Lexicon.Instance.LanguageChanged += (s, e) => 
            {
                this.UpdateLanguage();
            };

            this.communication = new Communication();
            this.communication.AnswerReceived += this.communication_AnswerReceived;
            this.communication.StateChanged += communication_StateChanged;

            this.communication.Initialize();
        }

        public string PumpModeContent
        {
            get
            {
                return pumpModeContent;
            }
            set
            {
                this.pumpModeContent = value;
                this.OnPropertyChanged("PumpModeContent");
            }
        }
        public string FunctionContent
        {
            get
            {
                return functionContent;
            }
            set
            {
                this.functionContent = value;
                this.OnPropertyChanged("FunctionContent");
            }
        }
        private void UpdateLanguage()
        {
            // Before a version is known the captions are left unchanged.
            if (comVersion != null)
            {
                if (comVersion == "3")
                {
                    this.PumpModeContent = Lexicon.Instance.GetLocalizedValue("V3_Label_Pump_Content");
                    this.FunctionContent = Lexicon.Instance.GetLocalizedValue("V3_Label_Function_Content");
                }
                else
                {
                    this.PumpModeContent = Lexicon.Instance.GetLocalizedValue("Label_Pump_Content");
                    this.FunctionContent = Lexicon.Instance.GetLocalizedValue("Label_Function_Content");
                }
            }
        }

        /// <summary>
        /// Mirrors error set and reset events into Errors. A duplicate set is not added twice, and
        /// a reset of an absent error leaves the collection unchanged.
        /// </summary>
        private void errorManager_ErrorChanged(object sender, CPLink.ErrorModel.ErrorEventArgs e)
        {
            if (e.IsSet)
            {
                if (!this.Errors.Contains(e.Error))
                {
                    this.Errors.Add(e.Error);
                }
            }
            else
            {
                this.Errors.Remove(e.Error);
            }

            this.ErrorCount = this.Errors.Count;
        }

        /// <summary>
        /// Any state other than Connected shows the overlay. EnableOverlay is set true on a
        /// connection and is not cleared here.
        /// </summary>
        private void communication_StateChanged(object sender, StateChangedEventArgs e)
        {
            Console.WriteLine(e.State);
            if (e.State != State.Connected)
            {
                this.IsConnected = false;
                this.DisplayOverlay = true;
            }
            else
            {
                this.IsConnected = true;
                this.DisplayOverlay = false;
                this.EnableOverlay = true;
            }
        }

        /// <summary>
        /// Routes every successful device answer: parameter answers first, then error flags, then
        /// panel values, and finally the switch for status, version and completion answers. An
        /// unknown key in any lookup throws KeyNotFoundException, which is caught below so that
        /// answer is dropped.
        /// </summary>
        private void communication_AnswerReceived(object sender, AnswerReceivedEventArgs e)
        {
            try
            {
                if (e.Success)
                {
                    if (CP201MCommunication.Helper.IsParameter(e.AnswerTo))
                    {
                        // An empty value is the acknowledgment of a set command sent by
                        // SaveSettings and counts toward save progress. A non-empty value is the
                        // device reporting the parameter's current option.
                        if (String.IsNullOrEmpty(e.Value))
                        {

                            this.ProgressValue++;
                            if (this.ProgressValue == this.ProgressMaximum)
                            {
                                this.IsIndeterminate = true;
                            }

                        }
                        else
                        {

                            // Parameter values can arrive before CV_V has loaded a definition;
                            // they are ignored then.
                            if (this.parameterDictionary == null)
                            {
                                return;
                            }
                            parameterDictionary[e.AnswerTo].Select(e.Value);
                        }
                    }
                    else if (CP201MCommunication.Helper.IsError(e.AnswerTo))
                    {

                        if (this.errorManager != null)
                        {
                            // Only "1" and "0" change an error. Other values are ignored.
                            if (e.Value == "1")
                            {
                                this.errorManager.Set(e.AnswerTo);
                            }
                            else if (e.Value == "0")
                            {
                                this.errorManager.Reset(e.AnswerTo);
                            }
                        }
                    }
                    else if (CP201MCommunication.Helper.IsPanel(e.AnswerTo))
                    {
                        // Panel answers are forwarded by command name and value for the control
                        // panel to display.
                        this.controlPanel.InvokeAction(e.AnswerTo.ToString(), e.Value);
                    }
                    // Runs for every successful answer, including those already handled above.
                    switch (e.AnswerTo)
                    {
                        case CommandEnum.TF:
                        case CommandEnum.TDF:
                            break;
                        case CommandEnum.CV_F:
                            if(e.Value!=null)
                                if (this.Function != functions[e.Value])
                                {
                                    this.SetFunction(functions[e.Value], false, true);
                                }
                            break;
                        case CommandEnum.CV_P:
                            if (e.Value != null)
                                if (this.Pump != pumpModes[e.Value])
                                {
                                    this.SetPumpMode(pumpModes[e.Value], false, true);
                                }
                            break;
                        // Ends a save: clears the busy and progress state and calls AllowLoad on
                        // all parameters.
                        case CommandEnum.S:
                            this.IsWorking = false;
                            this.IsIndeterminate = false;
                            this.ProgressVisible = false;
                            this.AllowLoad();
                            break;

                        case CommandEnum.UZ:
                            this.FWVER = e.Value;
                            break;
                        case CommandEnum.CV_V:
                            // Each known version loads its own error manager and parameter
                            // definition, but only when the version differs from the stored one,
                            // so a repeated report keeps the user's edits. comVersion is stored
                            // before UpdateLanguage because that method reads it. Only version 3
                            // allows function and pump changes and hides the panel's pot display.
                            if (e.Value == "1")
                            {
                                if (comVersion != e.Value)
                                {
                                    this.IsPumpFuncChangeable = false;
                                    this.InitializeErrorManager(e.Value);
                                    LoadParameters(Resources.ParametersCV1);
                                    this.comVersion = e.Value;
                                    this.controlPanel.ChangePotVisibility(true);
                                    this.UpdateLanguage();
                                }
                            }
                            else if (e.Value == "2")
                            {
                                if (comVersion != e.Value)
                                {
                                    this.IsPumpFuncChangeable = false;
                                    this.InitializeErrorManager(e.Value);
                                    LoadParameters(Resources.ParametersCV2);
                                    this.comVersion = e.Value;
                                    this.controlPanel.ChangePotVisibility(true);
                                    this.UpdateLanguage();
                                }
                            }
                            else if (e.Value == "3")
                            {
                                if (comVersion != e.Value)
                                {
                                    this.IsPumpFuncChangeable = true;
                                    this.InitializeErrorManager(e.Value);
                                    LoadParameters(Resources.ParametersCV3);
                                    this.comVersion = e.Value;
                                    this.controlPanel.ChangePotVisibility(false);
                                    this.UpdateLanguage();
                                }
                            }
                            break;
                        case CommandEnum.N:
                            this.N.StatusValue = e.Value;
                            break;
                        case CommandEnum.T1:
                            this.T1.StatusValue = e.Value;
                            break;
                        case CommandEnum.T2:
                            this.T2.StatusValue = e.Value;
                            break;
                        case CommandEnum.THERM:
                            this.THERM.StatusValue = e.Value;
                            break;
                        case CommandEnum.TP:
                            this.TP.StatusValue = e.Value;
                            break;
                        // Ends a factory reset the same way S ends a save, clearing the cursor
                        // explicitly as well.
                        case CommandEnum.F:
                            this.IsWorking = false;
                            Mouse.OverrideCursor = null;
                            this.ProgressVisible = false;
                            this.AllowLoad();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (KeyNotFoundException)
            {
            }
        }

        public bool IsPumpFuncChangeable
        {
            get
            {
                return this.isPumpFuncChangeable;
            }
            set
            {
                this.isPumpFuncChangeable = value;
                this.OnPropertyChanged("IsPumpFuncChangeable");
            }
        }

        /// <summary>
        /// Subscribes the view model to the new manager so its set and reset events reach Errors.
        /// </summary>
        private void InitializeErrorManager(string version)
        {
            this.errorManager = new ErrorManager(version);
            this.errorManager.ErrorChanged += errorManager_ErrorChanged;
        }

        /// <summary>
        /// Builds the parameters from XML: each Parameter element gives a Name attribute, Value
        /// children whose text is the option value and whose LocalizationID is its label, and
        /// space-separated Function and Pump attributes. For example, Function="F1 F3" yields
        /// ["F1", "F3"]. Each element must carry both attributes, since the first split result is
        /// indexed. Names must map to distinct commands, or ToDictionary throws.
        /// </summary>
        private void LoadParameters(string xml)
        {
            XDocument xmlDoc = XDocument.Parse(xml);
            this.parameterDictionary = xmlDoc.Root.Elements("Parameter").Select(x =>
            {
                return new Parameter(x.Attribute("Name").Value, x.Elements("Value").Select(e => new Option(e.Value, e.Attribute("LocalizationID").Value)), 
                     x.Attributes("Function").Select(a => a.Value.Split(' ')).ToList()[0],
                     x.Attributes("Pump").Select(a => a.Value.Split(' ')).ToList()[0]
                );
            }).ToDictionary(x => Helper.ToEnum(x.Name));
            this.allParametersSubset = parameterDictionary.Select(v => v.Value);            
            // Sets the save progress target: one acknowledgment is expected per parameter.
            this.ProgressMaximum = parameterDictionary.Count;
            ChangeParameterSubset();
        }

        private void AllowLoad()
        {
            // Before the device reports its version there are no parameters to allow.
            if (this.parameterDictionary == null)
            {
                return;
            }
            foreach (KeyValuePair<CommandEnum, Parameter> kvp in this.parameterDictionary)
            {
                kvp.Value.AllowLoad = true;
            }
        }

        /// <summary>
        /// Rebuilds Parameters as a new collection. With AllParametersChecked, all parameters are
        /// shown. Otherwise only those matching both the current function and pump are shown; for
        /// example, with F2 and N1 a parameter listing F1 F2 and N1 PP1 is kept. When either
        /// selection is null, the list is left as it was.
        /// </summary>
        private void ChangeParameterSubset()
        {
            if (parameterDictionary == null || allParametersSubset == null)
                return;

            if (!allParametersChecked)
            {
                if (this.Function != null && this.Pump != null)
                {
                    IEnumerable<Parameter> allowedParameters = parameterDictionary.Select(v => v.Value).Where(p => p.HasFunction(this.Function.Name) && p.HasPump(this.Pump.Name));
                    Parameters = new ObservableCollection<Parameter>(allowedParameters);
                }

            }
            else
            {
                Parameters = new ObservableCollection<Parameter>(allParametersSubset);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null check covers the case of no subscribers, when the event field is null.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
