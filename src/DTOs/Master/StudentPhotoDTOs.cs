namespace LanvoVik.DTOs.Master
{
    /// <summary>
    /// One student in the photo grid; FullName, PhotoFileName and PhotoDirectory are computed in
    /// the service, not read from the database.
    /// </summary>
    public class StudentPhotoGridItemDTO
    {
        public int StudentId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string? OtherNames { get; set; }
        public string? Gender { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultHouse { get; set; }
        public string? Category { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string PhotoFileName { get; set; } = string.Empty;
        public string PhotoDirectory { get; set; } = string.Empty;
    }

    public class StudentPhotoGroupedDTO
    {
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string? Stream { get; set; }
        public string? Category { get; set; }
        public List<StudentPhotoGridItemDTO> Students { get; set; } = new();
    }

    /// <summary>
    /// The lists start empty; the service only adds to them.
    /// </summary>
    public class PhotoGridFilterOptionsDTO
    {
        public List<string> AcademicYears { get; set; } = new();
        public List<string> Terms { get; set; } = new();
        public List<string> Classes { get; set; } = new();
        public List<string> Streams { get; set; } = new();
        public List<string> Categories { get; set; } = new();
    }
}
