// Stand-in for Spire.XLS (not served here): one sheet of an .xlsx, its cells over the used
// range, its merged cells, and values written back into the sheet's XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Spire.Xls
{
    public class Worksheet
    {
        internal static readonly XNamespace MainNs = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        private XDocument mDocument;
        private Dictionary<string, string> mValues = new Dictionary<string, string>();
        private List<int[]> mMerges = new List<int[]>();
        private CellRange[] mRows;
        private CellRange[] mColumns;

        internal Worksheet(XDocument document, List<string> sharedStrings)
        {
            int firstRow = int.MaxValue, firstCol = int.MaxValue, lastRow = 0, lastCol = 0;

            mDocument = document;
            foreach (XElement cell in document.Descendants(MainNs + "c"))
            {
                string type = (string)cell.Attribute("t");
                string value = (string)cell.Element(MainNs + "v") ?? "";

                if (type == "s" && value != "")
                {
                    value = sharedStrings[int.Parse(value)];
                }
                else if (type == "inlineStr")
                {
                    value = Text(cell.Element(MainNs + "is"));
                }
                mValues[(string)cell.Attribute("r")] = value;
            }
            foreach (XElement merge in document.Descendants(MainNs + "mergeCell"))
            {
                string[] refs = ((string)merge.Attribute("ref")).Split(':');
                int[] first = ParseName(refs[0]);
                int[] last = ParseName(refs[refs.Length - 1]);
                mMerges.Add(new int[] { first[0], first[1], last[0], last[1] });
            }

            foreach (int[] pos in mValues.Keys.Select(ParseName).Concat(mMerges.SelectMany(m => new[] { new[] { m[0], m[1] }, new[] { m[2], m[3] } })))
            {
                firstRow = Math.Min(firstRow, pos[0]);
                firstCol = Math.Min(firstCol, pos[1]);
                lastRow = Math.Max(lastRow, pos[0]);
                lastCol = Math.Max(lastCol, pos[1]);
            }
            mRows = new CellRange[Math.Max(0, lastRow - firstRow + 1)];
            mColumns = new CellRange[Math.Max(0, lastCol - firstCol + 1)];
            for (int r = 0; r < mRows.Length; r++)
            {
                mRows[r] = new CellRange(this, firstRow + r, firstCol, firstRow + r, lastCol);
            }
            for (int c = 0; c < mColumns.Length; c++)
            {
                mColumns[c] = new CellRange(this, firstRow, firstCol + c, lastRow, firstCol + c);
            }
        }

        /// <summary>
        /// Every row of the used range, each over all its columns.
        /// </summary>
        public CellRange[] Rows
        {
            get { return mRows; }
        }

        /// <summary>
        /// Every column of the used range, each over all its rows.
        /// </summary>
        public CellRange[] Columns
        {
            get { return mColumns; }
        }

        internal XDocument Document
        {
            get { return mDocument; }
        }

        internal string GetValue(int row, int col)
        {
            string value;
            return mValues.TryGetValue(CellName(row, col), out value) ? value : "";
        }

        /// <summary>
        /// Makes the cell an inline string, keeping its style; a missing row or cell is added in
        /// its place.
        /// </summary>
        internal void SetValue(int row, int col, string value)
        {
            string name = CellName(row, col);
            XElement sheetData = mDocument.Root.Element(MainNs + "sheetData");
            XElement rowElem = InsertOrdered(sheetData, MainNs + "row", row.ToString(), e => (int)e.Attribute("r") - row);
            XElement cell = InsertOrdered(rowElem, MainNs + "c", name, e => ParseName((string)e.Attribute("r"))[1] - col);

            cell.SetAttributeValue("t", "inlineStr");
            cell.Elements().Where(e => e.Name != MainNs + "extLst").Remove();
            cell.AddFirst(new XElement(MainNs + "is", new XElement(MainNs + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), value)));
            mValues[name] = value;
        }

        /// <summary>
        /// The merged range that holds the cell, or null.
        /// </summary>
        internal CellRange GetMergeArea(int row, int col)
        {
            foreach (int[] m in mMerges)
            {
                if (row >= m[0] && row <= m[2] && col >= m[1] && col <= m[3])
                {
                    return new CellRange(this, m[0], m[1], m[2], m[3]);
                }
            }
            return null;
        }

        /// <summary>
        /// The text of a shared or inline string: its own t element, or its runs' t elements.
        /// </summary>
        internal static string Text(XElement item)
        {
            return string.Concat(item.Elements(MainNs + "t").Concat(item.Elements(MainNs + "r").Elements(MainNs + "t")).Select(t => t.Value));
        }

        /// <summary>
        /// The child whose r attribute is r, or a new one placed before the first child that
        /// compare finds after it.
        /// </summary>
        private static XElement InsertOrdered(XElement parent, XName name, string r, Func<XElement, int> compare)
        {
            XElement next = null;

            foreach (XElement child in parent.Elements(name))
            {
                int order = compare(child);
                if (order == 0)
                {
                    return child;
                }
                if (order > 0)
                {
                    next = child;
                    break;
                }
            }
            XElement added = new XElement(name, new XAttribute("r", r));
            if (next != null)
            {
                next.AddBeforeSelf(added);
            }
            else
            {
                parent.Add(added);
            }
            return added;
        }

        /// <summary>
        /// "B12" -> { 12, 2 }.
        /// </summary>
        private static int[] ParseName(string name)
        {
            int col = 0, i = 0;

            for (; i < name.Length && char.IsLetter(name[i]); i++)
            {
                col = col * 26 + char.ToUpperInvariant(name[i]) - 'A' + 1;
            }
            return new int[] { int.Parse(name.Substring(i)), col };
        }

        /// <summary>
        /// (12, 2) -> "B12".
        /// </summary>
        private static string CellName(int row, int col)
        {
            string letters = "";

            for (; col > 0; col = (col - 1) / 26)
            {
                letters = (char)('A' + (col - 1) % 26) + letters;
            }
            return letters + row;
        }
    }
}
