namespace Metis.WebUI.Shared.Home
{
    /// <summary>
    /// The methods a user may start from the New button (api/homemethods).
    /// </summary>
    public class MethodVm
    {
        public List<MethodDto> HomeMethodsDtos { get; set; } = new List<MethodDto>();
    }

    public class MethodDto
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
    }
}
