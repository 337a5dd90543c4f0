using System.Globalization;
using Metis.Domain.Common;
using Metis.Domain.Common.Definitions;

namespace Metis.Domain.Grid
{
    /// <summary>
    /// The value of a multiple (grid) control: its columns, its rows of cells, the actions on rows
    /// and on the grid, and its order. Read from the control's value (JSON) and auto-saved the same way.
    /// </summary>
    public class MetisGridVm
    {
        public string RowTypeKey { get; set; }
        public List<MetisColumn> Columns { get; set; } = new List<MetisColumn>();
        public List<MetisRowDto> Rows { get; set; } = new List<MetisRowDto>();
        public List<ActionButton> RowActions { get; set; } = new List<ActionButton>();
        public List<ActionButton> GlobalActions { get; set; } = new List<ActionButton>();
        public List<OrderByColumn> OrderByColumns { get; set; } = new List<OrderByColumn>();
        public bool OnLineEdit { get; set; }
        public bool IsRecoveryGrid { get; set; }

        /// <summary>
        /// A grid is dirty while any row holds an edit not yet saved.
        /// </summary>
        public bool Dirty => Rows.Any(r => r.Dirty);

        /// <summary>
        /// Checks every cell of every row against its column; true when all rows are valid.
        /// </summary>
        public async Task<bool> ValidateRows()
        {
            var valid = true;
            foreach (var row in Rows)
                valid &= await row.ValidateCellsAsync(Columns);
            return valid;
        }

        /// <summary>
        /// The messages of the invalid cells, one line each, with their row number and column name.
        /// </summary>
        public string GetValidationGridMessage()
        {
            var lines = new List<string>();
            for (var i = 0; i < Rows.Count; i++)
                foreach (var cell in Rows[i].Attributes.Where(a => !a.Valid))
                {
                    var column = Columns.Find(c => c.KeyAlias == cell.Key);
                    lines.Add($"Row {i + 1}, {column?.Name ?? cell.Key}: {cell.ValidationMessage}");
                }
            return lines.Count == 0 ? null : string.Join(Environment.NewLine, lines);
        }
    }

    /// <summary>
    /// One row of a grid: its node, its cells (by column key alias) and its state while edited.
    /// </summary>
    public class MetisRowDto
    {
        public int Oid { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string UniqueKey { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The row's identity on the page while it is shown (rows keep it when moved).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Guid Uid { get; } = Guid.NewGuid();
        public List<CeldValue> Attributes { get; set; } = new List<CeldValue>();
        public List<ActionButton> EditGridActions { get; set; } = new List<ActionButton>();
        public List<MColum> Columns { get; set; } = new List<MColum>();
        public Message[] Messages { get; set; }
        public bool EditableRow { get; set; }
        public bool AddedAsNew { get; set; }
        public bool MethodLoaded { get; set; }
        public bool ActionIsExecuting { get; set; }

        public bool Dirty => Attributes.Any(a => a.Dirty);

        public bool IsRowValid()
        {
            return Attributes.All(a => a.Valid);
        }

        /// <summary>
        /// Takes the edited values as the row's values: the row is clean again.
        /// </summary>
        public void Undirty()
        {
            foreach (var cell in Attributes.Where(a => a.Dirty))
            {
                cell.Value = cell.EditedValue;
                cell.Dirty = false;
            }
        }

        /// <summary>
        /// Checks each cell against its column: required, length (text) and range (numbers).
        /// The value checked is the edited one when the cell is dirty.
        /// </summary>
        public Task<bool> ValidateCellsAsync(List<MetisColumn> columns)
        {
            foreach (var cell in Attributes)
            {
                var column = columns?.Find(c => c.KeyAlias == cell.Key);
                if (column != null)
                    cell.Validate(column);
            }
            return Task.FromResult(IsRowValid());
        }
    }

    /// <summary>
    /// The short form of a column a row carries when it is saved.
    /// </summary>
    public class MColum
    {
        public string Key { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One cell: the stored value, the value being edited, and whether it is valid.
    /// </summary>
    public class CeldValue
    {
        public string Key { get; set; }
        public object Value { get; set; }
        public object EditedValue { get; set; }
        public bool Dirty { get; set; }
        public bool Valid { get; set; } = true;
        public string ValidationMessage { get; set; }

        public string GetValidationStyle()
        {
            return Valid ? "" : "e-error";
        }

        /// <summary>
        /// True when the edited value, read as T, differs from the stored value.
        /// </summary>
        public bool IsValueChanged<T>()
        {
            return !Equals(Read<T>(EditedValue), Read<T>(Value));
        }

        private static object Read<T>(object value)
        {
            var text = value?.ToString();
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                return Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return text;
            }
        }

        internal void Validate(MetisColumn column)
        {
            var value = (Dirty ? EditedValue : Value)?.ToString();
            Valid = true;
            ValidationMessage = null;
            if (column.Required && string.IsNullOrWhiteSpace(value))
            {
                Fail("Required Field");
                return;
            }
            if (string.IsNullOrEmpty(value))
                return;
            switch (column.DataType)
            {
                case DataType.Integer:
                case DataType.Double:
                case DataType.Money:
                case DataType.Percentage:
                    if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var number))
                        Fail("Enter a number");
                    else if (double.TryParse(column.MinValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var min) && number < min)
                        Fail($"Min Value is {column.MinValue}");
                    else if (double.TryParse(column.MaxValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var max) && number > max)
                        Fail($"Max Value is {column.MaxValue}");
                    break;
                case DataType.Text:
                case DataType.LargeText:
                    if (int.TryParse(column.MaxLength, out var maxLength) && maxLength > 0 && value.Length > maxLength)
                        Fail($"This field cannot be longer than {maxLength} characters.");
                    break;
            }
        }

        private void Fail(string message)
        {
            Valid = false;
            ValidationMessage = message;
        }
    }

    /// <summary>
    /// One column of a grid and the rules of its cells.
    /// </summary>
    public class MetisColumn
    {
        public string Key { get; set; }
        public string KeyAlias { get; set; }
        public string Name { get; set; }
        public DataType DataType { get; set; }
        public string DecimalDigits { get; set; }
        public bool Required { get; set; }
        public bool ReadOnly { get; set; }
        public bool Visible { get; set; } = true;
        public string MaxLength { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string Style { get; set; }
        public string SortByDirection { get; set; }
        public List<CatItem> Catalog { get; set; } = new List<CatItem>();
        public List<string> Validators { get; set; } = new List<string>();
    }

    /// <summary>
    /// One entry of a catalog column (the drop-down of its cells).
    /// </summary>
    public class CatItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A button of a grid (global) or of a row: its key, the method it opens (DisplayKey) and the
    /// context it opens it in.
    /// </summary>
    public class ActionButton
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string DisplayKey { get; set; }
        public string Icon { get; set; }
        public bool Enabled { get; set; } = true;
        public int Oid { get; set; }
        public string Identity { get; set; }
        public string XPath { get; set; }
        public int RowIndex { get; set; }
    }

    /// <summary>
    /// The order of a grid: a column key and "a" (ascending) or "d".
    /// </summary>
    public class OrderByColumn
    {
        public string Key { get; set; }
        public string Direction { get; set; }
    }
}
