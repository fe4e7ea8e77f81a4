// Plain stand-in for the native BurnAPI COM engine, which drives real optical drives that this
// machine lacks.
namespace BurnAPILib
{
    /// <summary>
    /// The part all stand-in compilations share: the finalize flag, an empty layout, and jobs that
    /// end at once with BurnAPI_NotImplementedError, since there is no drive to burn to.
    /// </summary>
    public abstract class StandInCompilation : ICompilation
    {
        private readonly string _contentName;
        private bool _finalizeDisc;

        /// <param name="contentName">What the compilation holds, named in the reports of the
        /// jobs the stand-in cannot do.</param>
        internal StandInCompilation(string contentName)
        {
            _contentName = contentName;
        }

        public virtual void GetDiscLayout(out uint NumSessions, out uint NumTracks)
        {
            NumSessions = 0;
            NumTracks = 0;
        }

        public virtual uint GetSize()
        {
            return 0;
        }

        public virtual void GetTrackLayout(uint TrackIndex, out uint SessionIndex, out uint TrackStartAddress, out uint ReadableTrackLength, out uint OverallTrackLength, out BurnAPITrackType TT)
        {
            SessionIndex = 0;
            TrackStartAddress = 0;
            ReadableTrackLength = 0;
            OverallTrackLength = 0;
            TT = BurnAPITrackType.BurnAPI_TrackIndexOutOfRange;
        }

        public IBurnProgress Burn(IOpticalDevice DeviceToBurnTo, bool bWrite, bool bVerify)
        {
            return BurnProgress.Fail(BurnAPILib_BurnError.BurnAPI_NotImplementedError,
                "The stand-in BurnAPI engine cannot burn to an optical drive.");
        }

        public virtual IBurnProgress BurnToImage(string ImageFile)
        {
            return BurnProgress.Fail(BurnAPILib_BurnError.BurnAPI_NotImplementedError,
                "The stand-in BurnAPI engine cannot write " + _contentName + " to an image file.");
        }

        public void SetFinalizeDisc(bool finalize)
        {
            _finalizeDisc = finalize;
        }

        public bool GetFinalizeDisc()
        {
            return _finalizeDisc;
        }
    }
}
