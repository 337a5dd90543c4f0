using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Metis.Domain.Configuration.Catalog;
using Metis.WebUI.Shared.Common;

namespace Metis.Domain.Common.Controls
{
    /// <summary>
    /// How a method shows its controls.
    /// </summary>
    public enum MethodViewMode
    {
        Editable,
        ReadOnly,
        Input
    }

    /// <summary>
    /// A value change of a control: the new value, and whether it comes from recovered (auto-saved) data.
    /// </summary>
    public class ControlValueEventArg : EventArgs
    {
        public string Value { get; set; }
        public bool IsRecovering { get; set; }
    }

    /// <summary>
    /// A cascade link of a control (trigger or listener) to another control of the method, by key.
    /// </summary>
    public class CascadeEvent
    {
        public string ControlKey { get; set; }
    }

    /// <summary>
    /// What every control of a method definition is: its identity in the method and its place in the model.
    /// </summary>
    public class Control
    {
        public int Oid { get; set; }
        public int MethodOid { get; set; }
        public string Key { get; set; }
        public string Type { get; set; }
        public string DataType { get; set; } = "STRING";
        public string DisplayName { get; set; }
        public string Xpath { get; set; }
        public string AttributeKey { get; set; }
        public string ActionInfoKey { get; set; }
    }

    /// <summary>
    /// One control of a method (api/method): its definition, its current value and validation state,
    /// and the controls that observe it. The JSON "type" picks the kind ({Type}Control).
    /// </summary>
    [JsonConverter(typeof(ControlJsonConverter))]
    public class BaseControl : Control
    {
        private readonly List<BaseControl> _observers = new List<BaseControl>();

        public event EventHandler<ControlValueEventArg> ValueChanged;

        public string Prefix { get; set; }
        public string ClientId => $"{GetPrefix()}_{Key}";
        public string ValueString { get; set; }
        public object DefaultValue { get; set; }
        public MControlValue ControlValue { get; set; }
        public bool Required { get; set; }
        public bool ReadOnly { get; set; }
        public MethodViewMode ViewMode { get; set; }
        public string HintText { get; set; }
        public bool HasHintText => !string.IsNullOrWhiteSpace(HintText);
        public string Text { get; set; }
        public string Style { get; set; }
        public string Width { get; set; }
        public string XmlConfig { get; set; }
        public string XmlActionInfo { get; set; }
        public string CustomJSCode { get; set; }
        public string ListKind { get; set; } = "";
        [JsonIgnore] public string ReadOnlyValue { get; set; }
        public List<CascadeEvent> Triggers { get; set; } = new List<CascadeEvent>();
        public List<CascadeEvent> Listeners { get; set; } = new List<CascadeEvent>();

        [JsonIgnore] public bool Loaded { get; set; }
        [JsonIgnore] public bool IsLoading { get; set; }
        [JsonIgnore] public bool IsValidControl { get; set; } = true;
        [JsonIgnore] public string ValidationErrorMessage { get; set; }
        [JsonIgnore] public bool IsRecoveringData { get; set; }
        [JsonIgnore] public string RecoveredData { get; set; }

        public int DecimalDigits { get; set; }
        [JsonIgnore] public string ValueDecimalStr { get; set; } = "";
        [JsonIgnore] public decimal? ValueDecimal { get; set; }

        protected virtual string FormatPattern => "N" + DecimalDigits;

        /// <summary>
        /// The raw number (ValueDecimalStr) shown in the control's format; text that is no number stays as it is.
        /// </summary>
        public string GetFormattedStringValue()
        {
            if (!decimal.TryParse(ValueDecimalStr, NumberStyles.Any, CultureInfo.CurrentCulture, out var number))
                return ValueDecimalStr ?? "";
            ValueDecimal = number;
            return number.ToString(FormatPattern, CultureInfo.CurrentCulture);
        }

        public void SetFormattedValue()
        {
            ValueString = GetFormattedStringValue();
        }

        /// <summary>
        /// The text shown as money (two or the control's decimal digits).
        /// </summary>
        public string StrToMoney(string value)
        {
            return decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out var number)
                ? number.ToString("C" + DecimalDigits, CultureInfo.CurrentCulture) : value ?? "";
        }

        public string GetPrefix()
        {
            return string.IsNullOrEmpty(Prefix) ? $"m{MethodOid}" : Prefix;
        }

        public bool IsRequired()
        {
            return Required;
        }

        public bool IsHeader()
        {
            return this is HeadingControl;
        }

        /// <summary>
        /// Checks the value against the definition (required, length) and keeps the outcome in
        /// IsValidControl and ValidationErrorMessage.
        /// </summary>
        public virtual bool IsValid()
        {
            if (Required && ViewMode == MethodViewMode.Editable && string.IsNullOrWhiteSpace(ValueString))
                return SetValidateControl(false, ""); // the page shows its localized "is required"
            return SetValidateControl(true, "");
        }

        public bool SetValidateControl(bool valid, string message)
        {
            IsValidControl = valid;
            ValidationErrorMessage = message;
            return valid;
        }

        public void SetValidation(bool valid, string message)
        {
            SetValidateControl(valid, message);
        }

        /// <summary>
        /// The value as its data type (number, integer, flag), else the text.
        /// </summary>
        public virtual object GetValueByType()
        {
            switch (DataType?.ToUpperInvariant())
            {
                case "MONEY":
                case "NUMERIC":
                    return decimal.TryParse(ValueDecimalStr ?? ValueString, NumberStyles.Any, CultureInfo.CurrentCulture, out var number) ? number : 0m;
                case "INTEGER":
                    return int.TryParse(ValueString, NumberStyles.Any, CultureInfo.CurrentCulture, out var integer) ? integer : 0;
                default:
                    return ValueString ?? "";
            }
        }

