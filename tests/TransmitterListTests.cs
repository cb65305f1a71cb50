/*
 * Tests TransmitterList's binary, text and Excel files and its Merge, RemoveDuplicate and Assign
 * operations. The items are built by the Add helper. Binary files keep the caption and every item
 * field. Text files hold one address per line and drop repeats on load. Excel files get a header
 * row and then one numbered row per item.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obbelix.Software.NarrowbandConfig;
using Xunit;

namespace Tests
{
    public class TransmitterListTests : IDisposable
    {
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Items come from NewItem through the interface and are then appended here. RSSI is -90
        /// plus minute, so minute 4 gives -86 and minute 5 gives -85.
        /// </summary>
        static TransmitterItem Add(TransmitterList list, uint address, string model = "", int minute = 0)
        {
            TransmitterItem item = ((ITransmitterList)list).NewItem(address);
            item.Model = model;
            item.ReceiverAddress = 7;
            item.Info.RSSI = -90 + minute;
            item.Info.ReceiveTime = new DateTime(2026, 1, 2, 3, minute, 0);
            list.Items.Add(item);
            return item;
        }

        [Fact]
        public void BinaryFileLoadsBack()
        {
            string file = Path.Combine(folder, "a.lsta");
            TransmitterList list = new TransmitterList { Caption = "Дом 5" };
            Add(list, 100, "СВК-15", 4);
            Add(list, 200);
            Assert.True(list.SaveToFileBinary(file));

            TransmitterList loaded = new TransmitterList();
            Assert.True(loaded.LoadFromFileBinary(file));
            Assert.Equal("Дом 5", loaded.Caption);
            Assert.Equal(list.Items.Select(t => new { t.Address, t.Model, t.ReceiverAddress, t.Info.RSSI, t.Info.ReceiveTime }),
                loaded.Items.Select(t => new { t.Address, t.Model, t.ReceiverAddress, t.Info.RSSI, t.Info.ReceiveTime }));

            // a list that another program only reads is still opened
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(new TransmitterList().LoadFromFileBinary(file));

            byte[] bytes = File.ReadAllBytes(file);
            // A stream one byte short makes LoadFromStream throw EndOfStreamException, and
            // afterwards the list still counts two items.
            Assert.Throws<EndOfStreamException>(() => list.LoadFromStream(new MemoryStream(bytes, 0, bytes.Length - 1)));
            Assert.Equal(2, list.Items.Count);
        }

        [Fact]
        public void TextFileKeepsEachAddressOnce()
        {
            string file = Path.Combine(folder, "a.txt");
            TransmitterList list = new TransmitterList();
            Add(list, 100);
            Add(list, 200);
            Add(list, 100);
            Assert.True(list.SaveToFileText(file));
            // Saving writes every item, repeats included. Loading adds each address once, in
            // first-seen order.
            Assert.Equal(new[] { "100", "200", "100" }, File.ReadAllLines(file));

            TransmitterList loaded = new TransmitterList();
            Assert.True(loaded.LoadFromFileText(file));
            Assert.Equal(new uint[] { 100, 200 }, loaded.Items.Select(t => t.Address));
        }

        [Fact]
        public void TextListNamesBadLine()
        {
            string file = Path.Combine(folder, "bad.txt");
            File.WriteAllLines(file, new[] { "100", "", "abc" });
            string error;
            Assert.Null(Global.LoadTextList(file, out error));
            Assert.Equal("На строке 3 не корректное число!", error);
        }

        [Fact]
        public void ExcelFileHasHeaderAndRowAnItem()
        {
            string file = Path.Combine(folder, "a.xlsx");
            TransmitterList list = new TransmitterList();
            Add(list, 100, "СВК-15", 4);
            Add(list, 200);
            Assert.True(list.SaveToFileExcel(file));

            using (Excel.Document doc = new Excel.Document())
            {
                Assert.True(doc.Load(file));
                var cells = doc["Data"].Cells;
                Assert.Equal(new[] { "№", "Передатчик #", "Модель прибора", "Уровень сигнала", "Приёмник #", "Время приёма" },
                    Enumerable.Range(1, 6).Select(c => cells[1, c].Text));
                // With row 1 as the header, item n lands on row n+1 with n in column 1. Row 4 is
                // empty because there are two items.
                Assert.Equal(new[] { "1", "100", "СВК-15", "-86", "00000007" }, Enumerable.Range(1, 5).Select(c => cells[2, c].Text));
                Assert.Equal("2", cells[3, 1].Text);
                Assert.Equal("200", cells[3, 2].Text);
                Assert.Equal("", cells[4, 2].Text);

                // the new text holds the old one; a number's shown text differs from its value
                cells[1, 1].Value = "Дом 5";
                cells[1, 2].Value = 5;
                cells[1, 2].Style.Numberformat.Format = "0 \"шт\"";
                // Both replacements run on another task and must finish within ten seconds, so a
                // replacement that never ends fails the test.
                Assert.True(Task.Run(() =>
                {
                    new Replace("Дом", "Дом №").Execute(doc["Data"]);
                    new Replace("шт", "штук").Execute(doc["Data"]);
                }).Wait(10000));
                // The new text contains the old one, yet it is replaced once. The number cell's
                // shown text comes from its format and stays 5 шт.
                Assert.Equal("Дом № 5", cells[1, 1].Text);
                Assert.Equal("5 шт", cells[1, 2].Text);
            }
        }

        sealed class Replace : Excel.ExportElement
        {
            readonly string oldPattern, newPattern;

            public Replace(string oldPattern, string newPattern)
            {
                this.oldPattern = oldPattern;
                this.newPattern = newPattern;
            }

            protected override void Execute()
            {
                ReplaceText(oldPattern, newPattern);
            }

            public override System.Drawing.Size PreferredSize => new System.Drawing.Size();
        }

        [Fact]
        public void MergeMarksAndAddsItems()
        {
            TransmitterList dest = new TransmitterList();
            TransmitterItem kept = Add(dest, 100);
            TransmitterItem lost = Add(dest, 200);
            TransmitterList source = new TransmitterList();
            Add(source, 100);
            Add(source, 300, "СВК-15", 5);

            dest.Merge(source);

            // Shared addresses stay unflagged, dest-only ones get NotInList, and source-only items
            // are appended with their data.
            Assert.Equal((TransmitterItem.States)0, kept.State);
            Assert.Equal(TransmitterItem.States.NotInList, lost.State);
            Assert.Equal(new uint[] { 100, 200, 300 }, dest.Items.Select(t => t.Address));
            Assert.Equal("СВК-15", dest.Items[2].Model);
            Assert.Equal(source.Items[1].Info.ReceiveTime, dest.Items[2].Info.ReceiveTime);
        }

        [Fact]
        public void RemoveDuplicateKeepsLatestReception()
        {
            TransmitterList list = new TransmitterList();
            Add(list, 100, "old", 1);
            Add(list, 200);
            Add(list, 100, "new", 9);
            Add(list, 100, "mid", 5);

            list.RemoveDuplicate();

            // Only one 100 remains, carrying the data with the latest receive time (minute 9), and
            // it stays ahead of 200.
            Assert.Equal(new[] { "100 new", "200 " }, list.Items.Select(t => t.Address + " " + t.Model));
        }

        [Fact]
        public void AssignCopiesCaptionAndItems()
        {
            TransmitterList source = new TransmitterList { Caption = "Дом 5" };
            Add(source, 300, "СВК-15", 5);
            TransmitterList list = new TransmitterList();
            Add(list, 100);

            list.Assign(source);

            Assert.Equal("Дом 5", list.Caption);
            TransmitterItem copy = Assert.Single(list.Items);
            // Assign replaces the caption and all items with new objects holding the source's
            // values.
            Assert.NotSame(source.Items[0], copy);
            Assert.Equal(new { A = 300u, M = "СВК-15", R = 7u, S = -85 }, new { A = copy.Address, M = copy.Model, R = copy.ReceiverAddress, S = copy.Info.RSSI });
        }
    }
}
