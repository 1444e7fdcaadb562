using System;
using System.ComponentModel;

namespace ET9300Utilities.ET9300Project {
    /// <summary>
    /// One change-log entry, tying a version, code markup and description to a slave file.
    /// </summary>
    public class SlaveFileChangeLog : IDisposable, INotifyPropertyChanged {

        //fields
        private Version _FileVersion;
        protected internal string _CodeMarkup;
        protected internal string _Description;

        //associations
        private SlaveFile _File;

        /// <summary>
        /// raised when a property of the change log entry has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        //properties

        public Version FileVersion {
            get {
                return this._FileVersion;
            }
            set {
                // Version's != compares by value, so assigning an equal version raises no event.
                if (this._FileVersion != value) {
                    this._FileVersion = value;
                    OnPropertyChanged("FileVersion");
                }
            }
        }

        public string CodeMarkup {
            get {
                return this._CodeMarkup;
            }
        }


        public SlaveFile File {
            get {
                return this._File;
            }
        }

        public string Description {
            get {
                return this._Description;
            }
        }

        //methods

        public override string ToString() {
            // Markup "A1" and description "text" give "[A1] text".
            return "[" + this._CodeMarkup + "] " + this._Description;
        }

        /// <summary>
        /// Creates a new, empty change log entry for the specified file
        /// </summary>
        /// <param name="slavefile"></param>
        internal SlaveFileChangeLog(SlaveFile slavefile) {
            //init the fields
            this._FileVersion = Version.Parse("0.0");
            // Empty strings rather than null keep ToString and the CodeMarkup comparison from
            // receiving null.
            this._CodeMarkup = string.Empty;
            this._Description = string.Empty;

            this._File = slavefile;
        }

        /// <summary>
        /// raises the PropertyChanged event for a given property
        /// </summary>
        /// <param name="info"></param>
        private void OnPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// releases the reference to the slave file
        /// </summary>
        public void Dispose() {
            // After this, File is null, so sorting the entry by "File" fails.
            this._File = null;
        }

    }
}
