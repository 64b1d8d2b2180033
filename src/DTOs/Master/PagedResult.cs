namespace LanvoVik.DTOs.Master
{
    /// <summary>
    /// One page of rows with the total row count reported by the procedure.
    /// </summary>
    public class PagedResult<T>
    {
        public List<T> Data { get; set; } = new();
        public int TotalCount { get; set; }
    }
}
