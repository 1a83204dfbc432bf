// Stand-in for Spire.XLS (not served here), with only the members DeviceTest's Template2 calls:
// an .xlsx is a zip of XML parts; the first sheet's cells and merged cells are read, values set
// are written into their cells, and every other part of the file is saved as it was.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Spire.Xls
{
    public class Workbook
    {
        private static readonly XNamespace RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private static readonly XNamespace PackageRelNs = "http://schemas.openxmlformats.org/package/2006/relationships";

        private byte[] mFileData;
        private string mSheetPart;
        private List<Worksheet> mWorksheets = new List<Worksheet>();

        public List<Worksheet> Worksheets
        {
            get { return mWorksheets; }
        }

        public void LoadFromFile(string fileName)
        {
            mFileData = File.ReadAllBytes(fileName);
            using (ZipArchive zip = new ZipArchive(new MemoryStream(mFileData), ZipArchiveMode.Read))
            {
                XDocument workbook = ReadPart(zip, "xl/workbook.xml");
                XElement[] rels = ReadPart(zip, "xl/_rels/workbook.xml.rels").Root.Elements(PackageRelNs + "Relationship").ToArray();
                string sheetId = (string)workbook.Descendants(Worksheet.MainNs + "sheet").First().Attribute(RelNs + "id");
                XElement sharedStringsRel = rels.FirstOrDefault(r => ((string)r.Attribute("Type")).EndsWith("/sharedStrings"));
                List<string> sharedStrings = new List<string>();

                mSheetPart = PartName((string)rels.First(r => (string)r.Attribute("Id") == sheetId).Attribute("Target"));
                if (sharedStringsRel != null)
                {
                    foreach (XElement si in ReadPart(zip, PartName((string)sharedStringsRel.Attribute("Target"))).Root.Elements(Worksheet.MainNs + "si"))
                    {
                        sharedStrings.Add(Worksheet.Text(si));
                    }
                }
                mWorksheets.Clear();
                mWorksheets.Add(new Worksheet(ReadPart(zip, mSheetPart), sharedStrings));
            }
        }

        /// <summary>
        /// Writes the loaded file with the first sheet as it stands now; the file is only
        /// replaced once the whole new one is made.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            MemoryStream output = new MemoryStream();

            using (ZipArchive source = new ZipArchive(new MemoryStream(mFileData), ZipArchiveMode.Read))
            using (ZipArchive target = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                foreach (ZipArchiveEntry entry in source.Entries)
                {
                    using (Stream to = target.CreateEntry(entry.FullName).Open())
                    {
                        if (entry.FullName == mSheetPart)
                        {
                            using (XmlWriter writer = XmlWriter.Create(to, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                            {
                                mWorksheets[0].Document.Save(writer);
                            }
                        }
                        else
                        {
                            using (Stream from = entry.Open())
                            {
                                from.CopyTo(to);
                            }
                        }
                    }
                }
            }
            File.WriteAllBytes(fileName, output.ToArray());
        }

        private static XDocument ReadPart(ZipArchive zip, string name)
        {
            using (Stream stream = zip.GetEntry(name).Open())
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// A target in workbook.xml.rels is relative to xl/ unless it starts with '/'.
        /// </summary>
        private static string PartName(string target)
        {
            return target.StartsWith("/") ? target.Substring(1) : "xl/" + target;
        }
    }
}
