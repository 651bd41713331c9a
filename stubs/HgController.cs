// Stand-in for the tester hardware, which is not here: it keeps what is downloaded to its DRAM
// and whether it plays, so that a caller can check both.
using System;
using System.IO;

namespace Agilent.BasebandStudio.N5103.Hardware
{
    /// <summary>
    /// Stand-in for the tester hardware controller.
    /// </summary>
    public class HgController
    {
        #region Private data members
        private string _hgBarCode = null;
        private MemoryStream _dram = new MemoryStream();
        private bool _isDownloading = false;
        private bool _isPlaying = false;
        #endregion

        #region Constructor
        public HgController(string hgBarCode)
        {
            _hgBarCode = hgBarCode;
        }
        #endregion

        #region Public methods
        public string GetHgBarCode()
        {
            return _hgBarCode;
        }

        public void ClearDram()
        {
            _dram = new MemoryStream();
        }

        /// <summary>
        /// Drops a download in progress; blocks sent after it are not kept.
        /// </summary>
        public void ResetCm()
        {
            _isDownloading = false;
        }

        public void PreSendDownlinkWaveform(uint byteCount)
        {
            _isDownloading = true;
        }

        public void SendDownlinkWaveformBlock(byte[] block)
        {
            if (_isDownloading)
            {
                _dram.Write(block, 0, block.Length);
            }
        }

        public void PostSendDownlinkWaveform()
        {
            _isDownloading = false;
        }

        public void StartPlayback()
        {
            _isPlaying = true;
        }

        public void StopPlayback()
        {
            _isPlaying = false;
        }

        public byte[] GetDram()
        {
            return _dram.ToArray();
        }

        public bool IsPlaying()
        {
            return _isPlaying;
        }
        #endregion
    }
}
