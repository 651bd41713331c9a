/*
 * Holds the settings of one carrier and guards them. Each setter compares first, so assigning the
 * current value does nothing; otherwise it calls MarkChanged, which throws while IsPlaying is set
 * and marks the carrier dirty before the field is written. IsEnabled also raises ACEnabled with
 * the new value after a real change, so a listener can keep a count of enabled carriers. IsDirty
 * and IsPlaying are left out of the XML and are set from outside without checks.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    /// <summary>
    /// One carrier (AxC): its waveform file, its W and B addresses in the basic frame and its
    /// power scaling in dB. A setter acts only on a real change, and not while the carrier is
    /// playing.
    /// </summary>
    public class ACData
    {
        #region Event declarations
        /// <summary>
        /// Raised only from the IsEnabled setter, after the field has changed; the constructor
        /// writes the field directly and raises nothing.
        /// </summary>
        public event ACEnabledEventHandler ACEnabled;
        #endregion

        #region Private data members
        private int _carrierID = 0;
        private bool _isEnabled = false;
        private string _waveformData = null;
        /// <summary>
        /// The defaults give W1 B0, the first word after control word 0 of the basic frame.
        /// </summary>
        private int _wAddress = 1;
        private int _bAddress = 0;
        /// <summary>
        /// In dB. FrameBuilder turns it into a linear gain of 10^(dB/20), so 0 gives 1 and -6 gives
        /// about 0.5.
        /// </summary>
        private double _powerScaling = 0;
        private int _alignOption = 0;
        private bool _isDirty = false;
        private bool _isPlaying = false;
        #endregion

        #region Constructor
        public ACData()
        {
        }

        /// <summary>
        /// Writes the fields directly, so this constructor skips the playing check, the dirty flag
        /// and ACEnabled.
        /// </summary>
        public ACData(int carrierID, bool isEnabled, string waveformData, int wAddress, int bAddress)
        {
            _carrierID = carrierID;
            _isEnabled = isEnabled;
            _waveformData = waveformData;
            _wAddress = wAddress;
            _bAddress = bAddress;
        }
        #endregion

        #region Public properties
        public int CarrierID
        {
            get
            {
                return _carrierID;
            }
            set
            {
                if (_carrierID != value)
                {
                    MarkChanged();
                    _carrierID = value;
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    // MarkChanged runs before the assignment, so a throw while playing keeps the
                    // old value and raises no event.
                    MarkChanged();
                    _isEnabled = value;
                    if (ACEnabled != null)
                    {
                        ACEnabled(this, new ACEnabledEventArgs(value));
                    }
                }
            }
        }

        public string WaveformData
        {
            get
            {
                return _waveformData;
            }
            set
            {
                if (_waveformData != value)
                {
                    MarkChanged();
                    _waveformData = value;
                }
            }
        }

        public int WAddress
        {
            get
            {
                return _wAddress;
            }
            set
            {
                if (_wAddress != value)
                {
                    MarkChanged();
                    _wAddress = value;
                }
            }
        }

        public int BAddress
        {
            get
            {
                return _bAddress;
            }
            set
            {
                if (_bAddress != value)
                {
                    MarkChanged();
                    _bAddress = value;
                }
            }
        }

        public double PowerScaling
        {
            get
            {
                return _powerScaling;
            }
            set
            {
                // Exact double comparison, so any different value counts as a change.
                if (_powerScaling != value)
                {
                    MarkChanged();
                    _powerScaling = value;
                }
            }
        }

        public int AlignOption
        {
            get
            {
                return _alignOption;
            }
            set
            {
                if (_alignOption != value)
                {
                    MarkChanged();
                    _alignOption = value;
                }
            }
        }

        [XmlIgnore]
        public bool IsDirty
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

        /// <summary>
        /// Setting this flag is never checked. While it is true, every other setter that would
        /// change a value throws.
        /// </summary>
        [XmlIgnore]
        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                _isPlaying = value;
            }
        }
        #endregion

        #region Private methods
        private void MarkChanged()
        {
            // Throws before marking dirty, so a refused change leaves IsDirty as it was.
            if (_isPlaying)
            {
                throw new ApplicationException(
                    "Cannot change AxC settings during Start().  Please call RETest.Stop() first");
            }
            _isDirty = true;
        }
        #endregion
    }
}
