/*
 * Drives the downlink side of the program. It keeps the shared DownlinkModel in step with the link
 * rate and the carriers, and it lays out or checks each enabled carrier's W and B address. On
 * Start it fills the hardware DRAM and begins playback. Start either streams a prepared image file
 * in chunks when UseDramImage.txt asks for it, or builds UMTS frames with the FrameBuilder
 * subclass picked by line rate and sends them one by one. Playback waits for OperatingState, and
 * Stop, StopDramDownload and the OperatingState setter work on the same flags that Start sets.
 */
using System;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.Hardware;
using Agilent.BasebandStudio.N5103.FrameBuilder;
using Agilent.BasebandStudio.N5103.Link;
using System.IO;       // For BinaryReader
using System.Reflection;

namespace Agilent.BasebandStudio.N5103.Downlink
{
    /// <summary>
    /// Summary description for DownlinkController.
    /// </summary>
    public class DownlinkController: Controller
    {   
        #region Event declarations

        /// <summary>
        /// Raised only once streaming has actually started; StartPlayback runs each handler
        /// asynchronously through BeginInvoke, not on the caller's thread.
        /// </summary>
        public event DLCompletedHandler OnDLCompleted;
        /// <summary>
        /// Raised synchronously at the end of AssignPackedWB, after every enabled carrier has been
        /// given its new W and B address.
        /// </summary>
        public event WBChangedHandler OnWBChanged;

        #endregion

        #region Private data members
        /// <summary>
        /// Model holding all settings and the carrier array; it is also handed to the base class,
        /// and the properties below read and write it.
        /// </summary>
        private DownlinkModel _m = null;
        private HgController _hgController = null;
        private LinkController _linkController = null;
        /// <summary>
        /// True only between a hardware StartPlayback and StopPlayback, so StopPlayback stops the
        /// hardware once and then does nothing.
        /// </summary>
        private bool _streaming = false;
        /// <summary>
        /// Set by Start and cleared only by Stop; while it is true the width, packing and
        /// normalization setters refuse changes, and OperatingState switches playback on and off.
        /// </summary>
        private bool _isPlaying = false;
        /// <summary>
        /// True once a complete waveform has reached DRAM; StartPlayback streams only when it is
        /// set.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Builder from the last frame-building run; it is null after an image-file run, which
        /// makes StartPlayback skip its license and waveform checks.
        /// </summary>
        private FrameBuilder.FrameBuilder _builder = null;
        /// <summary>
        /// Stop request polled between frames in Start; StopDramDownload writes it without taking
        /// the lock, so it can be set while Start holds the lock.
        /// </summary>
        private bool _stopDramDownload = false;
        #endregion

        #region Constructor
        public DownlinkController (LinkController lc)
        {
            _m = new DownlinkModel();
			base.ControllerModel = _m;
            _linkController = lc;
            // The allowed carrier count follows every later rate change through OnLinkRateChanged.
            _linkController.OnLinkRateChanged += new LinkRateChangedHandler(OnLinkRateChanged);
            Rate lineRate = _linkController.GetLineBitRate();

            // Runs before any OnWBChanged subscriber can exist and before the ACEnabled handlers
            // are attached, so it only lays out carriers that are enabled at this point.
            AssignPackedWB(lineRate);

            // Add ACEnabled event handler
            for (int i=0; i<FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS; i++)
            {
                // Each carrier object is subscribed once here, so OnACEnabled keeps counting only
                // as long as these same objects stay in the model.
                ACData axc = GetCarrier(i);
                axc.ACEnabled += new ACEnabledEventHandler(OnACEnabled);
            }
        }
        #endregion  


        #region Event handling
        /// <summary>
        /// Keeps NumberOfCarriersEnabled as a running count of +1 per enable and -1 per disable; it
        /// stays right only if each event reports a real change, and PostLoad resets it by a full
        /// recount.
        /// </summary>
        private void OnACEnabled(object sender, ACEnabledEventArgs e)
        {
            if (e.IsEnabled())
            {
                NumberOfCarriersEnabled++;
            }
            else
            {
                NumberOfCarriersEnabled--;
            }
        }
        #endregion



