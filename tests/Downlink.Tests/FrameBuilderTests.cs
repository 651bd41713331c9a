using System;
using System.IO;
using Agilent.BasebandStudio.N5103.FrameBuilder;
using Xunit;

namespace Agilent.BasebandStudio.N5103.Tests
{
    /// <summary>
    /// The frame building rules that the downloads rest on.
    /// </summary>
    public class FrameBuilderTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own directory, and
        /// Dispose deletes it with its contents.
        /// </summary>
        private string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public FrameBuilderTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private ACData Carrier(int id, bool isEnabled, string fileName, params int[] iq)
        {
            string path = Path.Combine(_dir, fileName);
            // With no samples nothing is written, so the path names a file that exists only if the
            // test created it itself.
            if (iq.Length > 0)
            {
                Waveforms.Write(path, iq);
            }
            return new ACData(id, isEnabled, path, 1, 0);
        }

        /// <summary>
        /// The first two I/Q pairs of a carrier at W1B0 with 12-bit samples.
        /// </summary>
        private int[] FirstSamples(ACData axc, bool normalize)
        {
            FrameBuilder.FrameBuilder builder = new FrameBuilder614_4("TEST0001", new ACData[] {axc}, 12, normalize);
            byte[] frame = builder.GetNextUmtsFrame();
            return new int[] {Waveforms.Sample(frame, 8, 0, 1, 0, 12, 0), Waveforms.Sample(frame, 8, 0, 1, 0, 12, 1),
                Waveforms.Sample(frame, 8, 1, 1, 0, 12, 0), Waveforms.Sample(frame, 8, 1, 1, 0, 12, 1)};
        }

        [Fact]
        public void SamplesAreScaledRoundedAndClipped()
        {
            ACData axc = Carrier(0, true, "a.bin", 1600, -32768, 8, 32767);
            // v * 2^(12 - 16): 0.5 rounds away from zero, 2047.9 clips to 2047.
            Assert.Equal(new int[] {100, -2048, 1, 2047}, FirstSamples(axc, false));
            // v * 2047 / 32768, the peak being |-32768|.
            Assert.Equal(new int[] {100, -2047, 0, 2047}, FirstSamples(axc, true));
            axc.PowerScaling = 20 * Math.Log10(0.5);
            // 20·log10(0.5) dB halves the amplitude: 1600·0.5/16 = 50, 32767·0.5/16 ≈ 1023.97
            // rounds to 1024, and 8·0.5/16 = 0.25 rounds to 0.
            Assert.Equal(new int[] {50, -1024, 0, 1024}, FirstSamples(axc, false));
            // An all-zero waveform has a zero peak, and normalizing it must still give zeros.
            Assert.Equal(new int[] {0, 0, 0, 0}, FirstSamples(Carrier(1, true, "zero.bin", 0, 0, 0, 0), true));
        }

        [Fact]
        public void ShorterWaveformStartsAgain()
        {
            int[] longIQ = new int[2 * 38401];
            for (int k=0; k<38401; k++)
            {
                longIQ[2 * k] = k % 30000;
            }
            ACData longer = Carrier(0, true, "long.bin", longIQ);
            ACData shorter = Carrier(1, true, "short.bin", 1, 0, 2, 0, 3, 0);
            shorter.WAddress = 5;
            FrameBuilder.FrameBuilder builder = new FrameBuilder614_4("TEST0001", new ACData[] {longer, shorter}, 16, false);
            Assert.Equal(2, builder.NumUmtsFrames());
            byte[] frame = builder.GetNextUmtsFrame();
            Assert.Equal(1, Waveforms.Sample(frame, 8, 3, 5, 0, 16, 0));
            Assert.True(builder.HasMoreUmtsFrames());
            frame = builder.GetNextUmtsFrame();
            Assert.Equal(8400, Waveforms.Sample(frame, 8, 0, 1, 0, 16, 0));
            Assert.Equal(0, Waveforms.Sample(frame, 8, 1, 1, 0, 16, 0));
            // 38400 is a multiple of 3, so the shorter carrier is back at its first sample when
            // the second frame starts.
            Assert.Equal(1, Waveforms.Sample(frame, 8, 0, 5, 0, 16, 0));
            Assert.False(builder.HasMoreUmtsFrames());
        }

        [Fact]
        public void UnrecognizedWaveformsAreNamedAndDisabledCarriersAreNotRead()
        {
            File.WriteAllBytes(Path.Combine(_dir, "odd.bin"), new byte[6]);
            File.WriteAllBytes(Path.Combine(_dir, "empty.bin"), new byte[0]);
            // Carriers 0 to 4 are enabled but unusable: no path, a missing file, a .txt name, six
            // bytes and an empty file. Carrier 5 is disabled, and carrier 6 alone gives the single
            // frame.
            ACData[] carriers = new ACData[] {new ACData(0, true, null, 1, 0), Carrier(1, true, "missing.bin"),
                Carrier(2, true, "a.txt", 1, 2), Carrier(3, true, "odd.bin"), Carrier(4, true, "empty.bin"),
                Carrier(5, false, "b.txt", 1, 2), Carrier(6, true, "a.bin", 1, 2)};
            FrameBuilder.FrameBuilder builder = new FrameBuilder614_4("TEST0001", carriers, 16, false);
            Assert.True(builder.HasUnrecognizedWaveform());
            for (int i=0; i<5; i++)
            {
                Assert.Contains("AxC#" + i + ":", builder.UnrecognizedWaveformMessage());
            }
            Assert.DoesNotContain("AxC#5", builder.UnrecognizedWaveformMessage());
            Assert.DoesNotContain("AxC#6", builder.UnrecognizedWaveformMessage());
            Assert.Equal(1, builder.NumUmtsFrames());
            // Releases the waveform files before Dispose deletes the directory.
            builder.CloseAllFiles();
        }
    }
}
