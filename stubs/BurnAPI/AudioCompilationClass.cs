// Plain stand-in for the native BurnAPI COM engine, which drives real optical drives that this
// machine lacks.
namespace BurnAPILib
{
    /// <summary>
    /// An audio compilation the stand-in cannot lay out; its layout stays empty.
    /// </summary>
    public class AudioCompilationClass : StandInCompilation, AudioCompilation
    {
        public AudioCompilationClass()
            : base("an audio compilation")
        {
        }
    }
}
