/*
 * Writes WinForms grid and label content into Excel worksheets through OfficeOpenXml and saves the
 * workbook. Document wraps one ExcelPackage: it loads and saves it, and finds a worksheet by
 * searching cell text for a tag. ExportElements maps each export element to its target worksheet.
 * Its Execute passes each element that worksheet, which the element stores in the shared page
 * field before running its own Execute. Every style helper acts on the shared range field, so an
 * element must assign range before calling them.
 */
namespace Obbelix.Software.NarrowbandConfig
{
	using System;
	using System.Linq;
	using System.IO;
	using System.Collections.Generic;

	using System.Drawing;
	using System.Windows.Forms;
	
	using OfficeOpenXml;
	using OfficeOpenXml.Style;


	static class Excel
	{

		/// <summary>
		/// Returns the first cell whose displayed text contains the text, with the column as X and
		/// the row as Y. If no cell matches it returns an empty Point, which callers test with
		/// IsEmpty; this works because Excel rows and columns start at 1.
		/// </summary>
		static Point FindText(ExcelWorksheet page, string text)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));
			if (string.IsNullOrEmpty(text))
				throw new ArgumentNullException(nameof(text));

			var cell = page.Cells.FirstOrDefault(fn => fn.Text.Contains(text));
			return cell == null ? new Point() : new Point(cell.Start.Column, cell.Start.Row);
		}
		static void ReplaceText(ExcelWorksheet page, string oldPattern, string newPattern)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));
			if (string.IsNullOrEmpty(oldPattern))
				throw new ArgumentNullException(nameof(oldPattern));
			if (newPattern == null)
				throw new ArgumentNullException(nameof(newPattern));

			// Equal patterns would change nothing, so the scan is skipped.
			if (newPattern == oldPattern)
				return;


			// ToList snapshots the matches before any value is written. A matched non-string value
			// is stored back as a string.
			foreach (var cell in page.Cells.Where(fn => fn.Value != null && fn.Value.ToString().Contains(oldPattern)).ToList())
				cell.Value = cell.Value.ToString().Replace(oldPattern, newPattern);
		}


		public sealed class Document : IDisposable
		{
			/// <summary>
			/// Only Load replaces this package, and only after a new one has loaded.
			/// </summary>
			ExcelPackage document;

			public Document()
			{
				document = new ExcelPackage();
			}


			public ExcelWorksheets Pages
			{
				get
				{
					return document.Workbook.Worksheets;
				}
			}
			public ExcelWorksheet this[string name]
			{
				get
				{
					// Gives null when no worksheet has exactly this name.
					return Pages.FirstOrDefault(w => w.Name == name);
				}
			}


			/// <summary>
			/// Scans worksheets in order and returns the first one whose cells contain the tag. If
			/// none does, it returns a default TagPlace with a null Page.
			/// </summary>
			public TagPlace PageByTag(string tag)
			{
				if (string.IsNullOrEmpty(tag))
					throw new ArgumentNullException(nameof(tag));

				foreach (var page in Pages)
				{
					var position = FindText(page, tag);
					if (position.IsEmpty == false)
						return new TagPlace(page, position);
				}

				return new TagPlace();
			}
			public ExcelWorksheet AddPage(string pageName = null)
			{
				pageName = pageName ?? "Страница 1";
				// Reuses a worksheet that already has this name, so repeated calls add no
				// duplicate.
				return this[pageName] ?? Pages.Add(pageName);
			}
			public TagPlace PageByTag(string tag, Point defaultPosition, string defaultPageName = null)
			{
				var result = PageByTag(tag);
				// If the tag is not found, this falls back to the given position on the named (or
				// default) worksheet.
				return result.Page == null ? new TagPlace(AddPage(defaultPageName), defaultPosition) : result;
			}

			public void Dispose()
			{
				if (document != null)
					document.Dispose();
			}

			public bool Load(string fileName)
			{
				if (string.IsNullOrWhiteSpace(fileName))
					throw new ArgumentNullException(nameof(fileName));

				// Loads into a separate package, so a failed load leaves the current document
				// untouched. Any exception yields false.
				ExcelPackage newDoc = new ExcelPackage();
				try
				{
					using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
						newDoc.Load(fs);
				}
				catch
				{
					newDoc.Dispose();
					return false;
				}

				// The old package is disposed only after the new one has loaded.
				document.Dispose();
				document = newDoc;

				return true;
			}
			public bool Save(string fileName)
			{
				if (string.IsNullOrWhiteSpace(fileName))
					throw new ArgumentNullException(nameof(fileName));

				// Any exception during saving is reported as false rather than thrown.
				try
				{
					document.SaveAs(new FileInfo(fileName));
					return true;
				}
				catch
				{
					return false;
				}
			}


			/// <summary>
			/// A default TagPlace has a null Page and an empty Position, which PageByTag uses to
			/// mean the tag was not found.
			/// </summary>
			public struct TagPlace
			{
				public TagPlace(ExcelWorksheet page, Point position)
				{
					Page = page;
					Position = position;
				}


				public readonly ExcelWorksheet Page;
				public readonly Point Position;
			}
		}
		public abstract class ExportElement
		{
			protected ExcelWorksheet page;
			protected ExcelRange range;


			protected abstract void Execute();
			public abstract Size PreferredSize
			{
				get;
			}

			protected Point FindText(string text)
			{
				return Excel.FindText(page, text);
			}
			protected void ReplaceText(string oldPattern, string newPattern)
			{
				Excel.ReplaceText(page, oldPattern, newPattern);
			}


			protected void MakeBorder(ExcelBorderStyle style = ExcelBorderStyle.Thin)
			{
				range.Style.Border.BorderAround(style);
			}
			protected void MakeMerge(string text)
			{
				range.Merge = true;
				range.Value = text;
			}
			protected void MakeCenter()
			{
				range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
				range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
			}

			protected void FillColor(Color color)
			{
				range.Style.Fill.PatternType = ExcelFillStyle.Solid;
				range.Style.Fill.BackgroundColor.SetColor(color);
			}
			protected void TextColor(Color color)
			{
				range.Style.Font.Color.SetColor(color);
			}
			protected void TextFont(Font font)
			{
				range.Style.Font.SetFromFont(font);
			}
			protected void TextFontColor(Font font, Color color)
			{
				TextFont(font);
				TextColor(color);
			}
			protected void ColumnWidth(int columnIndex, int width)
			{
				// Converts a pixel width to an Excel column width using integer division. For
				// example, 100 gives (100-12+5)/7+1 = 13+1 = 14.
				page.Column(columnIndex).Width = (width - 12 + 5) / 7 + 1;
			}


			/// <summary>
			/// The page stays stored after the call, so helpers used later still target this
			/// worksheet.
			/// </summary>
			public void Execute(ExcelWorksheet page)
			{
				if (page == null)
					throw new ArgumentNullException(nameof(page));

				this.page = page;
				Execute();
			}
		}
		public abstract class ExportPositionElement : ExportElement
		{
			protected readonly Point basePos;

			protected ExportPositionElement(Point basePos)
			{
				this.basePos = basePos;
			}
		}

		public sealed class ExportDataGridView : ExportPositionElement
		{
			readonly DataGridView grid;

			public ExportDataGridView(Point basePos, DataGridView grid)
				: base(basePos)
			{
				if (grid == null)
					throw new ArgumentNullException(nameof(grid));

				this.grid = grid;
			}



			/// <summary>
			/// Writes the header row at basePos.Y and each data row below it, and X selects the
			/// column. For basePos (2,3) with 3 columns and 4 rows, the header fills columns 2..4
			/// of row 3 and the data fills rows 4..7.
			/// </summary>
			protected override void Execute()
			{
				var headerStyle = grid.ColumnHeadersDefaultCellStyle;
				for (int i = 0; i < grid.ColumnCount; i++)
				{
					var column = grid.Columns[i];

					range = page.Cells[basePos.Y, basePos.X + i];
					ColumnWidth(basePos.X + i, column.Width);
					range.Value = column.HeaderText;
					FillColor(headerStyle.BackColor);
					TextFontColor(headerStyle.Font, headerStyle.ForeColor);
					MakeBorder();
					MakeCenter();
				}


				for (int i = 0; i < grid.RowCount; i++)
				{
					for (int j = 0; j < grid.ColumnCount; j++)
					{
						var cell = grid[j, i];
						var cellStyle = cell.InheritedStyle;


						range = page.Cells[basePos.Y + i + 1, basePos.X + j];
						range.Value = cell.Value;
						FillColor(cellStyle.BackColor);
						TextFontColor(cellStyle.Font, cellStyle.ForeColor);
						MakeBorder();
						MakeCenter();
					}
				}



				// Medium borders go around the header row alone and then around the whole block,
				// drawn over the thin per-cell borders.
				range = page.Cells[basePos.Y, basePos.X, basePos.Y, basePos.X + grid.ColumnCount - 1];
				MakeBorder(ExcelBorderStyle.Medium);
				// The last row is basePos.Y + RowCount because the header takes the first row.
				range = page.Cells[basePos.Y, basePos.X, basePos.Y + grid.RowCount, basePos.X + grid.ColumnCount - 1];
				MakeBorder(ExcelBorderStyle.Medium);
			}


			public override Size PreferredSize
			{
				get
				{
					// The height counts the header row as well as the data rows.
					return new Size(grid.ColumnCount, grid.RowCount + 1);
				}
			}
		}
		public sealed class ExportTextLabel : ExportPositionElement
		{
			readonly Size size;
			readonly Font font;
			readonly string text;
			readonly Color foreColor;
			readonly Color backColor;
			readonly ExcelHorizontalAlignment align;

			public ExportTextLabel(Point basePos, Size size, string text, Color foreColor, Color backColor, Font font = null, ExcelHorizontalAlignment align = ExcelHorizontalAlignment.Center)
				: base(basePos)
			{
				// A zero or negative size would give an inverted merge range.
				if (size.Width <= 0 || size.Height <= 0)
					throw new ArgumentOutOfRangeException(nameof(size));

				this.size = size;
				this.text = text;
				this.foreColor = foreColor;
				this.backColor = backColor;
				this.font = font;
				this.align = align;
			}



			protected override void Execute()
			{
				// For basePos (1,1) and size (3,2), this merges columns 1..3 of rows 1..2.
				range = page.Cells[basePos.Y, basePos.X, basePos.Y + size.Height - 1, basePos.X + size.Width - 1];
				MakeMerge(text ?? string.Empty);
				// Empty colors and a null font leave the existing cell style as it is.
				if (backColor.IsEmpty == false)
					FillColor(backColor);
				if (foreColor.IsEmpty == false)
					TextColor(foreColor);
				if (font != null)
					TextFont(font);
				range.Style.HorizontalAlignment = align;
				range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
			}


			public override Size PreferredSize
			{
				get { return size; }
			}
		}
		/// <summary>
		/// Because each element is a key, it is exported to exactly one worksheet.
		/// </summary>
		public sealed class ExportElements : Dictionary<ExportElement, ExcelWorksheet>
		{
			public void Execute()
			{
				foreach (var element in this.Keys)
					element.Execute(this[element]);
			}
			/// <summary>
			/// Returns Save's result; any exception from the exports themselves still propagates.
			/// </summary>
			public bool ExecuteAndSave(Document document, string fileName)
			{
				Execute();
				return document.Save(fileName);
			}
		}
	}
}
