using System;
using System.IO;
using System.Xml.Serialization;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    /// <summary>
    /// Base of the controllers: saves and loads the model that the subclass sets.
    /// </summary>
    public abstract class Controller
    {
        #region Private data members
        private Model _controllerModel = null;
        #endregion

        #region Public properties
        public Model ControllerModel
        {
            get
            {
                return _controllerModel;
            }
            protected set
            {
                _controllerModel = value;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Called after Load, to recompute what the model does not save.
        /// </summary>
        public virtual void PostLoad()
        {
        }

        /// <summary>
        /// Writes the model as XML and clears its dirty flag.
        /// </summary>
        public void Save(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(_controllerModel.GetType());
            StreamWriter sw = new StreamWriter(fileName);
            try
            {
                serializer.Serialize(sw, _controllerModel);
            }
            finally
            {
                sw.Close();
            }
            _controllerModel.IsDirty = false;
        }

        /// <summary>
        /// Reads a model of the same type and copies it into the live one, so that handlers
        /// attached to it remain.
        /// </summary>
        public void Load(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(_controllerModel.GetType());
            Model m = null;
            StreamReader sr = new StreamReader(fileName);
            try
            {
                m = (Model)serializer.Deserialize(sr);
            }
            finally
            {
                sr.Close();
            }
            _controllerModel.Copy(m);
            _controllerModel.IsDirty = false;
            PostLoad();
        }
        #endregion
    }
}
