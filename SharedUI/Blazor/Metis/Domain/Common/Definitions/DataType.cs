namespace Metis.Domain.Common.Definitions
{
    /// <summary>
    /// The data type of a grid column, which picks its cell editor, how it sorts and how its totals
    /// add up. The second names are the same types as the cell editors name them.
    /// </summary>
    public enum DataType
    {
        Text,
        LargeText,
        Integer,
        Entero = Integer,
        Int = Integer,
        Double,
        NumeroDoble = Double,
        Decimal,
        NumeroDecimal = Decimal,
        Money,
        Dinero = Money,
        Percentage,
        Boolean,
        DateTime,
        DatePicker = DateTime,
        CatalogItem,
        DropDownList = CatalogItem,
        MultiSelect
    }
}
