using System;
using System.Data;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;


namespace ET9300Utilities.ET9300Project {
    /// <summary>
    /// Collection of Slave files for ET93xx projects. 
    /// </summary>
    public class SlaveFileCollection : KeyedCollection<string, SlaveFile>, INotifyCollectionChanged, IDisposable {

        /// <summary>
        /// Raised after each add, remove, replace or clear, carrying the affected file and its
        /// index.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;


        /// <summary>
        /// raised when a property of one of the files in the collection has changed
        /// </summary>
        public event PropertyChangedEventHandler FilePropertyChanged;



        /// <summary>
        /// indexing of PatchFile inside this Collection (-1 if no patchfile is defined)
        /// </summary>
        int patchfileidx = -1;
        /// <summary>
        /// This is the patchfile. There is only one patchfile per slave.
        /// </summary>
        public SlaveFile PatchFile {
            // The cached index goes stale when files are inserted, removed or retyped, so it is
            // checked before use and rebuilt by a linear search when stale.
            get {
                if (patchfileidx < 0 || patchfileidx >= this.Count || this[patchfileidx].FileType != SlaveFileType.patch) {
                    SlaveFile patch = this.FirstOrDefault(x => x.FileType == SlaveFileType.patch);
                    if (patch != null) {
                        // Caches the found position so later reads skip the search while the
                        // layout stays the same.
                        patchfileidx = IndexOf(patch);
                        return this[patchfileidx];
                    }
                    else
                        return null;
                }
                else {
                    return this[patchfileidx];
                }
            }
        }


        /// <summary>
        /// Creates a new, empty SlaveFileCollection
        /// </summary>
        public SlaveFileCollection() {

        }

        /// <summary>
        /// Creates a new SlaveFileCollection and imports the files in a given directory
        /// </summary>
        /// <param name="folder"></param>
        public SlaveFileCollection(string folder) {

            //Check if the filesource exists
            if (string.IsNullOrEmpty(folder))
                throw new ArgumentNullException("folder");

            // Every file found goes through InsertItem, so a folder holding two patch files or two
            // files of the same name makes this constructor throw.
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException(string.Format("the source file directory '{0}' does not exist", folder));

            //Create the actual file database
            string[] files = Directory.GetFiles(folder);
            foreach (string fil in files) {
                //create a new SlaveFile from the file
                Add(new SlaveFile(fil, false));
            }
        }

        /// <summary>
        /// Creates a new collection holding a copy of each file in this collection
        /// </summary>
        public SlaveFileCollection CopyTo() {
            // Order is kept, and each copy passes the same validation on Add as the source files
            // did.
            SlaveFileCollection newslavefiles = new SlaveFileCollection();
            for (int i = 0; i < Count; i++) {
                newslavefiles.Add(new SlaveFile(this[i], this[i].Content));
            }
            return newslavefiles;
        }

        /// <summary>
        /// will create in the specified folder a copy of all SlaveFiles in the collection
        /// </summary>
        /// <param name="folder"></param>
        public void CreateFiles(string folder) {
            if (string.IsNullOrEmpty(folder))
                throw new ArgumentNullException("folder");

            //the folder must exist
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException(string.Format("the source file directory '{0}' does not exist", folder));

            // Writes each file into the folder, which must already exist.
            foreach (SlaveFile item in this) {
                item.CreateLocalFile(folder);
            }
        }

        /// <summary>
        /// raises the CollectionChanged event
        /// </summary>
        /// <param name="item"></param>
        /// <param name="index"></param>
        private void OnItemRemoved(SlaveFile item, int index) {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        /// <summary>
        /// raises the CollectionChanged event
        /// </summary>
        /// <param name="item"></param>
        /// <param name="index"></param>
        private void OnItemAdded(SlaveFile item, int index) {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        /// <summary>
        /// raises the CollectionChanged event
        /// </summary>
        /// <param name="oldItem"></param>
        /// <param name="newItem"></param>
        /// <param name="index"></param>
        private void OnItemReplaced(SlaveFile oldItem, SlaveFile newItem, int index) {
            if (CollectionChanged != null) {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, index));
            }
        }

