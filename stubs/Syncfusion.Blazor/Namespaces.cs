// Stand-in for Syncfusion.Blazor (not served): namespaces the library imports and uses no type of.
namespace Syncfusion.Blazor.Grids { }
namespace Syncfusion.Blazor.Buttons { }
