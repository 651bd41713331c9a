using System;
using System.IO;
using System.Reflection;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    /// <summary>
    /// Builds the downlink DRAM image one UMTS frame (38400 CPRI basic frames) at a time from the
    /// enabled carriers' waveform files. A waveform file holds one I/Q pair per basic frame, each
    /// a signed 16-bit big-endian sample; a .wfm file is a WCDMA waveform, a .bin file plain I/Q
    /// data. Bit j of a carrier's I sample goes to basic-frame bit W * wordSize + B + 2j and bit j
    /// of its Q sample to the next one; basic-frame bit p is bit p % 8 of byte p / 8.
    /// </summary>
    public abstract class FrameBuilder
    {
        #region Constants
        public const int MAX_NUM_CARRIERS = 24;
        public const int BASIC_FRAMES_PER_UMTS_FRAME = 38400;
        public const int WORDS_PER_BASIC_FRAME = 16;
        #endregion

        #region Private data members
        private ACData[] _carriers = null;
        private int _outputSampleWidth = 16;
        private int _wordSize = Frame614_4.WORD_SIZE;
        private bool _passLicenseCheck = true;
        private string _unrecognizedWaveformMessage = "";
        private BinaryReader[] _readers = null;
        private double[] _gains = null;
        private int _numUmtsFrames = 0;
        private int _numUmtsFramesGiven = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// Checks and opens the enabled carriers' waveform files; disabled carriers are not read.
        /// </summary>
        protected FrameBuilder(string barcode, ACData[] carriers, int outputSampleWidth, bool normalize, int wordSize)
        {
            _carriers = carriers;
            _outputSampleWidth = outputSampleWidth;
            _wordSize = wordSize;
            _readers = new BinaryReader[carriers.Length];
            _gains = new double[carriers.Length];
            bool hasWcdmaWaveform = false;
            for (int i=0; i<carriers.Length; i++)
            {
                ACData axc = carriers[i];
                if (!axc.IsEnabled)
                {
                    continue;
                }
                string fileName = axc.WaveformData == null ? "" : axc.WaveformData;
                string extension = Path.GetExtension(fileName).ToLower();
                if (extension == ".wfm")
                {
                    hasWcdmaWaveform = true;
                }
                long fileLength = File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
                if ((extension != ".wfm" && extension != ".bin") || fileLength == 0 || fileLength % 4 != 0)
                {
                    _unrecognizedWaveformMessage += "AxC#" + axc.CarrierID + ": Unrecognized waveform data '"
                        + fileName + "'.  Unable to downlink it." + Environment.NewLine;
                    continue;
                }

                long numSamples = fileLength / 4;
                int numUmtsFrames = (int)((numSamples + BASIC_FRAMES_PER_UMTS_FRAME - 1) / BASIC_FRAMES_PER_UMTS_FRAME);
                _numUmtsFrames = Math.Max(_numUmtsFrames, numUmtsFrames);
                _readers[i] = new BinaryReader(File.OpenRead(fileName));

                _gains[i] = Math.Pow(10, axc.PowerScaling / 20);
                if (normalize)
                {
                    int peak = FindPeak(_readers[i]);
                    _gains[i] *= peak == 0 ? 0 : (Math.Pow(2, outputSampleWidth - 1) - 1) / peak;
                }
                else
                {
                    _gains[i] *= Math.Pow(2, outputSampleWidth - 16);
                }
            }

            // WCDMA waveforms need the licence file of this hardware beside the assembly.
            string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string licenseFile = baseDir + Path.DirectorySeparatorChar + barcode + ".lic";
            _passLicenseCheck = !hasWcdmaWaveform || File.Exists(licenseFile);
        }
        #endregion


        #region Public methods
        public bool PassLicenseCheck()
        {
            return _passLicenseCheck;
        }

        public bool HasUnrecognizedWaveform()
        {
            return _unrecognizedWaveformMessage != "";
        }

        public string UnrecognizedWaveformMessage()
        {
            return _unrecognizedWaveformMessage.TrimEnd();
        }

        public int GetWordSize()
        {
            return _wordSize;
        }

        /// <summary>
        /// The longest waveform sets the count; a shorter one starts again from its beginning.
        /// </summary>
        public int NumUmtsFrames()
        {
            return _numUmtsFrames;
        }

        public bool HasMoreUmtsFrames()
        {
            return _numUmtsFramesGiven < _numUmtsFrames;
        }

        /// <summary>
        /// Returns the next UMTS frame, 38400 basic frames of 16 words; word 0, the control word,
        /// stays 0. The files are closed after the last frame.
        /// </summary>
        public byte[] GetNextUmtsFrame()
        {
            int basicFrameBits = WORDS_PER_BASIC_FRAME * _wordSize;
            byte[] frame = new byte[basicFrameBits / 8 * BASIC_FRAMES_PER_UMTS_FRAME];
            for (int i=0; i<_readers.Length; i++)
            {
                BinaryReader br = _readers[i];
                if (br == null)
                {
                    continue;
                }
                int startBit = _carriers[i].WAddress * _wordSize + _carriers[i].BAddress;
                for (int k=0; k<BASIC_FRAMES_PER_UMTS_FRAME; k++)
                {
                    if (br.BaseStream.Position == br.BaseStream.Length)
                    {
                        br.BaseStream.Position = 0;
                    }
                    int iSample = ScaleSample(ReadSample(br), _gains[i]);
                    int qSample = ScaleSample(ReadSample(br), _gains[i]);
                    int p = k * basicFrameBits + startBit;
                    for (int j=0; j<_outputSampleWidth; j++, p+=2)
                    {
                        frame[p / 8] |= (byte)(((iSample >> j) & 1) << (p % 8));
                        frame[(p + 1) / 8] |= (byte)(((qSample >> j) & 1) << ((p + 1) % 8));
                    }
                }
            }
            _numUmtsFramesGiven++;
            if (!HasMoreUmtsFrames())
            {
                CloseAllFiles();
            }
            return frame;
        }

        public void CloseAllFiles()
        {
            for (int i=0; i<_readers.Length; i++)
            {
                if (_readers[i] != null)
                {
                    _readers[i].Close();
                    _readers[i] = null;
                }
            }
        }
        #endregion


        #region Private methods
        private static int ReadSample(BinaryReader br)
        {
            int high = br.ReadByte();
            return (short)((high << 8) | br.ReadByte());
        }

        /// <summary>
        /// The largest |I| or |Q| in the file; the file is read again from its start afterwards.
        /// </summary>
        private static int FindPeak(BinaryReader br)
        {
            int peak = 0;
            while (br.BaseStream.Position < br.BaseStream.Length)
            {
                peak = Math.Max(peak, Math.Abs(ReadSample(br)));
            }
            br.BaseStream.Position = 0;
            return peak;
        }

        /// <summary>
        /// Rounded to the nearest and clipped to the output width's two's-complement range.
        /// </summary>
        private int ScaleSample(int sample, double gain)
        {
            double max = Math.Pow(2, _outputSampleWidth - 1);
            double value = Math.Round(sample * gain, MidpointRounding.AwayFromZero);
            return (int)Math.Max(-max, Math.Min(max - 1, value));
        }
        #endregion
    }
}
