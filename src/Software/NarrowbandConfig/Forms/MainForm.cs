/*
 * Shows a transmitter list in a read-only grid and offers menu commands to open, save, merge,
 * deduplicate or clear it. Every command goes through AddCommand, so after each one the window
 * title and all grid rows are rebuilt from the list, whether or not anything changed.
 */
using System;
using System.Windows.Forms;

namespace Obbelix.Software.NarrowbandConfig.Forms
{
    /// <summary>Главное окно: список передатчиков</summary>
    sealed class MainForm : Form
    {
        readonly TransmitterList list = new TransmitterList();
        readonly DataGridView grid;

        public MainForm()
        {
            Width = 700;
            Height = 450;
            grid = new DataGridView()
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            // Column order must match the order of values passed to Rows.Add in ShowList.
            foreach (string header in new[] { "Передатчик #", "Модель прибора", "Уровень сигнала", "Приёмник #", "Время приёма" })
                grid.Columns.Add(header, header);
            MenuStrip menu = new MenuStrip();
            AddCommand(menu, "Открыть…", () => list.LoadFromFile());
            AddCommand(menu, "Сохранить…", () => list.SaveToFile());
            AddCommand(menu, "Объединить…", () =>
            {
                TransmitterList source = new TransmitterList();
                // The second list is merged only when its load reports success; otherwise the
                // current list is left as it was.
                if (source.LoadFromFile())
                    list.Merge(source);
            });
            AddCommand(menu, "Удалить дубликаты", list.RemoveDuplicate);
            AddCommand(menu, "Очистить", list.Clear);
            Controls.Add(grid);
            // The Fill grid is added before the menu, so docking places the menu at the top first
            // and the grid takes the space left below it.
            Controls.Add(menu);
            MainMenuStrip = menu;
            ShowList();
        }

        void AddCommand(MenuStrip menu, string text, Action action)
        {
            menu.Items.Add(text, null, (s, e) =>
            {
                action();
                ShowList();
            });
        }

        /// <summary>Показывает список заново</summary>
        void ShowList()
        {
            Text = list.Caption;
            grid.Rows.Clear();
            foreach (TransmitterItem item in list.Items)
            {
                // The receiver address is padded to eight digits, so 7 shows as 00000007. Items
                // flagged NotInList by a merge get the warning background.
                int row = grid.Rows.Add(item.Address, item.Model, item.Info.RSSI, item.ReceiverAddress.ToString("D8"), item.Info.ReceiveTime);
                if ((item.State & TransmitterItem.States.NotInList) != 0)
                    grid.Rows[row].DefaultCellStyle.BackColor = Global.COLOR_WARNING;
            }
        }
    }
}
