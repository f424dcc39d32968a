using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Media.Imaging;

namespace RalriNia.Controller.Utilities
{
    public class DrawingUtility
    {
        [SuppressUnmanagedCodeSecurity]
        internal class SafeNativeMethods
        {
            [DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            internal static extern IntPtr ExtractAssociatedIcon(HandleRef hInst, StringBuilder iconPath, ref int index);
        }

        /// <summary>
        /// Extreacts the associated icon of the executable file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public Icon ExtractAssociatedIcon(string filePath)
        {
            
            try
            {

                if (filePath == null)
                    throw new ArgumentNullException("filePath");

                Uri uri;
                try
                {
                    // Relative paths are not valid absolute URIs, so they fall through to
                    // GetFullPath and get a second try.
                    uri = new Uri(filePath);
                }
                catch (UriFormatException)
                {
                    filePath = Path.GetFullPath(filePath);
                    uri = new Uri(filePath);
                }

                if (uri.IsFile)
                {
                    if (!File.Exists(filePath))
                        throw new FileNotFoundException(filePath);

                    // The buffer starts with 260 characters of capacity for the native call, which
                    // writes into this buffer.
                    StringBuilder buf = new StringBuilder(260 /*MAX_PATH*/);
                    buf.Append(filePath);
                    int idx = 0;
                    // A null module handle is passed. On return, idx holds the icon index the
                    // shell chose.
                    IntPtr handle = SafeNativeMethods.ExtractAssociatedIcon(new HandleRef(null, IntPtr.Zero), buf, ref idx);
                    if (handle != IntPtr.Zero)
                        return Icon.FromHandle(handle);
                }
                // Non-file URIs, such as http, yield null and no icon.
                return null;

            } catch (Exception)
            {
                // Whatever the reason of icon extraction is null 
                // We return NULL and hence if icon==null then we return a default Icon 
                return null;
            }
                
        }

        /// <summary>
        /// Extract the associated icon from an executable file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Icon TryExtractAssociatedIcon(string path)
        {
            try
            {
                if (path != null)
                {
                    if (File.Exists(path))
                    {
                        // Extract icon
                        return ExtractAssociatedIcon(path);
                        
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Convert an icon object to a bitmap image.
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        public BitmapImage IconToBitmap(Icon icon)
        {
            try
            {
                // The PNG round-trip keeps the icon's transparency in the WPF image.
                using (Bitmap bitmap = icon.ToBitmap())
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = memoryStream;
                    // OnLoad is required because the stream is disposed when the using block ends.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad; // Ensure image is loaded into memory
                    bitmapImage.EndInit();
                    // Freezing lets the image be used from threads other than the one that created
                    // it.
                    bitmapImage.Freeze(); // Make it cross-thread compatible
                    return bitmapImage;
                }
                
            } 
            catch (Exception)
            {
                return null;
            }
            
        }

        public BitmapImage CreateBitmap(string pathToFile)
        {
            try
            {
                // pack URIs point to embedded resources, so they skip the file-exists check.
                if (!pathToFile.StartsWith("pack://application:,,,") && !File.Exists(pathToFile)) throw new FileNotFoundException("The file '" + pathToFile + "' does not exist.");
                // Try to create ICON
                try
                {
                    // Check if the associated file is an .ico file
                    if (Path.GetExtension(pathToFile).Equals(".ico", StringComparison.OrdinalIgnoreCase))
                    {
                        // .ico files go through Icon so that the icon frame is used. If that
                        // fails, the code falls back to a normal BitmapImage load below.
                        using (var icon = new Icon(pathToFile))
                        {
                            return this.IconToBitmap(icon);
                        }
                    }
                }
                catch (Exception)
                {
                    // do nothing
                }

                // Normal image path
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // If its an pack tpe, then no need to make it relative to the current working directory
                image.UriSource = new Uri(pathToFile, UriKind.RelativeOrAbsolute);
                // The image data is loaded at once, so the file is not held open after EndInit.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
