using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;
using Ellemex.Framework.Burn.BurnAPIModel;
using Ellemex.Framework.Burn.ViewModel;

namespace BurnImage
{
    /// <summary>
    /// Burns an image file to the first drive, or, when a target file is given, to that file
    /// through the image recorder:
    ///   BurnImage.exe image.iso            burns image.iso to the first drive
    ///   BurnImage.exe image.iso copy.iso   writes image.iso through the image recorder to copy.iso
    /// Needs Windows with the BurnAPI engine. The compilation is the stand-in engine's, so the drive
    /// mode ends with its "cannot burn to an optical drive" report; the target-file mode copies
    /// the image to the target file.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BurnImage <image file> [<target image file>]");
                return 2;
            }
            string imageFile = args[0];
            string targetImageFile = args.Length > 1 ? args[1] : null;
            int exitCode = 1;

            using (var model = new BurnAPIBurnModel())
            {
                var context = new BurnContext(model);
                var dispatcher = Dispatcher.CurrentDispatcher;
                var burn = context.Actions.Burn;

                // Every question is answered with Ok, so the burn goes on.
                context.UserInteraction += (sender, e) =>
                {
                    Console.WriteLine("Asked: " + e.InputType);
                    e.Answer = UserInteractionReturnType.Ok;
                };
                context.ActionFinished += (sender, e) =>
                {
                    Console.WriteLine("Finished: " + e.FinalResult + " " + e.FinalErrorReport);
                    exitCode = e.FinalResult == BurnError.NoError ? 0 : 1;
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        burn.Done();
                        dispatcher.InvokeShutdown();
                    }));
                };
                context.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "BurnProgress")
                    {
                        Console.Write("\r{0:P0}", context.BurnProgress);
                    }
                };

                // The drives are read in the background; the image recorder comes after them.
                NotifyCollectionChangedEventHandler devicesRead = null;
                devicesRead = (sender, e) =>
                {
                    if (!model.OpticalDevicesProvider.Any(d => d.IsImageRecorder))
                    {
                        return;
                    }
                    model.OpticalDevicesProvider.CollectionChanged -= devicesRead;
                    var target = model.OpticalDevicesProvider.FirstOrDefault(d => d.IsImageRecorder == (targetImageFile != null));
                    if (target == null)
                    {
                        Console.Error.WriteLine("No drive found.");
                        dispatcher.InvokeShutdown();
                        return;
                    }

                    var compilation = (IImageCompilation)model.CompilationFactory.CreateImageCompilation();
                    compilation.ImageFileName = imageFile;
                    context.ImageRecorderFileName = targetImageFile;
                    context.Compilation = compilation;
                    context.TargetDevice = target;
                    Console.WriteLine("Burning " + imageFile + " to " + (targetImageFile ?? target.UniqueMountID));

                    if (!burn.CanStart)
                    {
                        Console.Error.WriteLine("The burn cannot start on this target.");
                        dispatcher.InvokeShutdown();
                        return;
                    }
                    burn.Prepare();
                    burn.Start();
                };
                model.OpticalDevicesProvider.CollectionChanged += devicesRead;

                Dispatcher.Run();
            }
            return exitCode;
        }
    }
}
