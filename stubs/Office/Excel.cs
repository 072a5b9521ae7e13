// Stand-in for Microsoft.Office.Interop.Excel: Excel's application, workbooks, sheets, cells and events,
// with a workbook as a plain text file (a line a row, cells separated by tabs). OfficeHost shows the
// active workbook in its one window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookNewEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    public class Application
    {
        private int m_newCount = 0;

        internal Application()
        {
            Workbooks = new Workbooks(this);
            CommandBars = new CommandBars();
            DisplayAlerts = true;
        }

        public event AppEvents_WorkbookNewEventHandler WorkbookNew;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        /// <summary>
        /// The host's part: show the active workbook, its name and text.
        /// </summary>
        internal event Action Changed;

        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get; private set; }
        public object ActiveSheet { get { return ActiveWorkbook.ActiveSheet; } }
        public Range ActiveCell { get { return ActiveWorkbook.m_sheet.ActiveCell; } }
        public CommandBars CommandBars { get; private set; }
        public bool DisplayAlerts { get; set; }
        public string Caption { get { return ActiveWorkbook == null ? "Microsoft Excel" : "Microsoft Excel - " + ActiveWorkbook.Name; } }

        internal Workbook New()
        {
            Workbook workbook = Show(new Workbook(this, "Book" + (++m_newCount), ""));
            if (WorkbookNew != null)
            {
                WorkbookNew(workbook);
            }
            return workbook;
        }

        internal Workbook Open(string fileName)
        {
            string path = Word.Application.FullPath(fileName);
            Workbook workbook = Workbooks.m_workbooks.FirstOrDefault(w => w.FullName == path);
            if (workbook != null)
            {
                workbook.Activate();
                return workbook;
            }
            workbook = Show(new Workbook(this, path, File.ReadAllText(path)));
            if (WorkbookOpen != null)
            {
                WorkbookOpen(workbook);
            }
            return workbook;
        }

        private Workbook Show(Workbook workbook)
        {
            Workbooks.m_workbooks.Add(workbook);
            Activate(workbook);
            return workbook;
        }

        internal void Activate(Workbook workbook)
        {
            ActiveWorkbook = workbook;
            OnChanged();
        }

        internal void Close(Workbook workbook)
        {
            Workbooks.m_workbooks.Remove(workbook);
            Activate(Workbooks.m_workbooks.LastOrDefault());
        }

        internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed();
            }
        }
    }

    public class Workbooks : IEnumerable
    {
        private Application m_app;
        internal List<Workbook> m_workbooks = new List<Workbook>();

        internal Workbooks(Application app)
        {
            m_app = app;
        }

        public Workbook Open(string Filename)
        {
            return m_app.Open(Filename);
        }

        public IEnumerator GetEnumerator()
        {
            return m_workbooks.ToList().GetEnumerator();
        }
    }

    public class Workbook
    {
        private Application m_app;
        internal Worksheet m_sheet;

        internal Workbook(Application app, string fullName, string text)
        {
            m_app = app;
            FullName = fullName;
            m_sheet = new Worksheet(app, text);
        }

        public string FullName { get; private set; }
        public string Name { get { return FullName.Substring(FullName.LastIndexOfAny(new char[] { '/', '\\' }) + 1); } }
        public object ActiveSheet { get { return m_sheet; } }

        public void Save()
        {
            File.WriteAllText(FullName, m_sheet.Text);
        }

        /// <summary>
        /// A name without an extension gets ".xls", as Excel does.
        /// </summary>
        public void SaveAs(object Filename)
        {
            string path = (string)Filename;
            FullName = Word.Application.FullPath(Path.GetExtension(path) == "" ? path + ".xls" : path);
            Save();
            m_app.OnChanged();
        }

        public void Close(object SaveChanges)
        {
            if (SaveChanges is bool && (bool)SaveChanges)
            {
                Save();
            }
            m_app.Close(this);
        }

        public void Activate()
        {
            m_app.Activate(this);
        }

        /// <summary>
        /// Merges the rows of the other workbook that this one lacks into it, after its own.
        /// </summary>
        public void MergeWorkbook(object Filename)
        {
            m_sheet.Text = Word.Application.MergeLines(m_sheet.Text, File.ReadAllText((string)Filename));
        }
    }

    public class Worksheet
    {
        private Application m_app;
        private List<List<string>> m_cells;
        internal int m_activeRow, m_activeColumn;

        internal Worksheet(Application app, string text)
        {
            m_app = app;
            m_cells = Parse(text);
        }

        private static List<List<string>> Parse(string text)
        {
            return text.Split('\n').Select(row => row.Split('\t').ToList()).ToList();
        }

        internal string Text
        {
            get
            {
                return String.Join("\n", m_cells.Select(row => String.Join("\t", row.ToArray())).ToArray());
            }
            set
            {
                m_cells = Parse(value);
                m_app.OnChanged();
            }
        }

        public Range ActiveCell { get { return new Range(this, m_activeRow, m_activeColumn, 1, 1); } }
        public Range UsedRange { get { return new Range(this, 0, 0, m_cells.Count, m_cells.Max(row => row.Count)); } }

        internal string this[int row, int column]
        {
            get
            {
                return row < m_cells.Count && column < m_cells[row].Count ? m_cells[row][column] : "";
            }
            set
            {
                while (m_cells.Count <= row)
                {
                    m_cells.Add(new List<string>());
                }
                while (m_cells[row].Count <= column)
                {
                    m_cells[row].Add("");
                }
                m_cells[row][column] = value;
                m_app.OnChanged();
            }
        }
    }

    public class Range
    {
        private Worksheet m_sheet;
        private int m_row, m_column, m_rows, m_columns;

        internal Range(Worksheet sheet, int row, int column, int rows, int columns)
        {
            m_sheet = sheet;
            m_row = row;
            m_column = column;
            m_rows = rows;
            m_columns = columns;
        }

        /// <summary>
        /// A cell's value, or the values of a range of cells as object[rows, columns].
        /// </summary>
        public object Value2
        {
            get
            {
                if (m_rows == 1 && m_columns == 1)
                {
                    return m_sheet[m_row, m_column];
                }
                object[,] values = new object[m_rows, m_columns];
                for (int row = 0; row < m_rows; row++)
                {
                    for (int column = 0; column < m_columns; column++)
                    {
                        values[row, column] = m_sheet[m_row + row, m_column + column];
                    }
                }
                return values;
            }
            set
            {
                m_sheet[m_row, m_column] = Convert.ToString(value);
            }
        }

        public Range get_Offset(object RowOffset, object ColumnOffset)
        {
            return new Range(m_sheet, m_row + Convert.ToInt32(RowOffset), m_column + Convert.ToInt32(ColumnOffset), m_rows, m_columns);
        }
    }
}
