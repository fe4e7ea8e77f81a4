/*
 * Describes one queued job: the action to run, plus the compilation, device, process phase and
 * optional image file name it runs with.
 */
using System.Collections.Generic;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    // Simplifies handling for task oriented modules instead of DoWork etc.
    internal class WorkItem
    {
        // Id to processed task
        public enum ActionId
        {
            /// <summary>
            /// Value 0, so a new WorkItem starts as Undefined.
            /// </summary>
            Undefined,
            Burn,
            Erase,
            Eject,
            EjectAndWaitForDisc
        }
        
        public ActionId ActionIdentifier       { get; set; }  
        public ICompilation Compilation        { get; set; }
        public OpticalDevice TargetDevice      { get; set; }
        public HashSet<MediaType> TargetMediaTypes // If the action is EjectAndWaitForDisc
        {                                          // if set, allowed media types may be specified.
                    get
                    {
                        // A set assigned explicitly takes priority over the compilation's types.
                        if (_targetMediaTypes != null)
                        {
                            return _targetMediaTypes;
                        }
                        
                        if (Compilation == null)
                        {
                            // A new empty set is created on every call here, so anything added to
                            // it is lost.
                            return new HashSet<MediaType>();
                        }
                        return Compilation.SupportedMediaTypes;
                    }
                    set { _targetMediaTypes = value; }
                }

        public string TemporaryImageCompilationFileName {get; set;}


        private HashSet<MediaType> _targetMediaTypes;
        public MultiBurnProcessPhase Phase     { get; set;}  
        
    }
}
