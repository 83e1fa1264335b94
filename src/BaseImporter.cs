/*
 * Abstract base for importers: a subclass supplies StartImport and reports what happens through
 * the two events. It raises them only via the protected OnImportEvent and OnImportProgress
 * helpers, which do nothing when no handler is attached. DefaultNameSpace is a plain stored string
 * that this class never reads itself.
 */
using System;
using UBIK.Kernel;

namespace UBIK.SmartModelling.DataExchange
{
    public abstract class BaseImporter
    {
        #region Delegates
        public delegate void ImportEventHandler(object sender, ImportEventArgs e);
        public delegate void ImportProgressEventHandler(object sender, ImportProgressEventArgs e);
        #endregion "Delegates"

        #region Events
        public event BaseImporter.ImportEventHandler ImportEvent;
        public event BaseImporter.ImportProgressEventHandler ImportProgress;
        #endregion "Events"

        #region Private Fields
        private String _defaultNameSpace;
        #endregion "Private Fields"

        #region Public Properties
        public String DefaultNameSpace
        {
            get { return _defaultNameSpace; }
            set { _defaultNameSpace = value; }
        }
        #endregion "Public Properties"

        /// <summary>
        /// Entry point that each concrete importer must implement; the base gives it no behaviour.
        /// </summary>
        public abstract void StartImport();

        #region Protected methods
        /// <summary>
        /// Passes on the caller's sender rather than this, so a subclass may report on behalf of
        /// another object.
        /// </summary>
        protected void OnImportEvent(Object sender, ImportEventArgs e)
        {
            if (this.ImportEvent != null)
            {
                ImportEvent(sender, e);
            }
        }

        protected void OnImportProgress(Object sender, ImportProgressEventArgs e)
        {
            if (this.ImportProgress != null)
            {
                ImportProgress(sender, e);
            }
        }
        #endregion "Protected methods"
    }
}
