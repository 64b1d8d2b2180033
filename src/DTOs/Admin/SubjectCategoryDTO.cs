namespace LanvoVik.DTOs.Admin
{
    /// <summary>
    /// One subject as the admin portal lists and saves it. SubjectId 0 marks a new subject; the
    /// save writes the id it gets back into SubjectId.
    /// </summary>
    public class SubjectCategoryDTO
    {
        public int SubjectId { get; set; }
        public string SubjectCode { get; set; } = string.Empty;
        public string SubjectName { get; set; } = string.Empty;
        public string Level { get; set; } = string.Empty;
        public bool IsCompulsory { get; set; }
        public bool IsActive { get; set; }
    }
}
