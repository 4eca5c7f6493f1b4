// Stand-in for sharpPDF (Unity port): the members PrintScreen uses, writing a real PDF through PDFsharp with the Debian DejaVu Sans fonts for Helvetica.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using sharpPDF.Enumerators;
using UnityEngine;

namespace sharpPDF.Enumerators
{
    // The values are the XFontStyleEx of each Helvetica face.
    public enum predefinedFont
    {
        csHelvetica = 0,
        csHelveticaBold = 1,
        csHelvetivaBoldOblique = 3
    }

    // The values are the RGB of each colour.
    public enum predefinedColor
    {
        csBlack = 0x000000,
        csWhite = 0xFFFFFF
    }

    public enum predefinedAlignment
    {
        csLeft,
        csRight
    }
}

namespace sharpPDF
{
    /// <summary>
    /// sharpPDF measures from the bottom-left corner of the page, PDFsharp from the top-left: every
    /// element is drawn at height - y. Text y is the baseline, image y its bottom edge, table y its top.
    /// </summary>
    public class pdfDocument
    {
        private readonly string _title;
        private readonly string _author;
        private readonly List<pdfPage> _pages = new List<pdfPage>();

        static pdfDocument()
        {
            GlobalFontSettings.FontResolver = new DejaVuFontResolver();
        }

        public pdfDocument(string title, string author, bool openBookmark)
        {
            _title = title;
            _author = author;
        }

        public pdfPage addPage(int height, int width)
        {
            pdfPage page = new pdfPage(height, width);
            _pages.Add(page);
            return page;
        }

        public void createPDF(string path)
        {
            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = _title;
                document.Info.Author = _author;
                foreach (pdfPage page in _pages)
                {
                    PdfPage pdfPage = document.AddPage();
                    pdfPage.Width = XUnit.FromPoint(page.width);
                    pdfPage.Height = XUnit.FromPoint(page.height);
                    using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                    {
                        foreach (Action<XGraphics> draw in page.elements)
                        {
                            draw(gfx);
                        }
                    }
                }
                document.Save(path);
            }
        }
    }

    public class pdfPage
    {
        internal readonly int height;
        internal readonly int width;
        internal readonly List<Action<XGraphics>> elements = new List<Action<XGraphics>>();

        internal pdfPage(int height, int width)
        {
            this.height = height;
            this.width = width;
        }

        public void addText(string text, int x, int y, predefinedFont font, int size, pdfColor color)
        {
            elements.Add(gfx => gfx.DrawString(text, Font(font, size), new XSolidBrush(color.color), x, height - y, XStringFormats.BaseLineLeft));
        }

        /// <summary>Loads the image through WWW and places it at its own pixel size.</summary>
        public IEnumerator newAddImage(string url, int x, int y)
        {
            WWW www = new WWW(url);
            yield return www;
            byte[] bytes = www.bytes;
            elements.Add(gfx =>
            {
                XImage image = XImage.FromStream(new MemoryStream(bytes));
                gfx.DrawImage(image, x, height - y - image.PixelHeight, image.PixelWidth, image.PixelHeight);
            });
        }

        public void addTable(pdfTable table, int x, int y)
        {
            elements.Add(gfx =>
            {
                double top = height - y;
                top = DrawRow(gfx, table, table.tableHeader, table.tableHeaderStyle, x, top);
                foreach (pdfTableRow row in table.rows)
                {
                    top = DrawRow(gfx, table, row, table.rowStyle, x, top);
                }
            });
        }

        // Draws one row of cells from the top edge given; returns the top of the next row.
        private static double DrawRow(XGraphics gfx, pdfTable table, pdfTableRow row, pdfTableRowStyle style, double left, double top)
        {
            XFont font = Font(style.font, style.fontSize);
            double rowHeight = style.fontSize + 2 * table.cellpadding;
            XPen border = new XPen(table.borderColor.color, table.borderSize);
            foreach (pdfTableColumn cell in row)
            {
                XRect box = new XRect(left, top, cell.columnWidth, rowHeight);
                gfx.DrawRectangle(border, new XSolidBrush(style.backColor.color), box);
                box.Inflate(-table.cellpadding, 0);
                gfx.DrawString(cell.columnValue, font, new XSolidBrush(style.foreColor.color), box,
                    cell.columnAlign == predefinedAlignment.csRight ? XStringFormats.CenterRight : XStringFormats.CenterLeft);
                left += cell.columnWidth;
            }
            return top + rowHeight;
        }

        private static XFont Font(predefinedFont font, int size)
        {
            return new XFont("Helvetica", size, (XFontStyleEx)font);
        }
    }

    public class pdfColor
    {
        internal readonly XColor color;

        /// <summary>From "rrggbb".</summary>
        public pdfColor(string hex)
        {
            color = XColor.FromArgb(0xFF << 24 | int.Parse(hex, NumberStyles.HexNumber));
        }

        public pdfColor(predefinedColor predefined) : this(((int)predefined).ToString("X6"))
        {
        }
    }

    public class pdfTable
    {
        public int borderSize;
        public pdfColor borderColor;
        public pdfTableRow tableHeader = new pdfTableRow();
        public pdfTableRowStyle tableHeaderStyle;
        public pdfTableRowStyle rowStyle;
        public int cellpadding;
        internal readonly List<pdfTableRow> rows = new List<pdfTableRow>();

        /// <summary>A row with one empty cell per header column, of the same width and alignment.</summary>
        public pdfTableRow createRow()
        {
            pdfTableRow row = new pdfTableRow();
            foreach (pdfTableColumn column in tableHeader)
            {
                row.addColumn(new pdfTableColumn(string.Empty, column.columnAlign, column.columnWidth));
            }
            return row;
        }

        public void addRow(pdfTableRow row)
        {
            rows.Add(row);
        }
    }

    /// <summary>The header or a row of a table: its cells, left to right.</summary>
    public class pdfTableRow : List<pdfTableColumn>
    {
        public void addColumn(pdfTableColumn column)
        {
            Add(column);
        }
    }

    /// <summary>A header column, or a cell of a row.</summary>
    public class pdfTableColumn
    {
        public string columnValue;
        public predefinedAlignment columnAlign;
        internal readonly int columnWidth;

        public pdfTableColumn(string value, predefinedAlignment align, int width)
        {
            columnValue = value;
            columnAlign = align;
            columnWidth = width;
        }
    }

    public class pdfTableRowStyle
    {
        internal readonly predefinedFont font;
        internal readonly int fontSize;
        internal readonly pdfColor foreColor;
        internal readonly pdfColor backColor;

        public pdfTableRowStyle(predefinedFont font, int fontSize, pdfColor foreColor, pdfColor backColor)
        {
            this.font = font;
            this.fontSize = fontSize;
            this.foreColor = foreColor;
            this.backColor = backColor;
        }
    }

    // Every font name (the Helvetica faces) resolves to DejaVu Sans of the same weight and slant.
    internal class DejaVuFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string style = (isBold ? "Bold" : "") + (isItalic ? "Oblique" : "");
            return new FontResolverInfo(style == "" ? "DejaVuSans" : "DejaVuSans-" + style);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
        }
    }
}
