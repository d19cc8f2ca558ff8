/*
 * Command-line driver for the module's service and app settings; the first argument picks one
 * command. Each handled command returns 0, and anything else, including a command without its
 * required file arguments, prints the usage line and returns 1.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Linq;
using ImageProcessorModule;
using Mars.Common.Processing;
using Mars.Common.Profiles;

namespace Host
{
    /// <summary>
    /// Does the host application's part: calls the module's service and profile settings.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            var service = new ObjectImageProcessorService();
            var settings = new IMPModuleAppSettings();
            Console.WriteLine(service.Name + ": " + service);
            // The when guards send detect without an image, or process without both input and
            // output paths, to the default branch.
            switch (args.FirstOrDefault())
            {
                case "detect" when args.Length > 1:
                    var detection = service.DetectFace(new Bitmap(args[1]));
                    Console.WriteLine("State: {0}\nFace: {1}\nCrop: {2}\nNotFit: {3}", detection.State, detection.Face, detection.Crop, detection.NotFit);
                    return 0;
                case "process" when args.Length > 2:
                    // manual and locked are searched for among all arguments, so they may follow
                    // OUTPUT in either order; without manual the mode is Auto.
                    var mode = args.Contains("manual") ? ImageProcessorMode.Manual : ImageProcessorMode.Auto;
                    var image = service.ProcessImage(new Bitmap(args[1]), args[1], mode, args.Contains("locked")).Image;
                    // Image is null when the result marks a cancel, as when a manual window is
                    // closed without OK, so nothing is written then.
                    image?.Save(args[2]);
                    // The tag count shows how many property items the returned bitmap carries.
                    Console.WriteLine(image == null ? "cancelled" : $"{args[2]}: {image.Width}x{image.Height}, {image.PropertyItems.Length} tags");
                    return 0;
                case "configure":
                    service.Configure();
                    return 0;
                case "reset":
                    service.ResetSettings();
                    settings.ModuleSettings.Save();
                    foreach (SettingsProperty property in settings.ModuleSettings.Properties)
                        Console.WriteLine("  {0}={1}", property.Name, settings.ModuleSettings[property.Name]);
                    return 0;
                case "profile" when args.Length > 1:
                    foreach (SettingsType type in Enum.GetValues(typeof(SettingsType)))
                        Console.WriteLine(type + ": " + string.Join(", ", settings.GetConfigSettings(type).Select(_ => _ + "=" + settings.ModuleSettings[_])));
                    // Subscribed before the callback so that a ProfileChanged it raises is
                    // printed; the handler stays on the static event until the process ends.
                    IMPModuleAppSettings.ProfileChanged += (s, e) => Console.WriteLine("ProfileChanged: " + e.Data);
                    settings.ProfileChangedCallback(args[1]);
                    return 0;
                default:
                    Console.WriteLine("usage: Host detect IMAGE | process IMAGE OUTPUT [manual] [locked] | configure | reset | profile NAME");
                    return 1;
            }
        }
    }
}
