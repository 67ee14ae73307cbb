using CP201MCommunication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CPLink.ErrorModel
{
    public class ErrorEventArgs : EventArgs
    {
        public Error Error { get; private set; }

        public bool IsSet { get; private set; }

        public ErrorEventArgs(Error error, bool isSet)
        {
            this.Error = error;
            this.IsSet = isSet;
        }
    }

    /// <summary>
    /// Knows the errors a protocol version reports: E01..E04 for versions 1 and 2, E01..E06 for
    /// version 3. Each change is raised, also when the error already was in that state; codes of
    /// other versions change nothing.
    /// </summary>
    public class ErrorManager
    {
        private readonly Dictionary<CommandEnum, Error> errors;

        public event EventHandler<ErrorEventArgs> ErrorChanged;

        public ErrorManager(string version)
        {
            int count = version == "3" ? 6 : 4;
            this.errors = Enumerable.Range(0, count).Select(i => CommandEnum.E01 + i).ToDictionary(c => c, c => new Error(c.ToString()));
        }

        public void Set(CommandEnum code)
        {
            this.Change(code, true);
        }

        public void Reset(CommandEnum code)
        {
            this.Change(code, false);
        }

        private void Change(CommandEnum code, bool isSet)
        {
            Error error;
            if (this.errors.TryGetValue(code, out error) && this.ErrorChanged != null)
            {
                this.ErrorChanged(this, new ErrorEventArgs(error, isSet));
            }
        }
    }
}
