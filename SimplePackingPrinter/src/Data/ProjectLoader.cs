/*
 * Loads the packing project from a fixed XML path and writes each label's embedded base64 image to
 * disk as a PNG file. The static constructor resolves the native imgInstallImage function once per
 * process through dlopen and dlsym. LoadProject then recreates the images directory and writes
 * each image file. It passes each file path to that native function if it was found, and stores
 * the path back on the label item. Progress is reported from 0 up to, but never reaching, 100.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Common;
using Common.Label;

namespace SimplePackingPrinter.Data
{
    public static class ProjectLoader
    {
        /// <summary>
        /// Passed to dlopen so that all symbols are resolved when the library loads, not lazily.
        /// </summary>
        private const int RTLD_NOW = 2;

        [DllImport("/lib/libdl-2.10.1.so")]
        private static extern IntPtr dlopen(string filename, int flags);

        [DllImport("/lib/libdl-2.10.1.so")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// Stays null if the library or the symbol was not found, and LoadProject then skips
        /// installation through the ?.Invoke call.
        /// </summary>
        private static readonly imgInstallImageDelegate InstallImage;

        /// <summary>
        /// Runs once per process; a load failure is only logged, not thrown. The library stays
        /// loaded, since InstallImage calls into it.
        /// </summary>
        static ProjectLoader()
        {
            var libHandle = dlopen("/system/usr/lib/libimage.so.0.0.0", RTLD_NOW);
            if (libHandle != IntPtr.Zero)
            {
                JalteTo.Logs.Logger.Trace("libimage.so loaded");

                var funcAddress = dlsym(libHandle, "imgInstallImage");
                if (funcAddress != IntPtr.Zero)
                {
                    InstallImage = (imgInstallImageDelegate)Marshal
                        .GetDelegateForFunctionPointer(funcAddress, typeof(imgInstallImageDelegate));

                    JalteTo.Logs.Logger.Trace("imgInstallImage initialized");
                }
                else
                {
                    JalteTo.Logs.Logger.Error("Can't find imgInstallImage in libimage.so");
                }
            }
            else
            {
                JalteTo.Logs.Logger.Error("Can't load libimage.so");
            }
        }

        public static Project LoadProject(Action<int, string> progressCallback)
        {
            progressCallback(0, "Загрузка проекта...");

            var project = new Project();
            project.Load(@"/home/user/.sp/project.xml");
            
            progressCallback(50, "Загрузка проекта...");
            // Deleting and recreating the directory clears images from an earlier load, so old
            // files never mix with the new numbering.
            if (Directory.Exists(@"/home/user/.sp/images"))
            {
                Directory.Delete(@"/home/user/.sp/images", true);
            }
            Directory.CreateDirectory(@"/home/user/.sp/images");
            var index = 0;

            var imageLabelItems = project.Labels
                .SelectMany(x => x.Items.OfType<ImageLabelItem>())
                .ToArray();

            if (imageLabelItems.Length > 0)
            {
                // Integer division: with 3 images delta is 16, giving progress 50, 66 and 82. With
                // more than 50 images delta is 0, so progress stays at 50.
                var delta = 50 / imageLabelItems.Length;

                foreach (var item in imageLabelItems)
                {
                    progressCallback(50 + index * delta, "Обработка изображений...");

                    // The pre-increment makes names 1-based: the first item becomes img1.png,
                    // while its progress report used index 0.
                    var fileName = Path.Combine(@"/home/user/.sp/images",
                        string.Format("img{0}.png", ++index));

                    // The using block closes the file before its path is handed to InstallImage.
                    using (var fs = File.Create(fileName))
                    {
                        var data = Convert.FromBase64String(item.ImageBase64);

                        fs.Write(data, 0, data.Length);
                    }

                    // The native function's Int32 return value is ignored.
                    InstallImage?.Invoke(fileName);

                    item.ImageFileName = fileName;
                }
            }

            return project;
        }

        private delegate Int32 imgInstallImageDelegate(string filePath);
    }
}
