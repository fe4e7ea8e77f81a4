// Plain stand-in for the native BurnAPI COM engine, which drives real optical drives that this
// machine lacks.
namespace BurnAPILib
{
    /// <summary>
    /// Keeps the root node and the file system settings as set; it cannot lay them out, so its
    /// layout stays empty.
    /// </summary>
    public class DataCompilationClass : StandInCompilation, DataCompilation
    {
        public DataCompilationClass()
            : base("a data compilation")
        {
        }

        public INode RootNode { get; set; }

        public IFSSettings FSSettings { get; set; }
    }
}
