using System;
using System.Xml.Serialization;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    /// <summary>
    /// Base of the models that controllers save and load; changes are reported through
    /// OnModelChanged.
    /// </summary>
    public abstract class Model
    {
        #region Event declarations
        public event ModelChangedHandler OnModelChanged;
        #endregion

        #region Private data members
        private bool _isDirty = false;
        #endregion

        #region Public properties
        [XmlIgnore]
        public virtual bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Copies the values of a model of the same type into this one.
        /// </summary>
        public abstract void Copy(Model m);
        #endregion

        #region Protected methods
        protected void ModelHasChanged(object sender, ModelEventArgs e)
        {
            if (OnModelChanged != null)
            {
                OnModelChanged(sender, e);
            }
        }
        #endregion
    }
}