        /// <summary>
        /// raises the CollectionChanged event
        /// </summary>
        private void OnListReset() {
            if (CollectionChanged != null) {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }



        /// <summary>
        /// Handlers are detached before the base clear because the items are gone afterwards;
        /// listeners get a single Reset rather than one Remove per file.
        /// </summary>
        protected override void ClearItems() {
            for (int i = 0; i < Count; i++) {
                this[i].PropertyChanged -= new PropertyChangedEventHandler(File_PropertyChanged);
            }
            base.ClearItems();
            OnListReset();
        }

        protected override void RemoveItem(int index) {
            // Taken before removal so the Remove event can still carry the file and its old index.
            SlaveFile item = this.ElementAt(index);
            item.PropertyChanged -= new PropertyChangedEventHandler(File_PropertyChanged);
            base.RemoveItem(index);
            OnItemRemoved(item, index);
        }

        protected override void InsertItem(int index, SlaveFile item) {
            // Only a patch file may be added without content.
            if (item.Content == null && item.FileType != SlaveFileType.patch)
                throw new ArgumentException("The Slave file content shall not be empty");
            // The one-patch rule is checked before the base insert, so a rejected file is neither
            // stored nor subscribed.
            if (item.FileType == SlaveFileType.patch && PatchFile != null)
                throw new ArgumentException("Only a single patch file is allowed within a slave file collection");
            base.InsertItem(index, item);
            // Subscribed only after the base insert succeeds, so a duplicate name rejected by the
            // base collection leaves no handler behind.
            item.PropertyChanged += new PropertyChangedEventHandler(File_PropertyChanged);
            OnItemAdded(item, index);
        }

        protected override void SetItem(int index, SlaveFile item) {
            // Unlike InsertItem, replacing requires content even for a patch file.
            if (item.Content == null)
                throw new ArgumentException("The Slave file content shall not be empty");
            SlaveFile old = this.ElementAt(index);
            if (item.FileType == SlaveFileType.patch) {
                // A patch may replace the slot of the existing patch, but not any other slot while
                // a patch is already present.
                if (this.FirstOrDefault(x => x.FileType == SlaveFileType.patch) != null && old.FileType != SlaveFileType.patch)
                //item is a patch file and this collection already contains a patch file that is not the file to be replaced
                {
                    throw new ArgumentException("Only a single patch file is allowed within a slave file collection");
                }
            }
            base.SetItem(index, item);
            // Subscribing before unsubscribing means that re-setting the same instance leaves
            // exactly one subscription.
            item.PropertyChanged += new PropertyChangedEventHandler(File_PropertyChanged);
            old.PropertyChanged -= new PropertyChangedEventHandler(File_PropertyChanged);
            OnItemReplaced(old, item, index);
        }


        private void File_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // A type change is checked after it has happened; when it yields a second patch, the
            // exception is thrown inside the event dispatch and FilePropertyChanged is not raised.
            if (e.PropertyName == "FileType") {
                if (this.Where(x => x.FileType == SlaveFileType.patch).Count() > 1)
                    throw new ArgumentException("Only a single patch file is allowed within a slave file collection");
            }
            // The sender passed on is the file, not the collection.
            FilePropertyChanged?.Invoke(sender, e);
        }




        /// <summary>
        /// The file name is the key, so two files with the same name cannot both be held.
        /// </summary>
        protected override string GetKeyForItem(SlaveFile item) {
            return item.Name;
        }


        public void Add(SlaveFile file, bool replaceExisting) {
            // A null file is ignored.
            if (file ==null)
                return;
            int indx = IndexOf(file);

            // An entry found by IndexOf (by name) is replaced in place through SetItem when
            // replaceExisting is set, else kept; otherwise the file is appended.
            if (indx >= 0) {
                if (replaceExisting)
                    SetItem(indx, file);
            }
            else {
                Add(file);
            }
        }

        /// <summary>
        ///  detaches the event handlers from all slave files and disposes them
        /// </summary>
        public void Dispose() {
            // Files are detached and disposed but stay in the collection, so Count is unchanged.
            for (int i = 0; i < Count; i++) {
                this[i].PropertyChanged -= new PropertyChangedEventHandler(File_PropertyChanged);
                this[i].Dispose();
            }
        }
    }
}
