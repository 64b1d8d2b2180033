using System.Collections.Generic;

namespace LanvoVik.DTOs.Common
{
    /// <summary>
    /// One page of items together with the page number, page size and total count it was read with.
    /// </summary>
    public class PagedResultDTO<T>
    {
        public List<T> Items { get; set; } = new List<T>();
        public int PageNo { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
    }
}
