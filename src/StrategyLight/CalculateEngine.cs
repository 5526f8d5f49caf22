/*
 * Runs a calculation held in a spreadsheet workbook. The constructor resolves the workbook path,
 * rejects paths outside the configured core folder and missing files, and opens the workbook with
 * Aspose.Cells. It then looks up the named ranges InputData and OutputData. Execute writes the
 * input table into the input range, recalculates all formulas and exports the output range as a
 * DataTable. The string overload converts text to and from tables, with line feeds separating rows
 * and semicolons separating items. Every failure goes through Error, which logs it and throws a
 * CalculateException.
 */
using System;
using System.Text;
using System.Data;
using Aspose.Cells;
using System.IO;

namespace StrategyLight
{
    public class CalculateEngine
    {
        private const string _inputRegionName = "InputData";

        private const string _outputRegionName = "OutputData";

        /// <summary>
        /// Row separator for the string form of a table.
        /// </summary>
        private const char _newRow = '\n';

        /// <summary>
        /// Item separator. It follows every item, including the last one in a row.
        /// </summary>
        private const char _newCol = ';';

        private string _calculationCore;

        public string CalculationCore
        {
            get { return _calculationCore; }
            private set { _calculationCore = value; }
        }
        
        private Workbook _workbook;

        private Range _inputRng;

        private Range _outputRng;

