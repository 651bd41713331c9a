/*
 * Exercises DownlinkController from end to end against HgController. Each test builds a fresh
 * link, hardware and downlink, enables carriers on small waveform files written by Waveforms.Write
 * to a temporary directory, calls Start, and checks the posted messages, the bytes in DRAM and the
 * playback flag. Messages are collected through the static MessageMonitorModel event, so Dispose
 * removes the subscription and the assembly disables parallel test runs. Some tests place control
 * files beside the assembly, and Dispose deletes them afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.Downlink;
using Agilent.BasebandStudio.N5103.FrameBuilder;
using Agilent.BasebandStudio.N5103.Hardware;
using Agilent.BasebandStudio.N5103.Link;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.BasebandStudio.N5103.Tests
{
    /// <summary>
    /// The downlink, run as a caller runs it, with the hardware stand-in.
    /// </summary>
    public class DownlinkControllerTests : IDisposable
    {
        private LinkController _link = new LinkController();
        private HgController _hg = new HgController("TEST0001");
        private DownlinkController _dl;
        private List<Message> _messages = new List<Message>();
        /// <summary>
        /// A unique directory for each test instance. xUnit creates a new instance for each test,
        /// so tests never share waveform files.
        /// </summary>
        private string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// FrameBuilder looks for the barcode's .lic file in this directory, and the tests put
        /// their DRAM image control files here too.
        /// </summary>
        private string _baseDir = Path.GetDirectoryName(typeof(DownlinkController).Assembly.Location);

        public DownlinkControllerTests()
        {
            Directory.CreateDirectory(_dir);
            _dl = new DownlinkController(_link);
            _dl.SetHardwareSystem(_hg);
            // The event is static, so without the removal in Dispose the handlers of earlier tests
            // would keep collecting messages.
            MessageMonitorModel.OnMessagePosted += OnMessagePosted;
        }

        public void Dispose()
        {
            MessageMonitorModel.OnMessagePosted -= OnMessagePosted;
            Directory.Delete(_dir, true);
            // File.Delete does nothing for a missing file, so every name can be listed whether or
            // not the test created it.
            foreach (string name in new string[] {"UseDramImage.txt", "CreateDramImage.txt", "TestImage.bin"})
            {
                File.Delete(Path.Combine(_baseDir, name));
            }
            // The DRAM image copy is written under util when CreateDramImage.txt asks for it.
            if (Directory.Exists(Path.Combine(_baseDir, "util")))
            {
                Directory.Delete(Path.Combine(_baseDir, "util"), true);
            }
        }

        private void OnMessagePosted(object sender, Message m)
        {
            _messages.Add(m);
        }

        private bool Posted(string text)
        {
            // A substring match, so a message that carries extra text, such as a carrier prefix,
            // still counts.
            return _messages.Exists(m => m.GetText().Contains(text));
        }

        /// <summary>
        /// The iq values are interleaved I, Q pairs, one pair per basic frame. The carrier is
        /// returned so that callers can set its addresses.
        /// </summary>
        private ACData EnableCarrier(int i, string fileName, params int[] iq)
        {
            ACData axc = _dl.GetCarrier(i);
            // Both setters throw while the carrier is playing, so this helper is only usable
            // outside a run.
            axc.IsEnabled = true;
            axc.WaveformData = Waveforms.Write(Path.Combine(_dir, fileName), iq);
            return axc;
        }

        /// <summary>
        /// A run with nothing to download, which returns at once.
        /// </summary>
        private void StartEmptyRun()
        {
            // With no carrier enabled there is nothing to build. The tests rely on the run still
            // counting as active, because settings are refused until Stop.
            _dl.OperatingState = true;
            _dl.Start();
        }

        private byte[] WriteImage(int length, int numChunks)
        {
            byte[] image = new byte[length];
            // Seeded with the length, so the image is the same on every run.
            new Random(length).NextBytes(image);
            File.WriteAllBytes(Path.Combine(_baseDir, "TestImage.bin"), image);
            // Three lines: Y, the image file name, and the chunk count.
            File.WriteAllText(Path.Combine(_baseDir, "UseDramImage.txt"), "Y\nTestImage.bin\n" + numChunks + "\n");
            return image;
        }

        private void AssertStartRefused(string message)
        {
            // Compares the whole exception text, so rewording a controller message breaks these
            // tests.
            Assert.Equal(message, Assert.Throws<ApplicationException>(() => _dl.Start()).Message);
        }

        [Fact]
        public void NewDownlinkHas24DisabledCarriersAtW1B0()
        {
            // All 24 carriers, FrameBuilder's MAX_NUM_CARRIERS, start disabled with the ACData
            // defaults.
            for (int i=0; i<24; i++)
            {
                Assert.False(_dl.GetCarrier(i).IsEnabled);
                Assert.Equal(1, _dl.GetCarrier(i).WAddress);
                Assert.Equal(0, _dl.GetCarrier(i).BAddress);
            }
            Assert.Equal(FramePackingOption.Packed, _dl.FramePacking);
            // The expected counts here and below match floor(15 data words × word bits / (2 ×
            // sample width)). At 614.4 Mbps and 16 bits that is 120 / 32 = 3.75, giving 3.
            Assert.Equal(3, _dl.NumberOfCarriersAllowed);
            Assert.Throws<ArgumentOutOfRangeException>(() => _dl.GetCarrier(24));
            Assert.Throws<ArgumentOutOfRangeException>(() => _dl.GetCarrier(-1));
        }

        [Fact]
        public void EnabledCountFollowsRealTogglesOnly()
        {
            // Setting the same value twice raises ACEnabled only once, so the count does not
            // double.
            _dl.GetCarrier(0).IsEnabled = true;
            _dl.GetCarrier(0).IsEnabled = true;
            _dl.GetCarrier(7).IsEnabled = true;
            Assert.Equal(2, _dl.NumberOfCarriersEnabled);
            _dl.GetCarrier(0).IsEnabled = false;
            _dl.GetCarrier(0).IsEnabled = false;
            Assert.Equal(1, _dl.NumberOfCarriersEnabled);
        }

        [Fact]
        public void OutputSampleWidthRecomputesAllowedAndIsChecked()
        {
            _dl.OutputSampleWidth = 8;
            // Here 8-bit samples take 16 bits per carrier, and 120 / 16 = 7.5 gives 7.
            Assert.Equal(7, _dl.NumberOfCarriersAllowed);
            _dl.OutputSampleWidth = 20;
            // Here 20-bit samples take 40 bits per carrier, and 120 / 40 gives 3.
            Assert.Equal(3, _dl.NumberOfCarriersAllowed);
            Assert.Throws<ArgumentOutOfRangeException>(() => _dl.OutputSampleWidth = 7);
            Assert.Throws<ArgumentOutOfRangeException>(() => _dl.OutputSampleWidth = 21);
            StartEmptyRun();
            // Refused while the run started by StartEmptyRun is active.
            Assert.Throws<ApplicationException>(() => _dl.OutputSampleWidth = 12);
        }

        [Fact]
        public void FramePackingAndNormalizeAreStoredInTheModel()
        {
            List<DownlinkParam> changed = new List<DownlinkParam>();
            // The cast holds because these parameter changes arrive as DownlinkEventArgs.
            _dl.ControllerModel.OnModelChanged += (sender, e) => changed.Add(((DownlinkEventArgs)e).GetParam());
            _dl.FramePacking = FramePackingOption.Flexible;
            _dl.Normalize = true;
            DownlinkModel model = (DownlinkModel)_dl.ControllerModel;
            Assert.Equal(FramePackingOption.Flexible, model.FramePacking);
            Assert.True(model.Normalize);
            // One event for each property, in the order the properties were set.
            Assert.Equal(new List<DownlinkParam> {DownlinkParam.FramePacking, DownlinkParam.Normalize}, changed);
            StartEmptyRun();
            Assert.Throws<ApplicationException>(() => _dl.FramePacking = FramePackingOption.Packed);
            Assert.Throws<ApplicationException>(() => _dl.Normalize = false);
        }

        [Fact]
        public void LineRateChangeRecomputesAllowed()
        {
            _link.SetLineBitRate(Rate.R1228p8Mbps);
            // At 1228.8 Mbps the data words carry 240 bits, 7 carriers of 32 bits; at 2457.6 Mbps
            // they carry 480 bits, 15 carriers.
            Assert.Equal(7, _dl.NumberOfCarriersAllowed);
            _link.SetLineBitRate(Rate.R2457p6Mbps);
            Assert.Equal(15, _dl.NumberOfCarriersAllowed);
            _link.SetLineBitRate(Rate.R614p4Mbps);
            Assert.Equal(3, _dl.NumberOfCarriersAllowed);
        }

        [Fact]
        public void PackedStartPacksEnabledCarriersFromW1B0()
        {
            // Counted to check that packing raises OnWBChanged once for the run, not once per
            // carrier.
            int wbChanged = 0;
            _dl.OnWBChanged += (sender, e) => wbChanged++;
            // 10-bit samples take 20 bits a carrier, two and a half 8-bit words.
            _dl.OutputSampleWidth = 10;
            _dl.GetCarrier(0).IsEnabled = true;
            _dl.GetCarrier(2).IsEnabled = true;
            _dl.GetCarrier(5).IsEnabled = true;
            _dl.Start();
            Assert.Equal(1, wbChanged);
            // Enabled carriers are packed back to back by bit, and disabled ones are skipped. At
            // 20 bits each from W1 B0 they start at bits 8, 28 and 48, which is W1 B0, W3 B4 and
            // W6 B0 in 8-bit words.
            Assert.Equal(new int[] {1, 0, 3, 4, 6, 0}, new int[] {_dl.GetCarrier(0).WAddress, _dl.GetCarrier(0).BAddress,
                _dl.GetCarrier(2).WAddress, _dl.GetCarrier(2).BAddress, _dl.GetCarrier(5).WAddress, _dl.GetCarrier(5).BAddress});

            _dl.Stop();
            for (int i=6; i<10; i++)
            {
                _dl.GetCarrier(i).IsEnabled = true;
            }
            // Seven enabled carriers exceed the six that 20-bit carriers fit into 120 data bits.
            AssertStartRefused("The number of carriers enabled is more than allowed");
            // A refused Start leaves the addresses alone: carrier 5 keeps W6 from the earlier run
            // and carrier 9 keeps the default W1.
            Assert.Equal(6, _dl.GetCarrier(5).WAddress);
            Assert.Equal(1, _dl.GetCarrier(9).WAddress);
        }

        [Fact]
        public void FlexibleStartChecksTheUserAddresses()
        {
            _dl.FramePacking = FramePackingOption.Flexible;
            _dl.OperatingState = true;
            ACData first = EnableCarrier(0, "a.bin", 1, 2);
            ACData second = EnableCarrier(1, "b.bin", 3, 4);
            // Both carriers start at W1 B0. The second is moved so that only the first carrier's
            // own address is in question.
            second.WAddress = 9;
            first.WAddress = 0;
            AssertStartRefused("AxC#0: Invalid W address, W must be in the range of [1,15]");
            first.WAddress = 1;
            first.BAddress = 1;
            AssertStartRefused("AxC#0: Invalid B address, B must be an even integer");
            first.BAddress = 8;
            // With 8-bit words, B must stay inside the word, and 8 is past the last even position,
            // 6.
            AssertStartRefused("AxC#0: Invalid B address, B must be in the range of [0,6]");
            // 16-bit samples take four 8-bit words: W1B2 reaches into W5, W13B0 past W15.
            first.BAddress = 2;
            second.WAddress = 5;
            AssertStartRefused("Conflict in W, B addresses of AxC#1 with previous AxCs");
            second.WAddress = 13;
            AssertStartRefused("Invalid W, B addresses for AxC#1, out of frame boundary.");
            second.WAddress = 6;
            // The first carrier now covers bits 10 to 41, so the second at W6, bit 48, is clear.
            _dl.Start();
            // One UMTS frame at 614.4 Mbps: 16 bytes per basic frame times 38400.
            Assert.Equal(8 * 2 * 38400, _hg.GetDram().Length);
            Assert.True(_hg.IsPlaying());
        }

        [Theory]
        [InlineData(Rate.R614p4Mbps, 8)]
        [InlineData(Rate.R1228p8Mbps, 16)]
        [InlineData(Rate.R2457p6Mbps, 32)]
        public void StartBuildsFramesAtTheLineRateAndStreams(Rate rate, int wordSize)
        {
            _link.SetLineBitRate(rate);
            _dl.FramePacking = FramePackingOption.Flexible;
            // Two I/Q pairs, the second at the 16-bit extremes. At the default width of 16 and 0
            // dB the gain is 1, so the samples reach DRAM unchanged.
            ACData axc = EnableCarrier(5, "a.bin", 1000, -2000, -32768, 32767);
            axc.WAddress = 3;
            axc.BAddress = 2;
            ManualResetEvent completed = new ManualResetEvent(false);
            bool onPoolThread = false;
            // Completion is expected on a thread-pool thread, so the test waits on an event
            // instead of checking a flag right after Start.
            _dl.OnDLCompleted += (sender, e) =>
            {
                onPoolThread = Thread.CurrentThread.IsThreadPoolThread;
                completed.Set();
            };
            _dl.OperatingState = true;
            _dl.Start();

            byte[] dram = _hg.GetDram();
            // One UMTS frame: 16 words of wordSize bits, which is 2 × wordSize bytes per basic
            // frame, times 38400.
            Assert.Equal(wordSize * 2 * 38400, dram.Length);
            Assert.Equal(1000, Waveforms.Sample(dram, wordSize, 0, 3, 2, 16, 0));
            Assert.Equal(-2000, Waveforms.Sample(dram, wordSize, 0, 3, 2, 16, 1));
            Assert.Equal(-32768, Waveforms.Sample(dram, wordSize, 1, 3, 2, 16, 0));
            Assert.Equal(32767, Waveforms.Sample(dram, wordSize, 1, 3, 2, 16, 1));
            // Basic frame 2 holds the first pair again, because the two-pair file restarts from
            // its beginning when it runs out.
            Assert.Equal(1000, Waveforms.Sample(dram, wordSize, 2, 3, 2, 16, 0));
            Assert.True(Posted("Start streaming."));
            Assert.True(_hg.IsPlaying());
            Assert.True(completed.WaitOne(5000));
            Assert.True(onPoolThread);
        }

        [Fact]
        public void UnlicensedOrUnrecognizedWaveformIsNotDownloaded()
        {
            _dl.OperatingState = true;
            ACData wcdma = EnableCarrier(0, "a.wfm", 1, 2);
            _dl.Start();
            // No TEST0001.lic sits beside the assembly, so the .wfm carrier fails FrameBuilder's
            // licence check.
            Assert.True(Posted("No license files found for WCDMA waveforms."));
            _dl.Stop();
            // Changed only after Stop, since carrier changes are refused during a run.
            wcdma.IsEnabled = false;
            // The .txt extension is neither .wfm nor .bin, so FrameBuilder records the file as
            // unrecognized and opens no reader.
            EnableCarrier(2, "a.txt", 1, 2);
            _dl.Start();
            Assert.True(Posted("AxC#2: Unrecognized waveform data"));
            // After both refused runs, DRAM is empty and nothing plays.
            Assert.Empty(_hg.GetDram());
            Assert.False(_hg.IsPlaying());
        }

        [Fact]
        public void OperatingStateStartsAndStopsStreamingOfALoadedRun()
        {
            EnableCarrier(0, "a.bin", 1, 2);
            // OperatingState is still false here, so Start downloads but does not play.
            _dl.Start();
            Assert.NotEmpty(_hg.GetDram());
            Assert.False(_hg.IsPlaying());
            // Setting OperatingState on a loaded run starts playback without another Start.
            _dl.OperatingState = true;
            Assert.True(_hg.IsPlaying());
            Assert.True(_dl.IsStreaming());
            _dl.OperatingState = false;
            Assert.False(_hg.IsPlaying());
            Assert.False(_dl.IsStreaming());
        }

        [Fact]
        public void StopAndStoppedDownload()
        {
            bool stop = false;
            ManualResetEvent downloading = new ManualResetEvent(false);
            // Runs synchronously inside PostMessage on the downloading thread, so StopDramDownload
            // is called while the download is in progress.
            MessagePostedHandler onDownloading = (sender, m) =>
            {
                if (m.GetText() == "Downloading data to DRAM...")
                {
                    _dl.StopDramDownload(stop);
                    downloading.Set();
                }
            };
            MessageMonitorModel.OnMessagePosted += onDownloading;
            try
            {
                ACData axc = EnableCarrier(0, "a.bin", 1, 2);
                _dl.OperatingState = true;
                _dl.Start();
                Assert.True(_hg.IsPlaying());
                _dl.Stop();
                Assert.True(Posted("Stop streaming."));
                Assert.False(_hg.IsPlaying());
                Assert.False(axc.IsPlaying);

                // A Stop from another thread during a download waits for that run, then stops it.
                Thread start = new Thread(_dl.Start);
                // Reset because the first Start above already set it.
                downloading.Reset();
                start.Start();
                downloading.WaitOne();
                // Called while the other thread is still inside Start.
                _dl.Stop();
                start.Join();
                Assert.False(_hg.IsPlaying());
                Assert.False(axc.IsPlaying);

                // From here on the handler calls StopDramDownload(true) during the download, so
                // the run ends with nothing in DRAM and no streaming.
                stop = true;
                _dl.Start();
                Assert.Empty(_hg.GetDram());
                Assert.False(_hg.IsPlaying());
                Assert.False(_dl.IsStreaming());
            }
            finally
            {
                // Removed in finally so that a failed assertion does not leave the handler on the
                // static event for later tests.
                MessageMonitorModel.OnMessagePosted -= onDownloading;
            }
        }

        [Fact]
        public void CarrierSettingsAreRefusedDuringARun()
        {
            StartEmptyRun();
            // The run leaves each carrier's IsPlaying set, so ACData.MarkChanged throws.
            Assert.Throws<ApplicationException>(() => _dl.GetCarrier(0).IsEnabled = true);
            Assert.Throws<ApplicationException>(() => _dl.GetCarrier(0).WAddress = 2);
            _dl.Stop();
            _dl.GetCarrier(0).IsEnabled = true;
            _dl.GetCarrier(0).WAddress = 2;
            // The refused attempt during the run did not count, so only the change after Stop is
            // counted.
            Assert.Equal(1, _dl.NumberOfCarriersEnabled);
        }

        [Fact]
        public void DramImageIsSentInChunks()
        {
            byte[] image = WriteImage(1001, 3);
            _dl.OperatingState = true;
            _dl.Start();
            // The whole 1001-byte image arrives intact, although 3 chunks cannot split it evenly.
            Assert.Equal(image, _hg.GetDram());
            Assert.True(_hg.IsPlaying());
        }

        [Fact]
        public void DownloadIsAlsoWrittenToTheDramImageFile()
        {
            string imageFile = Path.Combine(_baseDir, "util", "DLDramImage.bin");
            // A Y line alone asks for a copy of each download in util/DLDramImage.bin.
            File.WriteAllText(Path.Combine(_baseDir, "CreateDramImage.txt"), "Y\n");
            EnableCarrier(0, "a.bin", 1, 2);
            _dl.OperatingState = true;
            _dl.Start();
            Assert.NotEmpty(_hg.GetDram());
            Assert.Equal(_hg.GetDram(), File.ReadAllBytes(imageFile));
            _dl.Stop();

            // The image download, 600 bytes in 4 chunks, replaces the copy written by the waveform
            // run.
            byte[] image = WriteImage(600, 4);
            _dl.Start();
            Assert.Equal(image, File.ReadAllBytes(imageFile));
        }

        [Fact]
        public void SaveAndLoadTheModel()
        {
            string file = Path.Combine(_dir, "downlink.xml");
            ACData axc = _dl.GetCarrier(4);
            axc.IsEnabled = true;
            // The file need not exist, because only Start reads it.
            axc.WaveformData = "w.bin";
            axc.PowerScaling = -3;
            _dl.OutputSampleWidth = 8;
            Model model = _dl.ControllerModel;
            _dl.Save(file);
            // Save clears the flag, and the carrier change right after sets it again.
            Assert.False(model.IsDirty);
            axc.IsEnabled = false;
            Assert.True(model.IsDirty);
            _dl.OutputSampleWidth = 16;

            // Load copies into the live model, so the carrier object the test holds is the one
            // updated.
            _dl.Load(file);
            Assert.False(model.IsDirty);
            Assert.Same(axc, _dl.GetCarrier(4));
            Assert.True(axc.IsEnabled);
            Assert.Equal("w.bin", axc.WaveformData);
            Assert.Equal(-3, axc.PowerScaling);
            Assert.Equal(8, _dl.OutputSampleWidth);
            // Recomputed after Load: a width of 8 allows 7.
            Assert.Equal(7, _dl.NumberOfCarriersAllowed);
            Assert.Equal(1, _dl.NumberOfCarriersEnabled);
            axc.IsEnabled = false;
            // The enabled count still follows ACEnabled on the same carrier object after Load.
            Assert.Equal(0, _dl.NumberOfCarriersEnabled);
        }

        [Fact]
        public void PostedMessagesReachTheListener()
        {
            StartEmptyRun();
            // Expected as a LogOnly message whose sender is the controller itself.
            Assert.Contains(_messages, m => m.GetText() == "Processing waveform data..."
                && m.GetMessageType() == MessageType.LogOnly && m.GetSender() == _dl);
            Assert.Contains(_messages, m => m.GetText() == "No data to stream.");
        }
    }
}
