/*
 * Extension methods give any ITransmitterList file input and output, copying, de-duplication and
 * merging. The binary format is a length-prefixed caption, an Int32 item count, then for each item
 * its UInt32 address followed by the item's own data; the text format is one address per line
 * through Global; Excel export writes a six-column table. LoadFromFile and SaveToFile pick the
 * format from the dialog's filter index, and the file methods catch failures and show a dialog
 * instead of throwing. The file loaders, Assign, Clear, RemoveDuplicate and Merge end by calling
 * Modified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static Obbelix.Software.NarrowbandConfig.Excel;
using PlatformTools;

namespace Obbelix.Software.NarrowbandConfig
{
    static class TransmitterItemsExtension
    {
        const string STRING_DIALOG_FILTER_LOAD = "Бинарный (*.lsta)|*.lsta|Текстовый (*.txt)|*.txt";
        const string STRING_DIALOG_FILTER_SAVE = "Бинарный (*.lsta)|*.lsta|Текстовый (*.txt)|*.txt|Документ Excel (*.xlsx)|*.xlsx";

        /// <summary>
        /// All items are read into a temporary list before the target is touched, so a truncated or
        /// malformed stream throws from the reader and leaves the caption and items unchanged. The
        /// reader is not disposed, which leaves the stream open for the caller.
        /// </summary>
        public static void LoadFromStream(this ITransmitterList intf, Stream stream)
        {
            if (stream == null || !stream.CanRead)
                throw new ArgumentException("stream");
            BinaryReader br = new BinaryReader(stream);
            String caption = br.ReadString();
            int count = br.ReadInt32();
            List<TransmitterItem> items = new List<TransmitterItem>();
            for (int i = 0; i < count; i++)
            {
                uint uid = br.ReadUInt32();
                TransmitterItem item = intf.NewItem(uid);
                item.LoadFromStream(br);
                items.Add(item);
            }
            intf.Cleared();
            intf.Caption = caption;
            intf.Items.Clear();
            intf.Items.AddRange(items);
        }

        /// <summary>
        /// Mirrors LoadFromStream field for field; the writer is not disposed, so closing the
        /// stream is left to the caller.
        /// </summary>
        public static void SaveToStream(this ITransmitterList intf, Stream stream)
        {
            if (stream == null || !stream.CanWrite)
                throw new ArgumentException("stream");
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(intf.Caption);
            bw.Write(intf.Items.Count);
            foreach (TransmitterItem source in intf.Items)
            {
                bw.Write(source.Address);
                source.SaveToStream(bw);
            }
        }

        public static bool LoadFromFileText(this ITransmitterList intf,string fileName)
        {
            string error;
            uint[] ids = Global.LoadTextList(fileName, out error);
            if (ids == null)
            {
                GuiHelper.ShowDialog(error, true);
                return false;
            }
            intf.Cleared();
            intf.Items.Clear();
            // Duplicate addresses in the file keep only their first occurrence, e.g. 5, 7, 5 loads
            // as 5, 7.
            foreach (uint id in ids)
            {
				if (!intf.Items.Any(t => t.Address == id))
                	intf.Items.Add(intf.NewItem(id));
            }
			intf.Modified();
            return true;
        }
        public static bool LoadFromFileBinary(this ITransmitterList intf, string fileName)
        {
            // error tracks how far loading got: it stays the read message if the file cannot be
            // opened and becomes the format message once reading the content starts.
            string error = Global.STRING_FILE_READ_ERROR;
            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    error = Global.STRING_FILE_BAD_FORMAT;
                    intf.LoadFromStream(fs);
                }
                // Modified runs only after a complete load; on failure the list keeps its previous
                // content because LoadFromStream replaces it last.
                intf.Modified();
                return true;
            }
            catch 
            {

            }
            GuiHelper.ShowDialog(error, false);
            return false;
        }
        public static bool SaveToFileText(this ITransmitterList intf, string fileName)
        {
            if (Global.SaveTextList(fileName, intf.Items.Select(t => t.Address)))
                return true;
            GuiHelper.ShowDialog(Global.STRING_FILE_WRITE_ERROR, false);
            return false;
        }
        public static bool SaveToFileExcel(this ITransmitterList intf, string fileName)
        {
            Document doc = new Document();
            var page = doc.AddPage("Data");
            // The table starts at column 1, row 1 of a single page named Data.
            var data = new ExportData(new System.Drawing.Point(1, 1), intf.Items);
            var elements = new ExportElements {
                { data, page }
            };
            return elements.ExecuteAndSave(doc, fileName);
        }

        /// <summary>
        /// Writes a header row at basePos and one row per item below it across six columns, then
        /// draws medium borders around the header and around the whole table.
        /// </summary>
        class ExportData : ExportPositionElement
        {
            const int COLUMNS_COUNT = 6;

            readonly List<TransmitterItem> items;
            public ExportData(System.Drawing.Point basePos, List<TransmitterItem> items)
                : base(basePos)
            {
                if (items == null)
                    throw new ArgumentNullException("items");
                this.items = items;
            }

            protected override void Execute()
            {
                string[] headers = new[] { "№", "Передатчик #", "Модель прибора", "Уровень сигнала", "Приёмник #", "Время приёма" };

                range = page.Cells[basePos.Y, basePos.X];
                range.Value = headers[0];
                ColumnWidth(basePos.X, 40);
                MakeCenter();
                              
                range = page.Cells[basePos.Y, basePos.X + 1];
                range.Value = headers[1];
                ColumnWidth(basePos.X + 1, 95);
                MakeCenter();
                               
                range = page.Cells[basePos.Y, basePos.X + 2];
                range.Value = headers[2];
                ColumnWidth(basePos.X + 2, 280);
                MakeCenter();

                range = page.Cells[basePos.Y, basePos.X + 3];
                range.Value = headers[3];
                ColumnWidth(basePos.X + 3, 115);
                MakeCenter();

                range = page.Cells[basePos.Y, basePos.X + 4];
                range.Value = headers[4];
                ColumnWidth(basePos.X + 4, 85);
                MakeCenter();

                range = page.Cells[basePos.Y, basePos.X + 5];
                range.Value = headers[5];
                ColumnWidth(basePos.X + 5, 155);
                MakeCenter();

                foreach (TransmitterItem item in items)
                {
                    // Rows follow list order: the item at index 0 goes on the row just under the
                    // header and is numbered 1.
                    int y = basePos.Y + items.IndexOf(item) + 1;

                    range = page.Cells[y, basePos.X];
                    range.Value = items.IndexOf(item) + 1;
                  
                    range = page.Cells[y, basePos.X + 1];
                    range.Value = item.Address.ToString();
                    MakeCenter();

					range = page.Cells[y, basePos.X + 2];
					range.Value = item.Model;
                    MakeCenter();

                    range = page.Cells[y, basePos.X + 3];
                    range.Value = item.Info.RSSI.ToString();
                    MakeCenter();                   

                    range = page.Cells[y, basePos.X + 4];
                    // Receiver addresses are zero-padded to eight digits, e.g. 42 becomes
                    // 00000042.
                    range.Value = item.ReceiverAddress.ToString("D8");
                    MakeCenter();

                    range = page.Cells[y, basePos.X + 5];
                    range.Value = item.Info.ReceiveTime.ToLongDateString() + item.Info.ReceiveTime.ToLongTimeString();
                    MakeCenter();
                }

                range = page.Cells[basePos.Y, basePos.X, basePos.Y, basePos.X + headers.Length - 1];
                MakeBorder(OfficeOpenXml.Style.ExcelBorderStyle.Medium);

                // Spans the header plus items.Count data rows, e.g. with basePos (1,1) and 3
                // items, rows 1 to 4 and columns 1 to 6.
                range = page.Cells[basePos.Y, basePos.X, basePos.Y + items.Count, basePos.X + headers.Length - 1];
                MakeBorder(OfficeOpenXml.Style.ExcelBorderStyle.Medium);
            }
            /// <summary>
            /// Width is the six columns and height the data rows plus the header.
            /// </summary>
            public override System.Drawing.Size PreferredSize { get { return new System.Drawing.Size(COLUMNS_COUNT , items.Count + 1); } }
        }

        public static bool SaveToFileBinary(this ITransmitterList intf, string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");
            try
            {
                // FileMode.Create replaces an existing file's content.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    intf.SaveToStream(fs);
                }
                return true;
            }
            catch
            {

            }
            GuiHelper.ShowDialog(Global.STRING_FILE_WRITE_ERROR, true);
            return false;
        }

        public static bool LoadFromFile(this ITransmitterList intf)
        {
            using (OpenFileDialog fd = new OpenFileDialog()
            {
                Filter = STRING_DIALOG_FILTER_LOAD
            })
            {
                if (fd.ShowDialog() != DialogResult.OK)
                    return false;
                // FilterIndex is 1-based and follows the order of entries in the filter string: 1
                // is binary, 2 is text.
                switch (fd.FilterIndex)
                {
                case 1:
                    return intf.LoadFromFileBinary(fd.FileName);
                case 2:
                    return intf.LoadFromFileText(fd.FileName);
                default:
                    return false;
                }
            }
        }
        public static bool SaveToFile(this ITransmitterList intf)
        {
            using (SaveFileDialog fd = new SaveFileDialog()
            {
                Filter = STRING_DIALOG_FILTER_SAVE
            })
            {
                if (fd.ShowDialog() != DialogResult.OK)
                    return false;
                // 1 is binary, 2 is text, 3 is Excel, matching the order in
                // STRING_DIALOG_FILTER_SAVE.
                switch (fd.FilterIndex)
                {
                case 1:
                    return intf.SaveToFileBinary(fd.FileName);
                case 2:
                    return intf.SaveToFileText(fd.FileName);
                case 3:
                    return intf.SaveToFileExcel(fd.FileName);
                default:
                    return false;
                }
            }
        }

        /// <summary>
        /// Appends copies made through the target's own NewItem and Assign, so the target gets
        /// items of its own type; existing items are kept.
        /// </summary>
        public static void CopyItems(this ITransmitterList intf, IEnumerable<TransmitterItem> source)
        {
            foreach (TransmitterItem s in source)
            {
                TransmitterItem i = intf.NewItem(s.Address);
                i.Assign(s);
                intf.Items.Add(i);
            }
        }
        public static void Assign(this ITransmitterList intf, ITransmitterList source)
        {
            // Clearing first means the result holds only the source's items; Modified is raised
            // both by Clear and by the final call.
            intf.Clear();
            intf.Caption = source.Caption;
            intf.CopyItems(source.Items);
            intf.Modified();
        }
        public static void Clear(this ITransmitterList intf)
        {
            intf.Items.Clear();
            intf.Cleared();
            intf.Modified();
        }

        /// <summary>
        /// For each position, keeps one item per address, choosing among duplicates the one with
        /// the latest ReceiveTime, with items lacking Info ranked last, and places it at the first
        /// occurrence's position. Example: addresses 5 (time 1), 7, 5 (time 3) become 5 (time 3),
        /// 7.
        /// </summary>
        public static void RemoveDuplicate(this ITransmitterList intf)
        {
            var list = intf.Items;
            for (int i = 0; i < list.Count; i++)
            {
                var current = new List<TransmitterItem>();
                current.Add(list[i]);
                // Scanning from the end lets RemoveAt shift only entries already checked, so no
                // later duplicate is skipped.
                for (int j = list.Count - 1; j > i; j--)
                {
                    if (list[i].Address == list[j].Address)
                    {
                        current.Add(list[j]);
                        list.RemoveAt(j);
                    }
                }
                // Newest first; when times are equal or both items lack Info, which one is kept is
                // not defined, since List.Sort is not stable.
                current.Sort((a, b) =>
                {
                    if (a.Info == null)
                    {
                        if (b.Info == null)
                            return 0;
                        return 1;
                    }
                    else if (b.Info == null)
                    {
                        return a.Info == null ? 0 : -1;
                    }
					return b.Info.ReceiveTime.CompareTo(a.Info.ReceiveTime);
                });
                list[i] = current.First();
            }
            intf.Modified();
        }
 
        /// <summary>
        /// Afterwards, dest items still carrying NotInList are those with no IsSame match in
        /// source, and source items with no match are appended as copies. Every matching dest item
        /// has the flag cleared, not just the first.
        /// </summary>
        public static void Merge(this ITransmitterList dest, ITransmitterList source)
        {
            foreach (TransmitterItem d in dest.Items)
            {
                d.State |= TransmitterItem.States.NotInList;
            }
            foreach (TransmitterItem s in source.Items)
            {						
                TransmitterItem[] finds = dest.Items.Where(t => t.IsSame(s)).ToArray();
                                                              
                if (finds.Length > 0)                    
                {
                    foreach (var f in finds)
                    {
                        f.State &= ~TransmitterItem.States.NotInList;
                    }
                }
                else                                                                   
                {
                    TransmitterItem i = dest.NewItem(s.Address);
                    i.Assign(s);
                    dest.Items.Add(i);                                                
                }
            }
			dest.Modified();
        }
    }
}