        /// <summary>
        /// create calc. engine
        /// </summary>
        /// <param name="calculationCore">
        /// path of wb. contains: input and output region
        /// </param>
        public CalculateEngine(string calculationCore)
        {
            // Relative names are based on the configured folder, and rooted paths are used as
            // given.
            if (!Path.IsPathRooted(calculationCore))
            {
                CalculationCore = Path.Combine(Config.Instance.CalculationCorePath, calculationCore);
            }
            else
            {
                CalculationCore = calculationCore;
            }
            // the core must lie inside the configured folder
            string coreFolder = Path.GetFullPath(Path.Combine(Config.Instance.CalculationCorePath, ".")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments, so a core folder of C:\Cores with the name
            // "..\x.xls" becomes C:\x.xls and is rejected. The trailing separator stops a sibling
            // folder such as C:\Cores2 from matching. The comparison is ordinal, so it is
            // case-sensitive.
            if (!Path.GetFullPath(CalculationCore).StartsWith(coreFolder, StringComparison.Ordinal) || !File.Exists(CalculationCore))
            {   
                // Error throws, so a rejected path never reaches the workbook code or the log line
                // below.
                Error("Invalid calculation core '" + CalculationCore + "'");
            }
            else {
                _workbook = new Workbook();
                _workbook.Open(CalculationCore);
                _inputRng = _workbook.Worksheets.GetRangeByName(_inputRegionName);
                // A missing range name comes back as null here and aborts the constructor.
                if (_inputRng == null)
                {
                    Error("Invalid or not existing region with name '" + _inputRegionName + "'");
                }
                _outputRng = _workbook.Worksheets.GetRangeByName(_outputRegionName);
                if (_outputRng == null)
                {
                    Error("Invalid or not existing region with name '" + _outputRegionName + "'");
                }
            }
            Config.Instance.Log.Info("Create calculation engine '" + CalculationCore + "'");
        }

        /// <summary>
        /// start calculation from data as string
        /// </summary>
        /// <param name="inputData">
        /// data as string
        /// </param>
        /// <returns>
        /// output data as string
        /// </returns>
        public string Execute(string inputData)
        {
            // Trailing line feeds are stripped so a final newline does not add an empty row. Null
            // input gives a null table, so no inputs are written, but the workbook is still
            // recalculated.
            return GetText(Execute(CreateTable(inputData?.Trim(_newRow))));
        }

        /// <summary>
        /// start calculation 
        /// </summary>
        /// <param name="inputTbl">
        /// input table
        /// </param>
        /// <returns>
        /// output table
        /// </returns>
        public DataTable Execute(DataTable inputTbl) {
            DataTable outputTbl = null;
            // The guard avoids building the text of the whole table when info logging is off.
            if (Config.Instance.Log.IsInfoEnabled) {
                Config.Instance.Log.Info("Execute");
                Config.Instance.Log.Info(" Input '" + GetText(inputTbl) + "'");
            }
            try
            {
                if (inputTbl != null)
                {
                    // set values from input message to input region
                    int rows = _inputRng.RowCount > inputTbl.Rows.Count ? inputTbl.Rows.Count : _inputRng.RowCount;
                    int cols = _inputRng.ColumnCount > inputTbl.Columns.Count ? inputTbl.Columns.Count : _inputRng.ColumnCount;
                    for (int i = 0; i < rows; i++)
                    {
                        for (int k = 0; k < cols; k++)
                        {
                            // Table row i and column k go to the cell at that offset from the
                            // range's top-left corner.
                            _inputRng.Worksheet.Cells[_inputRng.FirstRow + i, _inputRng.FirstColumn + k].PutValue(inputTbl.Rows[i][k]);
                        }
                    }
                }
                // Must run after the inputs are written so the output formulas reflect them.
                _workbook.CalculateFormula();
                // read result from output region
                outputTbl = _outputRng.ExportDataTable();
                // The returned table gets a name because a DataTable must be named before it can
                // be serialized as XML for the web service response.
                outputTbl.TableName = _outputRegionName;
            }
            catch (Exception ex) {
                // The error is logged and rethrown as a CalculateException with the same message,
                // so the output logging and the return below are skipped.
                Error(ex.Message);
            }
            if (Config.Instance.Log.IsInfoEnabled)
            {
                Config.Instance.Log.Info(" Output '" + GetText(outputTbl) + "'");
            }
            return outputTbl;
        }

        /// <summary>
        /// convert DataTable to string
        /// </summary>
        /// <param name="tbl">
        /// </param>
        private string GetText(DataTable tbl) {
            if (tbl == null)
            {
                return null;
            }
            StringBuilder txt = new StringBuilder();
            foreach (DataRow r in tbl.Rows)
            {
                for (int i = 0; i < tbl.Columns.Count; i++)
                {
                    // Writes two rows [1,2] and [3,4] as "1;2;\n3;4;\n".
                    txt.Append(r[i]);
                    txt.Append(_newCol);
                }
                txt.Append(_newRow);
            }
            return txt.ToString();
        }

        /// <summary>
        /// convert string to DataTable
        /// </summary>
        /// <param name="data">
        /// </param>
        private DataTable CreateTable(string data)
        {
            if (data == null) {
                return null;
            }
            DataTable tbl = new DataTable();
            string[] rows = data.Split(_newRow);
            tbl.BeginLoadData();
            for (int i = 0; i < rows.Length; i++)
            {
                // create columns
                string[] cols = rows[i].Trim(_newCol).Split(_newCol);
                // Columns grow to the widest row seen so far and are named "0", "1" and so on.
                // Shorter rows leave their remaining items empty.
                if (tbl.Columns.Count < cols.Length) {                    
                    for (int k = tbl.Columns.Count; k < cols.Length; k++) {
                        tbl.Columns.Add(tbl.Columns.Count.ToString(), typeof(object));
                    }
                }
                // add row: numbers as numbers, empty items as blanks, other items as text
                object[] values = new object[cols.Length];
                for (int k = 0; k < cols.Length; k++)
                {
                    double number;
                    // Numbers are stored as double, non-empty text as string, and empty items stay
                    // null. For example, "5;;abc" becomes 5.0, null, "abc".
                    if (double.TryParse(cols[k], out number))
                    {
                        values[k] = number;
                    }
                    else if (cols[k].Length > 0)
                    {
                        values[k] = cols[k];
                    }
                }
                // The table has no primary key, so each call adds a new row.
                tbl.LoadDataRow(values, true);
            }
            tbl.EndLoadData();
            return tbl;
        }

        /// <summary>
        /// show and throw error
        /// </summary>
        /// <param name="msg">
        /// error</param>
        private void Error(string msg) {
            // The error is logged before the exception is thrown, so the caller never gets a
            // return value from Error.
            Config.Instance.Log.Error(msg);
            throw new CalculateException(msg);
        }
                
    }

    /// <summary>
    /// calculate exception
    /// </summary>
    public class CalculateException : Exception
    {
        /// <summary>
        /// exception with error message
        /// </summary>
        /// <param name="msg"></param>
        public CalculateException(string msg) : base(msg) { }
    }

}
