/*
 * Wires a downlink controller to a link controller and a hardware controller, enables one carrier
 * per waveform file given on the command line, runs one Start, prints the DRAM size and playback
 * flag, then stops.
 */
using System;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.Downlink;
using Agilent.BasebandStudio.N5103.Hardware;
using Agilent.BasebandStudio.N5103.Link;

namespace Agilent.BasebandStudio.N5103.Examples
{
    /// <summary>
    /// Streams one carrier for each waveform file named on the command line.
    /// </summary>
    public class DownlinkExample
    {
        public static void Main(string[] args)
        {
            // Subscribed first so that messages posted during Start are printed as they arrive.
            MessageMonitorModel.OnMessagePosted += (sender, m) => Console.WriteLine(m.GetText());
            HgController hg = new HgController("EXAMPLE");
            DownlinkController dl = new DownlinkController(new LinkController());
            dl.SetHardwareSystem(hg);
            for (int i=0; i<args.Length; i++)
            {
                // More than 24 file names make GetCarrier throw ArgumentOutOfRangeException, as
                // the tests expect for index 24.
                dl.GetCarrier(i).IsEnabled = true;
                dl.GetCarrier(i).WaveformData = args[i];
            }
            dl.OperatingState = true;
            dl.Start();
            Console.WriteLine("DRAM holds " + hg.GetDram().Length + " bytes; playing: " + hg.IsPlaying());
            dl.Stop();
        }
    }
}
