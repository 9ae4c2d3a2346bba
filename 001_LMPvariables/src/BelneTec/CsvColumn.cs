using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelneTec
{
    /// <summary>
    /// One column of a CSV source. The first non-empty cell sets the Type: a number (with '.' decimals) makes it
    /// FLOAT, a date (Italian or ISO form) TIME, anything else STRING. Only the list of that type is filled, one
    /// entry a row; an empty cell or one of another type keeps its row with a blank entry (0, no date, "") and is
    /// listed in nullValues. A numeric abscissa may later get a time list too (ChartDataManager.SetAbscissa).
    /// selected holds the rows that the filters keep: FilterBy() applies the Category's own filter, FilterBy(rows)
    /// keeps just those rows in the Type's list (and the percentages) and remembers them in selected, so a row of
    /// the other lists is found through selected.
    /// </summary>
    [Serializable]
    public class CsvColumn
    {
        static readonly CultureInfo Italian = CultureInfo.GetCultureInfo("it-IT");

        public string Header { get; protected set; }
        public Category Category = new Category();
        public CsvColumnType Type = CsvColumnType.UNKNOWN;

        public List<DateTime> time = new List<DateTime>();
        public List<float> numeric = new List<float>();
        public List<string> alphanumeric = new List<string>();
        public List<float> percentage = new List<float>();
        public List<int> selected = new List<int>();
        public List<int> nullValues = new List<int>();

        /// <summary>
        /// [0] the smallest and [1] the largest number of the column (both 0 when it has none).
        /// </summary>
        public float[] Size { get; protected set; } = new float[2];

        private int rows;

        public CsvColumn(string header)
        {
            Header = header;
            Category.Header = Category.Label = header;
        }

        public void Add(string raw)
        {
            raw = (raw ?? "").Trim();
            CsvColumnType cellType = raw.Length == 0 ? CsvColumnType.UNKNOWN
                : ParseFloat(raw, out _) ? CsvColumnType.FLOAT
                : ParseTime(raw, out _) ? CsvColumnType.TIME
                : CsvColumnType.STRING;
            if (Type == CsvColumnType.UNKNOWN)
                Type = cellType;

            int row = rows++;
            // Leading empty cells get their blank entries once the type is known.
            if (Type != CsvColumnType.UNKNOWN) while (Count < row) AddBlank();

            bool ok = cellType != CsvColumnType.UNKNOWN && (cellType == Type || Type == CsvColumnType.STRING);
            if (!ok)
            {
                nullValues.Add(row);
                if (Type != CsvColumnType.UNKNOWN) AddBlank();
            }
            else if (Type == CsvColumnType.FLOAT) { ParseFloat(raw, out float f); numeric.Add(f); }
            else if (Type == CsvColumnType.TIME) { ParseTime(raw, out DateTime d); time.Add(d); }
            else alphanumeric.Add(raw);
            selected.Add(row);
        }

        /// <summary>
        /// Takes the given rows (indexes at reading time) out of every list of the column.
        /// </summary>
        public void Remove(List<int> rowsToRemove)
        {
            foreach (int r in rowsToRemove.Distinct().OrderByDescending(x => x))
            {
                if (r < time.Count) time.RemoveAt(r);
                if (r < numeric.Count) numeric.RemoveAt(r);
                if (r < alphanumeric.Count) alphanumeric.RemoveAt(r);
                if (r < percentage.Count) percentage.RemoveAt(r);
            }
            selected = Enumerable.Range(0, Count).ToList();
        }

        /// <summary>
        /// Sets selected to the rows that pass the Category's filter; with NONE every row passes.
        /// </summary>
        public void FilterBy()
        {
            string[] values = (Category.filterValue ?? "").Split(new[] { "&&" }, StringSplitOptions.None);
            string a = values[0], b = values.Length > 1 ? values[1] : a;
            selected = new List<int>();
            for (int i = 0; i < Count; i++)
            {
                int? ca = Compare(i, a), cb = Compare(i, b);
                bool keep;
                switch (Category.filterOperator)
                {
                    case FilterOperator.NONE: keep = true; break;
                    case FilterOperator.EQUAL: keep = ca == 0; break;
                    case FilterOperator.LESS: keep = ca < 0; break;
                    case FilterOperator.LESS_EQUAL: keep = ca <= 0; break;
                    case FilterOperator.GREATER: keep = ca > 0; break;
                    case FilterOperator.GREATER_EQUAL: keep = ca >= 0; break;
                    case FilterOperator.BETWEEN: keep = ca > 0 && cb < 0; break;
                    case FilterOperator.BETWEEN__EQUAL: keep = ca >= 0 && cb <= 0; break;
                    default: keep = false; break;
                }
                if (keep) selected.Add(i);
            }
        }

        /// <summary>
        /// Keeps only the given rows, in that order, in the list of the column's Type and in the percentages.
        /// </summary>
        public void FilterBy(List<int> rowsToKeep)
        {
            selected = new List<int>(rowsToKeep);
            switch (Type)
            {
                case CsvColumnType.FLOAT: numeric = Pick(numeric, rowsToKeep); break;
                case CsvColumnType.TIME: time = Pick(time, rowsToKeep); break;
                case CsvColumnType.STRING: alphanumeric = Pick(alphanumeric, rowsToKeep); break;
            }
            if (percentage.Count > 0) percentage = Pick(percentage, rowsToKeep);
        }

        public void CalcSize()
        {
            Size = numeric.Count == 0 ? new float[2] : new[] { numeric.Min(), numeric.Max() };
        }

        public CsvColumn DeepCopy()
        {
            CsvColumn copy = (CsvColumn)MemberwiseClone();
            copy.Category = Category.DeepCopy();
            copy.time = new List<DateTime>(time);
            copy.numeric = new List<float>(numeric);
            copy.alphanumeric = new List<string>(alphanumeric);
            copy.percentage = new List<float>(percentage);
            copy.selected = new List<int>(selected);
            copy.nullValues = new List<int>(nullValues);
            copy.Size = (float[])Size.Clone();
            return copy;
        }

        /// <summary>
        /// Number of rows in the list of the column's Type.
        /// </summary>
        private int Count => Type == CsvColumnType.FLOAT ? numeric.Count : Type == CsvColumnType.TIME ? time.Count
            : Type == CsvColumnType.STRING ? alphanumeric.Count : 0;

        private void AddBlank()
        {
            if (Type == CsvColumnType.FLOAT) numeric.Add(0);
            else if (Type == CsvColumnType.TIME) time.Add(default);
            else if (Type == CsvColumnType.STRING) alphanumeric.Add("");
        }

        /// <summary>
        /// Compares row i with a filter value: null when the value can't be read as the column's type.
        /// </summary>
        private int? Compare(int i, string value)
        {
            value = value.Trim();
            switch (Type)
            {
                case CsvColumnType.FLOAT: return ParseFloat(value, out float f) ? numeric[i].CompareTo(f) : null;
                case CsvColumnType.TIME: return ParseTime(value, out DateTime d) ? time[i].CompareTo(d) : null;
                case CsvColumnType.STRING: return string.Compare(alphanumeric[i], value, StringComparison.OrdinalIgnoreCase);
            }
            return null;
        }

        private static List<T> Pick<T>(List<T> list, List<int> rowsToKeep) => rowsToKeep.Where(r => r < list.Count).Select(r => list[r]).ToList();

        private static bool ParseFloat(string s, out float f) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);

        private static bool ParseTime(string s, out DateTime d) => DateTime.TryParse(s, Italian, DateTimeStyles.None, out d);
    }
}
