/*
 * Prints a shift-handover summary on the default Windows printer as one page: a title line
 * followed by label/value rows. Off Windows, the printer name reads as null and printing throws.
 * Fonts fall back through a fixed list so that CJK text can still be drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.Versioning;

namespace CarParking.FeeClient.Services;

[SupportedOSPlatform("windows")]
public static class WorkInfoPrinter
{
    /// <summary>
    /// Null off Windows, or when building the default PrinterSettings throws for any reason;
    /// otherwise it is the name of the default printer.
    /// </summary>
    public static string? DefaultPrinterName
    {
        get
        {
            if (!OperatingSystem.IsWindows())
                return null;
            try
            {
                return new PrinterSettings().PrinterName;
            }
            catch
            {
                return null;
            }
        }
    }

    public static void Print(Models.WorkInfoDto work, string documentTitle, IReadOnlyList<(string Label, string Value)> rows)
    {
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException("当前系统不支持直接打印");

        ArgumentNullException.ThrowIfNull(work);
        ArgumentNullException.ThrowIfNull(rows);

        using var doc = new PrintDocument();
        // A blank or whitespace title falls back to a fixed default name, which the page handler
        // then draws as the heading.
        doc.DocumentName = string.IsNullOrWhiteSpace(documentTitle) ? "交接班" : documentTitle;
        doc.PrintPage += (_, e) =>
        {
            if (e.Graphics == null)
                return;
            // Layout starts at the top-left margin: the heading takes 39.2 units, then each row
            // takes 28, with values indented 140 units from their labels.
            float x = e.MarginBounds.Left;
            float y = e.MarginBounds.Top;
            using var titleFont = CreateFont(14, FontStyle.Bold);
            using var bodyFont = CreateFont(11, FontStyle.Regular);
            using var brush = new SolidBrush(Color.Black);

            e.Graphics.DrawString(doc.DocumentName, titleFont, brush, x, y);
            y += 39.2f;

            foreach (var (label, value) in rows)
            {
                e.Graphics.DrawString(label, bodyFont, brush, x, y);
                e.Graphics.DrawString(value ?? "", bodyFont, brush, x + 140, y);
                y += 28f;
            }

            // Everything goes on one page; rows that run past the bottom margin do not continue on
            // another sheet.
            e.HasMorePages = false;
        };
        doc.Print();
    }

    /// <summary>
    /// Each candidate name is tried in order, and any exception moves on to the next; the generic
    /// sans-serif family is the final fallback.
    /// </summary>
    private static Font CreateFont(float size, FontStyle style)
    {
        foreach (var name in new[] { "Microsoft YaHei", "微软雅黑", "SimSun", "宋体", "Segoe UI" })
        {
            try
            {
                return new Font(name, size, style, GraphicsUnit.Point);
            }
            catch
            {
                // try next font
            }
        }

        return new Font(FontFamily.GenericSansSerif, size, style, GraphicsUnit.Point);
    }
}