        public T GetStrongValueByType<T>(T defaultValue)
        {
            try
            {
                return (T)Convert.ChangeType(GetValueByType(), typeof(T), CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The text auto-save keeps for this control.
        /// </summary>
        public virtual string GetStoreData()
        {
            return ValueString;
        }

        /// <summary>
        /// Lets the observer reload when this control's value changes.
        /// </summary>
        public void Subscribe(BaseControl observer)
        {
            if (observer != null && observer != this && !_observers.Contains(observer))
                _observers.Add(observer);
        }

        /// <summary>
        /// Tells the observers (triggered and listening controls) the new value.
        /// </summary>
        public Task NotifyValueChanged()
        {
            foreach (var observer in _observers.ToList())
                observer.RaiseValueChanged(ValueString);
            return Task.CompletedTask;
        }

        public void RaiseValueChanged(string value, bool isRecovering = false)
        {
            ValueChanged?.Invoke(this, new ControlValueEventArg { Value = value, IsRecovering = isRecovering });
        }
    }

    /// <summary>
    /// Reads a control as the kind its "type" names (Text → TextControl); an unknown kind stays a BaseControl,
    /// which the form shows with its not-implemented control.
    /// </summary>
    public class ControlJsonConverter : JsonConverter<BaseControl>
    {
        public override BaseControl Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            string type = null;
            foreach (var property in document.RootElement.EnumerateObject())
                if (property.Name.Equals("type", StringComparison.OrdinalIgnoreCase) && property.Value.ValueKind == JsonValueKind.String)
                    type = property.Value.GetString();
            var kind = type == null ? null : typeof(BaseControl).Assembly.GetType($"{typeof(BaseControl).Namespace}.{type}Control", false, true);
            if (kind == null || !typeof(BaseControl).IsAssignableFrom(kind))
                kind = typeof(NotImplementedKind);
            return (BaseControl)document.RootElement.Deserialize(kind, options);
        }

        public override void Write(Utf8JsonWriter writer, BaseControl value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, value.GetType() == typeof(BaseControl) ? typeof(NotImplementedKind) : value.GetType(), options);
        }

        private sealed class NotImplementedKind : BaseControl { }
    }

    /// <summary>
    /// The controls the user types a value into.
    /// </summary>
    public class InputControlBase : BaseControl
    {
        public int MaxLength { get; set; }
        public int MinLength { get; set; }
        public bool Encrypted { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }

        public override bool IsValid()
        {
            if (!base.IsValid())
                return false;
            if (MaxLength > 0 && (ValueString?.Length ?? 0) > MaxLength)
                return SetValidateControl(false, $"This field cannot be longer than {MaxLength} characters.");
            return true;
        }
    }

    public class TextControl : InputControlBase { }
    public class TextAreaControl : InputControlBase { }
    public class UrlControl : InputControlBase { }
    public class EmailControl : InputControlBase { }
    public class XmlControl : InputControlBase { }
    public class HtmlControl : InputControlBase
    {
        public string Height { get; set; }
    }
    public class TextOnlyControl : BaseControl { }
    public class HiddenControl : BaseControl { }
    public class SeparatorControl : BaseControl { }
    public class HeadingControl : BaseControl
    {
        public bool Collapsed { get; set; }
    }
    public class NoInteractiveControl : BaseControl { }
    public class ReadOnlyControl : NoInteractiveControl { }
    public class ReportControl : NoInteractiveControl
    {
        public string ReportDisplayKey { get; set; }
        public string INodeId { get; set; }
        public string CoNodes { get; set; }
    }
    public class NumericControl : InputControlBase { }
    public class IntegerControl : InputControlBase
    {
        /// <summary>Plain digits: the integer's input is a number input, which takes no group separators.</summary>
        protected override string FormatPattern => "F0";
    }
    public class PercentageControl : InputControlBase { }
    public class MoneyControl : InputControlBase
    {
        protected override string FormatPattern => "C" + DecimalDigits;
    }
    public class DatePickerControl : InputControlBase { }
    public class DateTimeControl : InputControlBase { }
    public class DateRangeControl : InputControlBase { }
    public class TimePickerControl : BaseControl { }
    public class TreeControl : BaseControl { }
    public class FileControl : BaseControl
    {
        public long MaxLengthFile { get; set; }
        public List<string> AllowedExtensions { get; set; } = new List<string>();
    }
    public class MethodControl : NoInteractiveControl { }

    /// <summary>
    /// A grid of rows (its value is the grid's JSON); the grid editor sets its validity from its rows.
    /// </summary>
    public class MultipleControl : BaseControl
    {
        public string GridKind { get; set; } = "Grid";
        public string MethodKey { get; set; }
        public bool SilentReload { get; set; }

        public override bool IsValid()
        {
            return IsValidControl;
        }

        public void SetValidationMessageGrid(string message)
        {
            ValidationErrorMessage = message;
        }
    }

    public class CheckboxControl : InputControlBase { }
    public class SwitchControl : InputControlBase { }
    public class RadioControl : BaseControl { }
    public class SelectControl : BaseControl
    {
        public bool IsFindList => ListKind?.Equals("find", StringComparison.OrdinalIgnoreCase) == true;
        public string SearchToken { get; set; }
        public int MinChar { get; set; }
        public bool SilentReload { get; set; }
    }
    public class MultipleSelectControl : BaseControl
    {
        [JsonIgnore] public List<SelectListItem> Values { get; set; } = new List<SelectListItem>();
    }
}
