/*
 * Exports one device's details as a single-page PDF. RunExport asks the user for a save path
 * through a dialog, passes that path and the device to CreateDeviceInfoPdf, then opens Explorer
 * with the new file selected. Any exception along the way is logged rather than thrown.
 * CreateDeviceInfoPdf draws top-down on one page using a running vertical position: the app name
 * at top right, then the device name as a header, then one row per listed property, and, when
 * total storage is above zero, a storage line with a rounded usage bar.
 */
using RalveRio.Model;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Shared.Services;
using Shared.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace RalveRio.Controller.Export
{
    /// <summary>
    /// Handles exporting device information to a PDF file.
    /// </summary>
    public class ExportDeviceInfoToPdf
    {
        /// <summary>
        /// Executes the export of device information to a PDF file, allowing the user to specify the save location.
        /// </summary>
        /// <param name="device">The device whose information will be exported.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RunExport(JDevice device)
        {
            // Exceptions from the dialog, from drawing or saving the PDF, and from starting
            // Explorer are all caught here.
            try
            {
                using (SaveFileDialog sfd = new SaveFileDialog())
                {
                    sfd.Filter = "PDF|*.pdf";
                    sfd.Title = LocService.GetString("ExportDeviceInfoToPDFTitle");
                    // The suggested name uses the device model, or "-" when the device or its info
                    // is null.
                    sfd.FileName = "DeviceInfo_" + (device?.DeviceInfo?.Model ?? "-") + ".pdf";
                    if (sfd.ShowDialog() == DialogResult.OK)
                    {
                        string path = sfd.FileName;
                        CreateDeviceInfoPdf(path, device);
                        // Explorer's /select switch opens the containing folder with the saved
                        // file highlighted.
                        _ = Process.Start("explorer.exe", $"/select, \"{path}\"");
                    }
                }
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, "Error in RunExport");
            }
        }

        /// <summary>
        /// Creates a PDF file containing the device's information at the specified path.
        /// </summary>
        /// <param name="path">The file path where the PDF will be saved.</param>
        /// <param name="device">The device whose information will be written to the PDF.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateDeviceInfoPdf(string path, JDevice device)
        {
            // These checks throw, and RunExport catches and logs the exception, so a bad call
            // produces no file and no dialog error.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Path cannot be null or empty");
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // Creates the target folder if it is missing, so saving does not fail on a path that
            // does not exist yet.
            string? directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
            {
                _ = Directory.CreateDirectory(directory);
            }

            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = LocService.GetString("pdf-DeviceInfo") + " - " + device.DeviceName;
                PdfPage page = document.AddPage();

                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                {
                    double pageWidth = (double)page.Width;
                    double pageHeight = (double)page.Height;

                    XSolidBrush headerBrush = new XSolidBrush(XColor.FromArgb(255, 240, 240, 240));
                    // The whole page is filled with light gray first, so everything drawn
                    // afterwards sits on top of it.
                    gfx.DrawRectangle(headerBrush, 0, 0, pageWidth, pageHeight);

                    XFont headerFont = new XFont("Arial", 18, XFontStyleEx.Bold);
                    XFont titleFont = new XFont("Segoe UI", 12, XFontStyleEx.Bold);
                    XFont regularFont = new XFont("Segoe UI", 10, XFontStyleEx.Regular);
                    XPen separatorPen = new XPen(XColor.FromArgb(255, 210, 210, 210), 0.8);
                    XSolidBrush textBrush = new XSolidBrush(XColor.FromArgb(255, 80, 80, 80));
                    XSolidBrush valueBrush = new XSolidBrush(XColor.FromArgb(255, 30, 30, 30));
                    double margin = 40;
                    double yPosition = margin;

                    string? appText = LocService.GetString("App-Name5");
                    XSize appSize = gfx.MeasureString(appText, titleFont);
                    // Right-aligned: x is the page width minus the margin minus the measured text
                    // width, and the baseline is at margin/2 = 20.
                    gfx.DrawString(appText, titleFont, valueBrush, new XPoint(pageWidth - margin - appSize.Width, margin / 2));

                    gfx.DrawString(device.DeviceName ?? LocService.GetString(""), headerFont, XBrushes.Black, new XRect(margin, yPosition, pageWidth - margin * 2, 30), XStringFormats.TopLeft);
                    yPosition += 40;

                    // Each row puts the name at the left margin and the value right-aligned, using
                    // the same width measurement as the app title. Starting at y = 80, the text
                    // baseline is at 80, the separator is at 90, and the next row starts at 105.
                    foreach (ShowDeviceInfoProperty item in device.DeviceInfo.ShowDeviceInfoProperties)
                    {
                        gfx.DrawString(item.Name, regularFont, XBrushes.Black, margin, yPosition);
                        // A null value prints as "-", so a row is never left blank.
                        string value = item.Value ?? "-";
                        XSize size = gfx.MeasureString(value, regularFont);
                        double valueXPosition = pageWidth - margin - size.Width;
                        gfx.DrawString(value, regularFont, textBrush, valueXPosition, yPosition);
                        yPosition += regularFont.Size;

                        gfx.DrawLine(separatorPen, margin, yPosition, pageWidth - margin, yPosition);
                        yPosition += 15;
                    }

                    // The block is skipped when storage info is missing or its total is zero,
                    // which avoids a 0 / 0 line.
                    if (device.DeviceInfo?.DeviceInfoStorage?.Total > 0)
                    {
                        yPosition += 20;
                        string storageLabel = LocService.GetString("Storage");
                        string storageValue = SharedFileUtility.FormatFileSize(device.DeviceInfo.DeviceInfoStorage.Used) + " / " + SharedFileUtility.FormatFileSize(device.DeviceInfo.DeviceInfoStorage.Total);

                        XSize storageSize = gfx.MeasureString(storageValue, regularFont);
                        gfx.DrawString(storageLabel, regularFont, XBrushes.Black, new XPoint(margin, yPosition));
                        gfx.DrawString(storageValue, regularFont, textBrush, new XPoint(pageWidth - margin - storageSize.Width, yPosition));
                        yPosition += 20;

                        // The percentage is clamped to 0..100 so the filled part never runs past
                        // the bar or gets a negative width. For example, 130 becomes 100 and -5
                        // becomes 0.
                        double usedPercentage = Math.Min(100, Math.Max(0, device.DeviceInfo.DeviceInfoStorage.UsedInPercent));
                        double barWidth = pageWidth - margin * 2;
                        double usedWidth = barWidth * (usedPercentage / 100);
                        double barHeight = 16;
                        double borderRadius = 8;

                        XRect backgroundRect = new XRect(margin, yPosition, barWidth, barHeight);
                        XRect usedRect = new XRect(margin, yPosition, usedWidth, barHeight);

                        XPen borderPen = new XPen(XColor.FromArgb(255, 200, 230, 200), 1.2);
                        XSolidBrush backgroundBrush = new XSolidBrush(XColor.FromArgb(255, 230, 230, 230));
                        XPen usedBorderPen = new XPen(XColor.FromArgb(255, 170, 200, 150), 0.8);
                        XSolidBrush usedFillBrush = new XSolidBrush(XColor.FromArgb(255, 100, 180, 120));

                        gfx.DrawRoundedRectangle(borderPen, backgroundBrush, backgroundRect, new XSize(borderRadius, borderRadius));

                        // The filled part is only drawn when it is wider than 7 points. With a
                        // 500-point bar, 1% gives 5 points and is not drawn, while 2% gives 10
                        // points and is.
                        if (usedWidth > 7)
                        {
                            gfx.DrawRoundedRectangle(usedBorderPen, usedFillBrush, usedRect, new XSize(borderRadius, borderRadius));
                        }
                    }

                    // Saving happens only after all drawing is finished and while both the
                    // graphics and the document are still open.
                    document.Save(path);
                }
            }
        }
    }
}
