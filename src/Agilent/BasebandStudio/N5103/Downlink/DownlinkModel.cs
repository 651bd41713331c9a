/*
 * Holds the downlink settings and a fixed-size carrier array as an XML-serializable model. Each
 * property setter raises ModelHasChanged with a DownlinkEventArgs that names the changed
 * parameter. OperatingState, OutputSampleWidth, FramePacking and Normalize also mark the model
 * dirty, while the two carrier counts are XmlIgnore and are recomputed by DownlinkController.
 * IsDirty and Copy take the carriers into account as well as the plain fields.
 */
using System;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.FrameBuilder;
using System.Xml.Serialization;

namespace Agilent.BasebandStudio.N5103.Downlink
{
	/// <summary>
	/// Packed lets DownlinkController assign W and B addresses itself, while Flexible keeps the
	/// user's addresses and only verifies them.
	/// </summary>
	public enum FramePackingOption {Packed, Flexible}

    public class DownlinkModel : Model
    {
        #region Constructor
        public DownlinkModel()
        {
            // Every slot is filled, so the array holds no null entry; each carrier gets its slot
            // index as the first argument.
            for (int i=0; i<FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS; i++)
            {
                _carriers[i] = new ACData(i, false, null, 1, 0);
            }
        }
        #endregion


        #region public override
        [XmlIgnore]
        public override bool IsDirty
        {
            get 
            {
                // Reports dirty if the model's own flag or any carrier's flag is set.
                if (base.IsDirty)
                {
                    return true;
                }
                else
                {
                    for (int i=0; i<FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS; i++)
                    {
                        if (_carriers[i].IsDirty)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            set
            {
                // Clearing also clears every carrier, while setting true sets only the model's own
                // flag, since the getter already reports carrier changes.
                if (!value)
                {
                    for (int i=0; i<FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS; i++)
                    {
                        _carriers[i].IsDirty = false;
                    }
                }
                base.IsDirty = value;
            }
        }

        public override void Copy(Model m)
        {
            // Copies into the existing carrier objects instead of replacing the array, so handlers
            // attached to those objects, such as DownlinkController's ACEnabled subscriptions,
            // stay in place. The carrier counts are not copied, because PostLoad recomputes them.
            // Model fields are set directly, which skips their setters' events, and one Load event
            // follows.
            DownlinkModel srcModel = m as DownlinkModel;
            _operatingState = srcModel._operatingState;
            _outputSampleWidth = srcModel._outputSampleWidth;
            _framePackingOption = srcModel._framePackingOption;
            _normalize = srcModel._normalize;

            for (int i=0; i<srcModel._carriers.Length; i++)
            {
                _carriers[i].CarrierID = srcModel._carriers[i].CarrierID;
                _carriers[i].WAddress = srcModel._carriers[i].WAddress;
                _carriers[i].BAddress = srcModel._carriers[i].BAddress;
                _carriers[i].AlignOption = srcModel._carriers[i].AlignOption;
                _carriers[i].PowerScaling = srcModel._carriers[i].PowerScaling;
                _carriers[i].IsEnabled = srcModel._carriers[i].IsEnabled;
                _carriers[i].WaveformData = srcModel._carriers[i].WaveformData;
            }
            ModelHasChanged(this, new ModelEventArgs(EventType.Load));
        }
        #endregion


        #region Private data members
		/// <summary>
		/// Starting value, used until DownlinkController recomputes it from the line rate and
		/// sample width.
		/// </summary>
		private int _numberOfCarriersAllowed = 3;
		/// <summary>
		/// Kept in step by DownlinkController's ACEnabled handler and its PostLoad recount.
		/// </summary>
		private int _numberOfCarriersEnabled = 0;
        private bool _operatingState = false;
        private int _outputSampleWidth = 16;
        private FramePackingOption _framePackingOption = FramePackingOption.Packed;
        private bool _normalize = false;
        /// <summary>
        /// Length is fixed at MAX_NUM_CARRIERS, and the constructor fills every slot.
        /// </summary>
        private ACData[] _carriers = new ACData[FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS];

        #endregion


        #region Public properties
        [XmlElement ("OperatingState")]
        public bool OperatingState
        {
            get
            {
                return _operatingState;
            }
            set
            {
                _operatingState = value;
                IsDirty = true;
                ModelHasChanged(this, new DownlinkEventArgs(DownlinkParam.OperatingState));
            }
        }

        [XmlElement ("OutputSampleWidth")]
        public int OutputSampleWidth
        {
            get
            {
                return _outputSampleWidth;
            }
            set
            {
                _outputSampleWidth = value;
                IsDirty = true;
                ModelHasChanged(this, new DownlinkEventArgs(DownlinkParam.OutputSampleWidth));
            }
        }

        [XmlElement ("FramePackingOption")]
        public FramePackingOption FramePacking
        {
            get
            {
                return _framePackingOption;
            }
            set
            {
                _framePackingOption = value;
                IsDirty = true;
                ModelHasChanged(this, new DownlinkEventArgs(DownlinkParam.FramePacking));
            }
        }

        [XmlIgnore]
		public int NumberOfCarriersAllowed
		{
			get
			{
				return _numberOfCarriersAllowed;
			}
			set
			{
                // Not marked dirty, because the value is derived rather than saved.
                _numberOfCarriersAllowed = value;
                ModelHasChanged(this, new DownlinkEventArgs(DownlinkParam.NumberOfCarriersAllowed));
			}
		}
        
		[XmlIgnore]
		public int NumberOfCarriersEnabled
		{
			get
			{
				return _numberOfCarriersEnabled;
			}
			set
			{
                _numberOfCarriersEnabled = value;
                ModelHasChanged(this, new DownlinkEventArgs(DownlinkParam.NumberOfCarriersEnabled));
			}
		}

        [XmlElement ("Normalize")]
        public Boolean Normalize
        {
            get
            {
                return _normalize;
            }
            set
            {
                _normalize = value;
                IsDirty = true;
                ModelHasChanged(this, new DownlinkEventArgs(DownlinkParam.Normalize));
            }
        }

        [XmlArray ("Carriers")]
        [XmlArrayItem (typeof(ACData), ElementName = "AxC")]
        public ACData[] Carriers
        {
            get
            {
                return _carriers;
            }
            set
            {
                // Replaces the whole array and, unlike the other saved settings, does not mark the
                // model dirty.
                _carriers = value;
                ModelHasChanged(this, new DownlinkEventArgs(DownlinkParam.Carriers));
            }
        }
        #endregion
    }
}
