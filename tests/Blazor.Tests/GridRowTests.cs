using Bunit;
using Metis.Domain.Common.Definitions;
using Metis.Domain.Grid;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Shared.Methods.Controls.Grid;

namespace Blazor.Tests
{
    /// <summary>
    /// The rules of a grid control's rows (MetisGridVm): each cell is checked against its column, an
    /// edited cell by its edited value, and saving a row's edits makes it clean.
    /// </summary>
    public class GridRowTests
    {
        private static MetisGridVm Team(params object[][] rows) => new()
        {
            Columns =
            {
                new MetisColumn { KeyAlias = "Name", Name = "Name", DataType = DataType.Text, Required = true, MaxLength = "5" },
                new MetisColumn { KeyAlias = "Hours", Name = "Hours", DataType = DataType.Integer, MinValue = "1", MaxValue = "60" }
            },
            Rows = rows.Select(r => new MetisRowDto
            {
                Attributes = { new CeldValue { Key = "Name", Value = r[0] }, new CeldValue { Key = "Hours", Value = r[1] } }
            }).ToList()
        };

        [Fact]
        public async Task EachCellIsCheckedAgainstItsColumnAndTheMessageNamesRowAndColumn()
        {
            var grid = Team(new object[] { "Ana", 30 }, new object[] { "", 30 }, new object[] { "Roberto", 30 }, new object[] { "Luis", 0 }, new object[] { "Eva", 61 });

            Assert.False(await grid.ValidateRows());

            Assert.Equal(new[] { true, false, false, false, false }, grid.Rows.Select(r => r.IsRowValid()));
            var message = grid.GetValidationGridMessage();
            Assert.Contains("Row 2, Name: Required Field", message);
            Assert.Contains("Row 3, Name: This field cannot be longer than 5 characters.", message);
            Assert.Contains("Row 4, Hours: Min Value is 1", message);
            Assert.Contains("Row 5, Hours: Max Value is 60", message);
            Assert.DoesNotContain("Row 1", message);
        }

        [Fact]
        public async Task AnEditedCellIsCheckedByItsEditedValueAndSavingMakesTheRowClean()
        {
            var grid = Team(new object[] { "Ana", 30 });
            var hours = grid.Rows[0].Attributes[1];
            hours.EditedValue = "abc";
            hours.Dirty = true;

            Assert.True(grid.Dirty);
            Assert.False(await grid.ValidateRows());
            Assert.Equal("Enter a number", hours.ValidationMessage);
            Assert.Equal("e-error", hours.GetValidationStyle());

            hours.EditedValue = "45";
            Assert.True(await grid.ValidateRows());
            Assert.True(hours.IsValueChanged<int>());
            grid.Rows[0].Undirty();

            Assert.False(grid.Dirty);
            Assert.Equal("45", hours.Value);
            Assert.Null(grid.GetValidationGridMessage());
        }

        [Fact]
        public void AnItemChosenInANumberColumnsListEditsTheCell()
        {
            using var context = new BunitContext();
            context.Services.AddLocalization();
            var hours = new CeldValue { Key = "Hours", Value = 20 };
            var list = context.Render<MMGDropDown>(p => p
                .Add(d => d.ContentType, DataType.Integer)
                .Add(d => d.Catalogo, new List<CatItem> { new() { Key = "20", Value = "20", Text = "20 h" }, new() { Key = "40", Value = "40", Text = "40 h" } })
                .Add(d => d.Celda, hours)
                .Add(d => d.RowColumn, new MetisColumn { KeyAlias = "Hours", Name = "Hours", DataType = DataType.Integer }));

            list.Find("select").Change("40");

            Assert.True(hours.Dirty);
            Assert.Equal("40", hours.EditedValue);
        }

        [Fact]
        public void ClearingTheListOfARequiredNumberColumnEmptiesTheCellAndFailsIt()
        {
            using var context = new BunitContext();
            context.Services.AddLocalization();
            var hours = new CeldValue { Key = "Hours", Value = 20 };
            var list = context.Render<MMGDropDown>(p => p
                .Add(d => d.ContentType, DataType.Integer)
                .Add(d => d.Catalogo, new List<CatItem> { new() { Key = "20", Value = "20", Text = "20 h" } })
                .Add(d => d.Celda, hours)
                .Add(d => d.RowColumn, new MetisColumn { KeyAlias = "Hours", Name = "Hours", DataType = DataType.Integer, Required = true }));

            list.Find("select").Change("");

            Assert.Equal("", hours.EditedValue);
            Assert.False(hours.Valid);
            Assert.Equal("e-error", hours.GetValidationStyle());
        }
    }
}
