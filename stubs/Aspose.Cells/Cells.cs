// Stand-in for the licensed spreadsheet library Aspose.Cells, which needs a paid licence and is not served here.
// It holds only the members that CalculateEngine calls and hands the work on to NPOI (Apache-2.0).
using System;
using System.Data;
using System.IO;
using NPOI.SS.Formula;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
    /// <summary>
    /// workbook (.xls or .xlsx) read by NPOI
    /// </summary>
    public class Workbook
    {
        private IWorkbook _workbook;

        private WorksheetCollection _worksheets;

        public WorksheetCollection Worksheets
        {
            get { return _worksheets; }
        }

        /// <summary>
        /// read the workbook from a file
        /// </summary>
        public void Open(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                _workbook = WorkbookFactory.Create(stream);
            }
            _worksheets = new WorksheetCollection(_workbook);
        }

        /// <summary>
        /// evaluate every formula of the workbook
        /// </summary>
        public void CalculateFormula()
        {
            BaseFormulaEvaluator.EvaluateAllFormulaCells(_workbook);
        }
    }

    /// <summary>
    /// the worksheets and defined names of a workbook
    /// </summary>
    public class WorksheetCollection
    {
        private IWorkbook _workbook;

        internal WorksheetCollection(IWorkbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>
        /// area of a defined name (null where the workbook has no such name)
        /// </summary>
        public Range GetRangeByName(string name)
        {
            IName definedName = _workbook.GetName(name);
            if (definedName == null)
            {
                return null;
            }
            AreaReference area = new AreaReference(definedName.RefersToFormula, _workbook.SpreadsheetVersion);
            return new Range(new Worksheet(_workbook.GetSheet(definedName.SheetName)), area);
        }
    }

    /// <summary>
    /// rectangular area of a worksheet
    /// </summary>
    public class Range
    {
        private Worksheet _worksheet;

        private AreaReference _area;

        internal Range(Worksheet worksheet, AreaReference area)
        {
            _worksheet = worksheet;
            _area = area;
        }

        public Worksheet Worksheet
        {
            get { return _worksheet; }
        }

        public int FirstRow
        {
            get { return _area.FirstCell.Row; }
        }

        public int FirstColumn
        {
            get { return _area.FirstCell.Col; }
        }

        public int RowCount
        {
            get { return _area.LastCell.Row - FirstRow + 1; }
        }

        public int ColumnCount
        {
            get { return _area.LastCell.Col - FirstColumn + 1; }
        }

        /// <summary>
        /// values of the area row by row; a column whose values are not all of one type holds text
        /// </summary>
        public DataTable ExportDataTable()
        {
            object[,] values = new object[RowCount, ColumnCount];
            DataTable tbl = new DataTable();
            for (int k = 0; k < ColumnCount; k++)
            {
                Type type = null;
                for (int i = 0; i < RowCount; i++)
                {
                    values[i, k] = _worksheet.Cells[FirstRow + i, FirstColumn + k].Value;
                    if (values[i, k] != DBNull.Value)
                    {
                        type = type == null || type == values[i, k].GetType() ? values[i, k].GetType() : typeof(string);
                    }
                }
                tbl.Columns.Add("Column" + (k + 1), type ?? typeof(string));
            }
            for (int i = 0; i < RowCount; i++)
            {
                DataRow row = tbl.NewRow();
                for (int k = 0; k < ColumnCount; k++)
                {
                    row[k] = values[i, k];
                }
                tbl.Rows.Add(row);
            }
            return tbl;
        }
    }

    /// <summary>
    /// one worksheet
    /// </summary>
    public class Worksheet
    {
        private Cells _cells;

        internal Worksheet(ISheet sheet)
        {
            _cells = new Cells(sheet);
        }

        public Cells Cells
        {
            get { return _cells; }
        }
    }

    /// <summary>
    /// the cells of a worksheet, by zero-based row and column
    /// </summary>
    public class Cells
    {
        private ISheet _sheet;

        internal Cells(ISheet sheet)
        {
            _sheet = sheet;
        }

        public Cell this[int row, int column]
        {
            get { return new Cell(_sheet, row, column); }
        }
    }

    /// <summary>
    /// one cell of a worksheet
    /// </summary>
    public class Cell
    {
        private ISheet _sheet;

        private int _row;

        private int _column;

        internal Cell(ISheet sheet, int row, int column)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
        }

        /// <summary>
        /// write a number, text, boolean or blank (null or DBNull)
        /// </summary>
        public void PutValue(object value)
        {
            IRow row = _sheet.GetRow(_row) ?? _sheet.CreateRow(_row);
            ICell cell = row.GetCell(_column) ?? row.CreateCell(_column);
            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    cell.SetBlank();
                    break;
                case TypeCode.Boolean:
                    cell.SetCellValue((bool)value);
                    break;
                case TypeCode.Char:
                case TypeCode.String:
                    cell.SetCellValue(value.ToString());
                    break;
                default:
                    cell.SetCellValue(Convert.ToDouble(value));
                    break;
            }
        }

        /// <summary>
        /// value of the cell (of a formula: its last result); DBNull where blank
        /// </summary>
        internal object Value
        {
            get
            {
                IRow row = _sheet.GetRow(_row);
                ICell cell = row == null ? null : row.GetCell(_column);
                if (cell == null)
                {
                    return DBNull.Value;
                }
                CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                switch (type)
                {
                    case CellType.Numeric:
                        return cell.NumericCellValue;
                    case CellType.String:
                        return cell.StringCellValue;
                    case CellType.Boolean:
                        return cell.BooleanCellValue;
                    case CellType.Error:
                        return FormulaError.ForInt(cell.ErrorCellValue).String;
                    default:
                        return DBNull.Value;
                }
            }
        }
    }
}
