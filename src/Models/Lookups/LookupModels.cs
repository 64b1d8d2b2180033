namespace LanvoVik.Models.Lookups
{
    /// <summary>
    /// One department in a pick-list: its id and name.
    /// </summary>
    public class DepartmentLookup
    {
        public int Id { get; set; }
        public string Department { get; set; } = string.Empty;
    }

    /// <summary>
    /// One role in a pick-list: its id and name.
    /// </summary>
    public class RoleLookup
    {
        public int Id { get; set; }
        public string Role { get; set; } = string.Empty;
    }
}
