using Shared.Services;
using Shared.Extensions;
using RalveRio.Model;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

// Other versions, left out of the build (see README): the event data of AdbDeviceService and
// CheckStateHelper (= RalveRio GarbageUtility). Only PdfReportGenerator is built.
#if JALVOVAN_OTHER_VERSIONS
public class DeviceDataEventArgs2:EventArgs
{
    private readonly AdvancedSharpAdbClient.Models.DeviceData _deviceData;
    public AdvancedSharpAdbClient.Models.DeviceData DeviceData => _deviceData;
    public DeviceDataEventArgs2(AdvancedSharpAdbClient.Models.DeviceData deviceData)
    {
        _deviceData = deviceData;
    }
}
public class DeviceEventArgs:EventArgs
{
    private readonly DeviceViewModel _viewModel;
    public DeviceViewModel DeviceItem => _viewModel;
    public DeviceEventArgs(DeviceViewModel viewModel)
    {
       _viewModel = viewModel;
    }
}
public class CheckStateHelper
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsCheckedValue(bool? boolType)
    {
        // Returns true for true and for null (indeterminate); only an explicit false gives false.
        if(!boolType.GetValueOrDefault())
        {
            return !boolType.HasValue;
        }
        return true;
    }
    /// <summary>
    /// หาค่าแบบ BOOL จาก ค่าของแบบ NULLABLE
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsSameCheckedValue(bool? boolType)
    {
        // Same truth table as IsCheckedValue: true or null yields true, false yields false.
        if ((boolType.GetValueOrDefault() == !false & boolType.HasValue) || (!boolType.HasValue))
            return true;
        return false;
    }
    /// <summary>
    /// ใช้กับระบบเลือกแบบ CheckBox 
    /// เซทค่า setValue ให้ทุก node ลูกของ anyNodes แบบรีเคอร์ซีฟ
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetChildrenChecked(CheckableTreeNode anyNodes, bool? setValue)
    {
        if (anyNodes.GetChild != null)
        {
            if (anyNodes.GetChild.Count > 0)
            {
                foreach (CheckableTreeNode node in anyNodes.GetChild)
                {
                    node.IsChecked = setValue;
                    // Depth-first: a node's descendants are set before moving to its next sibling,
                    // so the whole subtree ends with the same value.
                    SetChildrenChecked(node, setValue);
                }
                // Called once per parent after its children change, and only when it has at least
                // one child.
                anyNodes.Add_parent();
            }
        }
    }
    /// <summary>
    /// ใช้กับระบบเลือกแบบ CheckBox 
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateParentChecked(CheckableTreeNode data1)
    {
        if (data1.Parent != null)
        {
            CheckableTreeNode parentMaster = data1.Parent;
            if (parentMaster != null)
            {

                List<bool?> objNull = new List<bool?>();
                if (parentMaster.GetChild != null)
                {
                    foreach (CheckableTreeNode slave in parentMaster.GetChild)
                    {
                        objNull.Add(slave.IsChecked);
                    }
                    // A null child does not count as checked here, so the parent is checked
                    // only when every child is checked;
                    // mixed values fall through to null.
                    if (objNull.All((data) => data.HasValue ? data.GetValueOrDefault() : false))
                    {
                        parentMaster.IsChecked = true;
                    }
                    else if (objNull.All((data) => data.HasValue ? (data.GetValueOrDefault() == !true & data.HasValue) : false))
                    {
                        parentMaster.IsChecked = false;
                    }
                    else
                    {
                        parentMaster.IsChecked = null;
                    }
                }
                parentMaster.Add_parent();
                // Recurses up to the root so every ancestor is recomputed after one leaf changes;
                // each level re-reads all siblings, so cost grows with depth times fan-out.
                UpdateParentChecked(parentMaster);

            }
        }
    }
    /// <summary>
    /// ใช้กับระบบเลือกแบบ CheckBox 
    /// ตรวจสอบ AppDisplay ว่ามี ObjectBox ตัวไหนที่ถูกเลือกหรือไม่ ด้วยวิธีใช้ LINQ Any
    /// </summary>
    public bool HasSelectedApps(AppGroup appDisplay)
    {
        return appDisplay.GarbageApps.Any((data) => data.IsMaster);
    }
    /// <summary>
    /// ใช้กับระบบเลือกแบบ CheckedBox
    /// ตรวจสอบ AppDisplay โดยกระบวนการนี้ จะหา marterFile ที่ IsChecked แล้ว Set false
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheckSelectedApps(AppGroup appDisplay)
    {
        foreach (GarbageApp ALL_SubNodes in appDisplay.GarbageApps)
        {
            if (ALL_SubNodes.IsMaster)
            {
                // The master node is cleared first, then its subtree, then ancestors are
                // recomputed from the new state; reversing the last two would leave ancestors
                // built from stale children.
                ALL_SubNodes.IsChecked = false;
                SetChildrenChecked(ALL_SubNodes, false);
                UpdateParentChecked(ALL_SubNodes);
            }
        }
    }
    /// <summary>
    /// เป็น Method เพื่อเคลียร์ ตัว appDisplay เพื่อทำการ GC.Collect 
    /// </summary>
    public void CollectMemory(AppGroup appDisplay)
    {
        // Only the local parameter is cleared; the caller's reference still keeps the group
        // reachable.
        appDisplay = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
#endif
public class PdfReportGenerator
{
    // PDFsharp 6 takes its fonts from Windows only when told so, before the first XFont.
    static PdfReportGenerator() => GlobalFontSettings.UseWindowsFontsUnderWindows = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveReportAs(JDevice device)
    {
        try
        {
            using (SaveFileDialog saveFile = new SaveFileDialog())
            {
                saveFile.Filter = "PDF Files (*.pdf)|*.pdf";
                saveFile.Title = LocService.GetString("Share_Text1008");
                // Falls back to a fixed name when the device or its info is null so the dialog
                // always has a default file name.
                saveFile.FileName = $"MobileCleanerReport_{device?.DeviceInfo?.Model ?? "No Model"}.pdf";
                if(saveFile.ShowDialog() == DialogResult.OK)
                {
                    GenerateProfessionalPdfReport(saveFile.FileName, device);
                    // Opens the saved file with its associated viewer; a failure here is logged
                    // like a generation error even though the file was already written.
                    System.Diagnostics.Process.Start(saveFile.FileName);
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "WPC_UI_Report");
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GenerateProfessionalPdfReport(string filePath, JDevice device)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            throw new ArgumentException("ใส่ Path Ng");

        if (device == null)
            throw new ArgumentNullException(nameof(device));

        string directory = Path.GetDirectoryName(filePath);
        // Directory.Exists returns false for a null or empty directory, and CreateDirectory then
        // throws; the exception is caught in SaveReportAs.
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        PdfDocument document = new PdfDocument();
        document.Info.Title = LocService.GetString("Title_Report_UI_NAME") + " - " + device.DeviceName;

        PdfPage page = document.AddPage();
        XGraphics gfx = XGraphics.FromPdfPage(page);

        double pageWidth = page.Width;
        double pageHeight = page.Height;

        XSolidBrush backgroundBrush = new XSolidBrush(XColor.FromArgb(245, 247, 250));
        gfx.DrawRectangle(backgroundBrush, 0, 0, pageWidth, pageHeight);

        XFont titleFont = new XFont("Arial", 26, XFontStyleEx.Bold);
        XFont labelFont = new XFont("Arial", 10.5, XFontStyleEx.Regular);
        XFont footerFont = new XFont("Arial", 9, XFontStyleEx.Bold);

        XPen linePen = new XPen(XColor.FromArgb(205, 210, 205), 1);
        XSolidBrush textBrush = XBrushes.Black;
        XSolidBrush valueBrush = new XSolidBrush(XColor.FromArgb(35, 35, 35));
        XSolidBrush footerBrush = new XSolidBrush(XColor.FromArgb(110, 110, 110));

        double y = 40;
        XSize footerSize = gfx.MeasureString(LocService.GetString("Share_Text1030"), footerFont);

        // The footer is right-aligned 40 points from the right edge at a fixed y near the bottom
        // of a default-size page.
        gfx.DrawString(LocService.GetString("Share_Text1030"), footerFont,footerBrush,new XPoint(pageWidth - 40 - footerSize.Width,817));

        // ----------------------------------------------------
        // Title
        // ----------------------------------------------------
        gfx.DrawString(device.DeviceName ?? LocService.GetString("Device_Product_Info_0"), titleFont,textBrush,new XRect(40, y, pageWidth - 80, 50),XStringFormats.TopLeft);

        y += 42;

        // ----------------------------------------------------
        // Device Information
        // ----------------------------------------------------
        foreach (ShowDeviceInfoProperty item in device.DeviceInfo.ShowDeviceInfoProperties)
        {
            gfx.DrawString(item.Name,labelFont,textBrush,40,y);
            // A null value is replaced by this literal text, not by a localised string.
            string safeItemValue = item.Value ?? "Dev_Name_ViewNull_1";
            XSize itemValueSize = gfx.MeasureString(safeItemValue,labelFont);
            double itemValueX = pageWidth - 40 - itemValueSize.Width;
            gfx.DrawString(safeItemValue,labelFont,valueBrush,itemValueX,y
                );
            // Each row advances 10.5 to the separator line and 18 more to the next row, 28.5 per
            // item; there is no page break, so long lists run past the page bottom.
            y += 10.5;

            gfx.DrawLine(linePen,40,y,pageWidth - 40,y);

            y += 18;
        }
        // ----------------------------------------------------
        // Storage
        // ----------------------------------------------------
        if (device.DeviceInfo?.DeviceInfoStorage?.Total > 0)
        {
            y += 30;

            string storageTitle = LocService.GetString("Device_Name_3");
            string storageValue = $"{SharedFileUtility.FormatFileSize(device.DeviceInfo.DeviceInfoStorage.Used)} / {SharedFileUtility.FormatFileSize(device.DeviceInfo.DeviceInfoStorage.Total)}";

            XSize storageValueSize = gfx.MeasureString(storageValue, labelFont);

            gfx.DrawString(storageTitle,labelFont,textBrush,new XPoint(40, y));
            gfx.DrawString(storageValue,labelFont,valueBrush,new XPoint(pageWidth - 40 - storageValueSize.Width, y));
            y += 35;
            // Clamped to 0–100 so the used bar never goes negative or wider than the background;
            // for example 150 becomes 100.
            double safeUsedPercent = Math.Min(100,Math.Max(0,device.DeviceInfo.DeviceInfoStorage.UsedInPercent));
            double graphWidth = pageWidth - 80;
            // On a 595-point-wide page the bar is 515 wide, so 40 percent used draws 206 points.
            double graphUsed = graphWidth * (safeUsedPercent / 100.0);

            double barHeight = 12;
            double barRadius = 12;

            XRect backgroundRect = new XRect(40,y,graphWidth,barHeight);
            XRect usageRect = new XRect(40,y,graphUsed,barHeight);

            gfx.DrawRoundedRectangle(new XPen(XColor.FromArgb(220, 225, 225),0.8),new XSolidBrush(XColor.FromArgb(220, 225, 235)),
                backgroundRect,
                new XSize(barRadius, barRadius));
            // A used width of 5 or less is not drawn, since a rounded rectangle with a 12-point
            // radius would render badly that narrow.
            if(graphUsed > 5)
            {
                gfx.DrawRoundedRectangle(new XPen(XColor.FromArgb(35, 122, 255),1),new XSolidBrush(XColor.FromArgb(35, 122, 255)),usageRect,
                    new XSize(barRadius, barRadius)
                    );
            }
        }
        // Save writes the whole document at once; an existing file at the path is replaced.
        document.Save(filePath);
        document.Close();
    }
}