        #region Public override
        /// <summary>
        /// Post Load operation.
        /// </summary>
		public override void PostLoad() 
		{
            // After a load, the allowed count is recomputed for the current rate and width, and
            // the enabled count is rebuilt from the carriers rather than from ACEnabled events.
            Rate lineRate = _linkController.GetLineBitRate();
            NumberOfCarriersAllowed = EvalNumACAllowed(lineRate, OutputSampleWidth);
            int enabledAC = 0;
            for (int i=0; i<FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS; i++)
            {
                if (GetCarrier(i).IsEnabled)
                {
                    enabledAC++;
                }
            }
            NumberOfCarriersEnabled = enabledAC;
		}
        #endregion


        #region Public methods

        public void Start()
        {
            // The whole run holds the lock on this object, so Stop, which takes the same lock,
            // waits until loading and the playback start are done.
            lock(this)
            {
                _isPlaying = true;
                _stopDramDownload = false;
                string executable = Assembly.GetExecutingAssembly().Location;
                string baseDir = Path.GetDirectoryName(executable);
                // The switch file is looked up beside the running assembly, not in the working
                // directory.
                string useDramImageFile = baseDir + Path.DirectorySeparatorChar + "UseDramImage.txt";
                bool useDram = false;
                if (File.Exists(useDramImageFile))
                {
                    StreamReader sr = null;
                    BinaryReader br = null;
                    try
                    {
                        sr = new StreamReader(File.OpenRead(useDramImageFile));
                        string firstLine = sr.ReadLine();
                        string fileName = null;
                        // A first line containing Y selects the image path, the second line names
                        // the image relative to the assembly folder, and the third gives the chunk
                        // count. An empty file makes ReadLine return null and this call throw; the
                        // catch posts the error, and because useDram is still false, frames are
                        // built as usual.
                        if (firstLine.IndexOf("Y") != -1)
                        {
                            useDram = true;
                            fileName = sr.ReadLine();
                            // A chunk count of zero throws DivideByZeroException at the division
                            // below. The catch posts it, and useDram is already true, so no frames
                            // are built and StartPlayback reports that there is no data to stream.
                            int numChunks = Convert.ToInt32(sr.ReadLine());
                            sr.Close();
                            string imageName = baseDir + Path.DirectorySeparatorChar + fileName;
                            // Clearing the builder makes StartPlayback skip its license and
                            // unrecognized-waveform checks for this run.
                            _builder = null;

                            br = new BinaryReader(File.OpenText(imageName).BaseStream);
                            long fileLength = br.BaseStream.Length;
                            // Integer division: the last chunk also takes the bytes it leaves over,
                            // so all of the length given to PreSend is sent.
                            int chunkLength = (int)fileLength/numChunks;
                            string message = "Downloading " + fileName + " to DRAM...";
                            MessageMonitorModel.PostMessage(new Message(this, message, DateTime.Now, MessageType.LogOnly));
                            _hgController.ClearDram();
                            _hgController.ResetCm();
                            // The hardware is told the total length before any block is sent, then
                            // receives the blocks in order, and the transfer is closed by
                            // PostSendDownlinkWaveform.
                            _hgController.PreSendDownlinkWaveform(Convert.ToUInt32(fileLength));

                            byte[] dramImage = null;
                            bool createDramImage = false;
                            string createDramImageFile = baseDir + Path.DirectorySeparatorChar + "CreateDramImage.txt";
                            // The copy buffer is allocated whenever CreateDramImage.txt exists,
                            // but it is filled and written only when the file's first line
                            // contains Y.
                            if (File.Exists(createDramImageFile))
                            {
                                sr = new StreamReader(File.OpenRead(createDramImageFile));
                                firstLine = sr.ReadLine();
                                if (firstLine.IndexOf("Y") != -1)
                                {
                                    createDramImage = true;
                                }
                                sr.Close();
                                dramImage = new byte[fileLength];
                            }

                            int idx = 0;
                            for (int i=0; i<numChunks; i++)
                            {
                                // The last read takes every remaining byte: a 1000-byte file in 3
                                // chunks goes out as 333, 333 and 334 bytes.
                                byte[] chunk = br.ReadBytes(i == numChunks-1 ? (int)fileLength-idx : chunkLength);
                                if (createDramImage)
                                {
                                    Array.Copy(chunk, 0, dramImage, idx, chunk.Length);
                                }
                                idx += chunk.Length;
                                System.Threading.Thread.Sleep(1);
                                _hgController.SendDownlinkWaveformBlock(chunk);
                            }
                            br.Close();
                            _hgController.PostSendDownlinkWaveform();
                            _isLoaded = true;

                            if (createDramImage)
                            {
                                string utilDir = baseDir + Path.DirectorySeparatorChar + "util";
                                string imgFile = utilDir + Path.DirectorySeparatorChar + "DLDramImage.bin";
                                if (!Directory.Exists(utilDir))  Directory.CreateDirectory(utilDir);
                                if (!File.Exists(imgFile)) File.Create(imgFile).Close();
                                // The copy goes to util/DLDramImage.bin under the assembly folder;
                                // FileMode.Create truncates any earlier image.
                                BinaryWriter bw = new BinaryWriter(File.Open(imgFile, FileMode.Create, FileAccess.Write));
                                bw.Write(dramImage);
                                bw.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure while reading or sending is shown to the user and leaves
                        // nothing marked as loaded. useDram keeps its value, so a failure after
                        // the Y line does not fall back to building frames.
                        MessageMonitorModel.PostMessage(new Message(this, e.Message, DateTime.Now, MessageType.LogAndReplayInDialog));
                        _isLoaded = false;
                    }
                    finally
                    {
                        if (sr != null) sr.Close();
                        if (br != null) br.Close();
                    }
                }


                #region Building downlink waveform
                if (!useDram)
                {
                    if (OperatingState)
                    {
                        MessageMonitorModel.PostMessage(
                            new Message(this, "Processing waveform data...", DateTime.Now, MessageType.LogOnly));
                    }
                    Rate lineRate = _linkController.GetLineBitRate();
                    // Flexible packing only checks the user's W and B addresses, while Packed
                    // overwrites them with a fresh layout. Either can throw ApplicationException
                    // out of Start because this part has no catch, and _isPlaying then stays true
                    // until Stop is called.
                    if (FramePacking == FramePackingOption.Flexible)
                    {
                        VerifyFlexibleWB(lineRate);
                    }
                    else
                    {
                        AssignPackedWB(lineRate);
                    }
                    string barcode = _hgController.GetHgBarCode();
                    // Any rate other than 614.4 and 1228.8 Mbps uses the 2457.6 Mbps builder.
                    if (lineRate == Rate.R614p4Mbps)
                    {
                        _builder = new FrameBuilder.FrameBuilder614_4 (barcode, _m.Carriers, OutputSampleWidth, Normalize);
                    }
                    else if (lineRate == Rate.R1228p8Mbps)
                    {
                        _builder = new FrameBuilder.FrameBuilder1228_8 (barcode, _m.Carriers, OutputSampleWidth, Normalize);
                    }
                    else
                    {
                        _builder = new FrameBuilder.FrameBuilder2457_6 (barcode, _m.Carriers, OutputSampleWidth, Normalize);
                    }
                    
                    // Nothing is sent unless the license check passes and every waveform is
                    // recognized; StartPlayback posts the reason later.
                    if (_builder.PassLicenseCheck() && !_builder.HasUnrecognizedWaveform())
                    {
                        if (OperatingState)
                        {
                            MessageMonitorModel.PostMessage(
                                new Message(this, "Downloading data to DRAM...", DateTime.Now, MessageType.LogOnly));
                        } 
                        _hgController.ClearDram();

                        // With no UMTS frames, DRAM is left cleared and _isLoaded is not set here.
                        if (_builder.NumUmtsFrames() == 0)
                        {
                            if (OperatingState) MessageMonitorModel.PostMessage(
                                new Message(this, "No downlink data to send.", DateTime.Now, MessageType.LogOnly));
                        }
                        else
                        {
                            bool createDramImage = false;
                            string createDramImageFile = baseDir + Path.DirectorySeparatorChar + "CreateDramImage.txt";
                            if (File.Exists(createDramImageFile))
                            {
                                StreamReader sr = new StreamReader(File.OpenRead(createDramImageFile));
                                string str = sr.ReadLine();
                                if (str.IndexOf("Y") != -1)
                                {
                                    createDramImage = true;
                                }
                                sr.Close();
                            }

                            _hgController.ResetCm();
                            int numUmtsFrames = _builder.NumUmtsFrames();
                            // The byte count announced to the hardware up front is word size × 2 ×
                            // basic frames per UMTS frame × number of UMTS frames; it also sizes
                            // the optional image buffer.
                            uint totalByteSize = Convert.ToUInt32(_builder.GetWordSize() * 2 * FrameBuilder.FrameBuilder.BASIC_FRAMES_PER_UMTS_FRAME * numUmtsFrames);
                            _hgController.PreSendDownlinkWaveform(totalByteSize);

                            byte[] dramImage = null;
                            if (createDramImage)
                            {
                                dramImage = new byte[totalByteSize];
                            }

                            int idx = 0;
                            while (_builder.HasMoreUmtsFrames())
                            {
                               // A stop request is checked before each frame, so at most the frame
                               // already handed over is sent; the builder's files are closed
                               // before the loop is left.
                               if (_stopDramDownload)
                               {
                                   _builder.CloseAllFiles();
                                   break;
                               }
                               byte[] nextFrame = _builder.GetNextUmtsFrame();
                               if (createDramImage)
                               {
                                   Array.Copy(nextFrame, 0, dramImage, idx, nextFrame.Length);
                               }
                               idx += nextFrame.Length;
                               System.Threading.Thread.Sleep(1);
                               _hgController.SendDownlinkWaveformBlock(nextFrame);
                            }

                            // A stopped download never reaches PostSendDownlinkWaveform; instead
                            // the hardware is stopped and the run is left unloaded.
                            if (_stopDramDownload)
                            {
                                _hgController.StopPlayback();
                                _isLoaded = false;
                            }
                            else
                            {
                                _hgController.PostSendDownlinkWaveform();
                                _isLoaded = true;
                                // Waits five seconds while still holding the lock, before the
                                // image is saved and playback may start.
                                System.Threading.Thread.Sleep(5000);

                                if (createDramImage)
                                {
                                    string utilDir = baseDir + Path.DirectorySeparatorChar + "util";
                                    string imgFile = utilDir + Path.DirectorySeparatorChar + "DLDramImage.bin";
                                    if (!Directory.Exists(utilDir))  Directory.CreateDirectory(utilDir);
                                    if (!File.Exists(imgFile)) File.Create(imgFile).Close();
                                    BinaryWriter bw = new BinaryWriter(File.Open(imgFile, FileMode.Create, FileAccess.Write));
                                    bw.Write(dramImage);
                                    bw.Close();
                                }
                            }
                        }
                    }
                }
                #endregion


                #region Mark carriers as playing
                // Every carrier is flagged as playing even when nothing was loaded; Stop clears
                // the flags.
                for (int i=0; i<FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS; i++)
                {
                    ACData axc = GetCarrier(i);
                    axc.IsPlaying = true;
                }
                #endregion

                // When OperatingState is off, the OperatingState setter starts playback later from
                // what was loaded here; a stop request blocks playback in both load paths.
                if (OperatingState && !_stopDramDownload)
                {
                    StartPlayback();
                }
            }
        }

        private void StartPlayback()
        {
            // Unrecognized waveforms are only reported, while a failed license check also ends the
            // call; with no builder, both checks are skipped.
            if (_builder != null && _builder.HasUnrecognizedWaveform())
            {
                MessageMonitorModel.PostMessage(
                    new Message(this, _builder.UnrecognizedWaveformMessage(), DateTime.Now, MessageType.LogAndReplayInDialog));
            }
            if (_builder != null && !_builder.PassLicenseCheck())
            {
                MessageMonitorModel.PostMessage(
                    new Message(this, "No license files found for WCDMA waveforms.  Unable to downlink WCDMA waveforms.", 
                    DateTime.Now, MessageType.LogAndReplayInDialog));
                return;
            }
            if (_isLoaded)
            {
                _hgController.StartPlayback();
                _streaming = true;
                MessageMonitorModel.PostMessage(
                    new Message(this, "Start streaming.", DateTime.Now, MessageType.LogOnly));

                // Each handler is started separately with BeginInvoke, so a slow handler does not
                // hold up this thread, which still holds the lock when called from Start.
                if (OnDLCompleted != null)
                {
                    foreach (DLCompletedHandler dlsc in OnDLCompleted.GetInvocationList())
                    {
                        dlsc.BeginInvoke(this, EventArgs.Empty, 
                        new AsyncCallback(DLResultsReturned), dlsc);
                    }
                }
            }
            else
            {
                MessageMonitorModel.PostMessage(
                    new Message(this, "No data to stream.", DateTime.Now, MessageType.LogOnly));
            }
        }

        private void DLResultsReturned(IAsyncResult iar)
        {
            // Completion callback for each asynchronous handler: EndInvoke finishes the call and
            // rethrows, on the callback's thread, any exception the handler threw.
            DLCompletedHandler dlsc = (DLCompletedHandler) iar.AsyncState;
            
            dlsc.EndInvoke(iar);
        }

        /// <summary>
        /// True requests a stop of the download in progress; false withdraws the request.
        /// </summary>
        public void StopDramDownload (bool val)
        {
            // Only the frame-building loop in Start polls this flag; during an image-file transfer
            // it has no effect until Start's final check, where it still blocks playback.
            _stopDramDownload = val;
        }

        /// <summary>
        /// Resets every run flag so the next Start begins fresh. Takes Start's lock, so a Stop
        /// during a Start waits for it and then stops that run.
        /// </summary>
        public void Stop()
        {
            lock(this)
            {
                // The hardware is stopped only if streaming had started; otherwise only the flags
                // below are reset.
                StopPlayback();
                _isPlaying = false;
                _stopDramDownload = false;
                _isLoaded = false;

                for (int i=0; i<FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS; i++)
                {
                    ACData axc = GetCarrier(i);
                    axc.IsPlaying = false;
                }
            }
        }

        /// <summary>
        /// Shared by Stop and by turning OperatingState off. It leaves _isPlaying and _isLoaded
        /// alone, so playback can resume without reloading.
        /// </summary>
        private void StopPlayback()
        {
            if (_streaming)
            {
                _hgController.StopPlayback();
                _streaming = false;
                MessageMonitorModel.PostMessage(
                    new Message(this, "Stop streaming.", DateTime.Now, MessageType.LogOnly));
            }
        }

        public bool IsStreaming()
        {
            return _streaming;
        }


        /// <summary>
        /// Assign W & B addresses for downlink waveform data according to
        /// Packed frame packing option.  The word size is determined by the 
        /// line rate.  If more carriers are enabled than allowed, an exception 
        /// is raised.  Otherwise, the enabled carriers are assigned starting 
        /// from W1B0, going from word-to-word in a packed fashion.  
        /// </summary>
        /// <param name="rate"></param>
        private void AssignPackedWB(Rate rate)
        {
            int wordSize = GetWordSize(rate);
            // The count is checked before any address is touched, so a rejected call leaves the
            // old addresses in place.
            if (NumberOfCarriersEnabled > NumberOfCarriersAllowed)
            {
                throw new ApplicationException("The number of carriers enabled is more than allowed");
            }
            
            // Word 0 is never handed out, matching the row that VerifyFlexibleWB reserves.
            int startWordAddress = 1;
            int startByteAddress = 0;
            for (int i=0; i<FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS; i++)
            {
                ACData axc = GetCarrier(i);
                if (axc.IsEnabled)
                {
                    axc.WAddress = startWordAddress;
                    axc.BAddress = startByteAddress;
                    // assuming each output sample is 8, 12, 16, or 20 bits
                    int numByteToAdvance = OutputSampleWidth;
                    for (int j=0; j<numByteToAdvance; j++) 
                    {
                        startByteAddress+= 2;	// I, Q bytes
                        if ( startByteAddress >= wordSize ) 
                        {
                            startWordAddress++;
                            startByteAddress = 0;
                        }
                    }
                }
            }

            // Listeners learn of a new layout only here; VerifyFlexibleWB changes no address and
            // raises nothing.
            if (OnWBChanged != null)
            {
                OnWBChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Verify W & B addressese for downlink waveform data.  If any conflict or out of 
        /// boundary situation, an exception is raised.
        /// </summary>
        /// <param name="rate"></param>
        private void VerifyFlexibleWB(Rate rate)
        {
            int wordSize = GetWordSize(rate);
            if (NumberOfCarriersEnabled > NumberOfCarriersAllowed)
            {
                throw new ApplicationException("The number of carriers enabled is more than allowed");
            }

            // Verify no conflict in W & B.  'taken' is a logical W x B usage array
            bool[][] taken = new bool[FrameBuilder.FrameBuilder.WORDS_PER_BASIC_FRAME][];
            for (int i=0; i<FrameBuilder.FrameBuilder.WORDS_PER_BASIC_FRAME; i++)
            { 
                taken[i] = new bool[wordSize];
                bool value = false;
                // Row 0 is marked as used up front, so any walk that reaches word 0 counts as a
                // conflict.
                if (i == 0)
                {
                    value = true;
                }
                for (int j=0; j<wordSize; j++)
                {
                    taken[i][j] = value;
                }
            }

            for (int i=0; i<FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS; i++)
            {
                ACData axc = GetCarrier(i);
                if (axc.IsEnabled)
                {
                    int wAddr = axc.WAddress;
                    int bAddr = axc.BAddress;

                    // exception for HW: wAddr required to be in [1,15]
                    if (wAddr < 1 || wAddr > 15) 
                    {
                        throw new ApplicationException(
                            "AxC#"+axc.CarrierID+": Invalid W address, W must be in the range of [1,15]");
                    }
                    
                    // exception for HW: B must be even
                    if (bAddr%2 != 0) 
                    {
                        throw new ApplicationException(
                            "AxC#"+axc.CarrierID+": Invalid B address, B must be an even integer");
                    }

                    // B limits depend on the rate; a rate outside these three gets no B range
                    // check, only the word size that GetWordSize falls back to.
                    if (rate == Rate.R614p4Mbps)
                    {
                        if (bAddr < 0 || bAddr > 6)
                        {
                            throw new ApplicationException(
                                "AxC#"+axc.CarrierID+": Invalid B address, B must be in the range of [0,6]");
                        }
                    }
                    if (rate == Rate.R1228p8Mbps)
                    {
                        if (bAddr < 0 || bAddr > 14)
                        {
                            throw new ApplicationException(
                                "AxC#"+axc.CarrierID+": Invalid B address, B must be in the range of [0,14]");
                        }
                    }
                    if (rate == Rate.R2457p6Mbps)
                    {
                        if (bAddr < 0 || bAddr > 30)
                        {
                            throw new ApplicationException(
                                "AxC#"+axc.CarrierID+": Invalid B address, B must be in the range of [0,30]");
                        }
                    }

                    try 
                    {
                        // assuming each output sample is 8, 12, 16, or 20 bits
                        int numByteToAdvance = OutputSampleWidth;
                        // Carriers are checked in index order, so a clash is reported against the
                        // later carrier. For example, with a word size of 8 and a width of 16, a
                        // carrier at W2 B4 covers bytes 4 to 7 of word 2, all of words 3 to 5, and
                        // bytes 0 to 3 of word 6.
                        for (int j=0; j<numByteToAdvance; j++)
                        {
                            // I byte
                            if (taken[wAddr][bAddr])
                            {
                                // in use already
                                throw new ApplicationException(
                                    "Conflict in W, B addresses of AxC#"+axc.CarrierID+" with previous AxCs");
                            }
                            else 
                            {
                                taken[wAddr][bAddr] = true;
                                bAddr++;
                            }
                            // Q byte
                            if (taken[wAddr][bAddr])
                            {
                                // in use already
                                throw new ApplicationException(
                                    "Conflict in W, B addresses of AxC#"+axc.CarrierID+" with previous AxCs");
                            }
                            else 
                            {
                                taken[wAddr][bAddr] = true;
                                bAddr++;
                            }
                            if ( bAddr >= wordSize ) 
                            {
                                wAddr++;
                                bAddr = 0;
                            }
                        }
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new ApplicationException(
                            "Invalid W, B addresses for AxC#"+axc.CarrierID+", out of frame boundary.");
                    }
                }
            }
        }

        private void OnLinkRateChanged(object sender, LinkRateEventArgs e)
        {
            // Only the allowed count follows the new rate; addresses are redone or checked at the
            // next Start.
            NumberOfCarriersAllowed = EvalNumACAllowed(e.GetRate(), OutputSampleWidth);
        }


        private int GetWordSize(Rate rate)
        {
            // Any rate other than 1228.8 or 2457.6 Mbps gets the 614.4 Mbps word size.
            int wordSize = Frame614_4.WORD_SIZE;
            if (rate == Rate.R1228p8Mbps)
            {
                wordSize = Frame1228_8.WORD_SIZE;
            }
            else if (rate == Rate.R2457p6Mbps)
            {
                wordSize = Frame2457_6.WORD_SIZE;
            }
            return wordSize;
        }

        private int EvalNumACAllowed(Rate rate, int outputSampleWidth)
        {
            int wordSize = GetWordSize(rate);
            // The factor 15 matches the usable W range of 1 to 15, and each carrier needs 2 ×
            // width bytes. For example, a word size of 8 at a width of 16 gives floor(120 / 32) =
            // 3, which is then capped at MAX_NUM_CARRIERS.
            int numACAllowed = (int)Math.Floor((double)(wordSize * 15)/(double)(outputSampleWidth * 2));
            return Math.Min(numACAllowed, FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS);
        }

        #endregion


        #region Properties

        public void SetHardwareSystem (HgController c)
        {
            // Start, StartPlayback and StopPlayback call through this controller, so it has to be
            // set before any of them runs.
            _hgController = c;
        }

        public bool OperatingState
        {
            get
            {
                return _m.OperatingState;
            }
            set
            {
                // Acts only on a real change. Turning on while a Start is in effect plays what is
                // already in DRAM, and turning off stops streaming but keeps the loaded data for
                // the next turn-on.
                if (_m.OperatingState != value)
                {
                    _m.OperatingState = value;
                    
                    if (value)
                    {
                        if (_isPlaying)
                        {
                            StartPlayback();
                        }
                    }
                    else
                    {
                        if (_isPlaying) StopPlayback();
                    }
                }
            }
        }

        public int OutputSampleWidth
        {
            get
            {
                return _m.OutputSampleWidth;
            }
            set
            {
                if (_m.OutputSampleWidth != value)
                {
                    // Locked between Start and Stop because the loaded frames and carrier
                    // addresses were built with the old width.
                    if (_isPlaying)
                    {
                        throw new ApplicationException(
                            "Cannot change downlink output sample width during Start().  Please call RETest.Stop() first");
                    }

                    // Accepts 8 to 20 inclusive; a rejected value leaves the model and the allowed
                    // count unchanged.
                    if (value < 8 || value > 20)
                    {
                        throw new ArgumentOutOfRangeException(
                            "Invalid output sample width.  Must be in the range of 8 and 20");
                    }

                    _m.OutputSampleWidth = value;
                    // The allowed carrier count is recomputed at once for the new width, before
                    // any later Start uses it.
                    NumberOfCarriersAllowed = EvalNumACAllowed(_linkController.GetLineBitRate(), value);
                }
            }
        }

        public FramePackingOption FramePacking
        {
            get
            {
                return _m.FramePacking;
            }
            set
            {
                if (_m.FramePacking != value)
                {
                    // Packing is read only by Start, so a change made after Stop takes effect at
                    // the next Start.
                    if (_isPlaying)
                    {
                        throw new ApplicationException(
                            "Cannot change downlink frame packing option during Start().  Please call RETest.Stop() first");
                    }

                    _m.FramePacking = value;
                }
            }
        }

        public int NumberOfCarriersAllowed
        {
            get
            {
                return _m.NumberOfCarriersAllowed;
            }
            set
            {
                // The model is written only on a change, so a repeated value raises no model
                // change event.
                if (_m.NumberOfCarriersAllowed != value)
                {
                    _m.NumberOfCarriersAllowed = value;
                }
            }
        }

        public int NumberOfCarriersEnabled
        {
            get
            {
                return _m.NumberOfCarriersEnabled;
            }
            set
            {
                // Same rule as the allowed count: only a different value reaches the model and its
                // change event.
                if (_m.NumberOfCarriersEnabled != value)
                {
                    _m.NumberOfCarriersEnabled = value;
                }
            }
        }

        public Boolean Normalize
        {
            get
            {
                return _m.Normalize;
            }
            set
            {
                if (_m.Normalize != value)
                {
                    // Normalization is passed to the frame builder at Start, so it too is locked
                    // until Stop.
                    if (_isPlaying)
                    {
                        throw new ApplicationException(
                            "Cannot change downlink normalization during Start().  Please call RETest.Stop() first");
                    }

                    _m.Normalize = value;
                }
            }
        }

        public ACData GetCarrier (int i)
        {
            // The returned object is the model's own carrier, so changes made through it reach the
            // model directly.
            if (i < 0 || i >= FrameBuilder.FrameBuilder.MAX_NUM_CARRIERS)
            {
                throw new ArgumentOutOfRangeException("Invalid AxC number.  The AxC number must be in the range of [0,23].");
            }
            return _m.Carriers[i];
        }
        #endregion
    }
}
