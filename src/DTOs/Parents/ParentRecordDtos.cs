namespace LanvoVik.DTOs.Parents
{
    /// <summary>
    /// One parent record. StudentCount is the number of pupils linked to the parent.
    /// </summary>
    public class ParentDTO
    {
        public int ParentId { get; set; }
        public string ParentNumber { get; set; } = string.Empty;
        public string ParentName { get; set; } = string.Empty;
        public string? PhoneNumber { get; set; }
        public string? AlternativePhone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public string? NationalId { get; set; }
        public string? Occupation { get; set; }
        public string? Status { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public int StudentCount { get; set; }
    }

    /// <summary>
    /// One parent-student link, with the pupil's and the parent's details side by side.
    /// ParentStatus is the parent's own status, RelationshipStatus that of the link.
    /// </summary>
    public class ParentStudentDTO
    {
        public int ParentStudentId { get; set; }
        public int ParentId { get; set; }
        public string ParentNumber { get; set; } = string.Empty;
        public string StudentNumber { get; set; } = string.Empty;
        public int? StudentId { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? ParentName { get; set; }
        public string? Relationship { get; set; }
        public string? PhoneNumber { get; set; }
        public string? AlternativePhone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public bool IsPrimary { get; set; }
        public bool CanReceiveSMS { get; set; }
        public bool CanReceiveEmail { get; set; }
        public string? ParentStatus { get; set; }
        public string? RelationshipStatus { get; set; }
    }

    /// <summary>
    /// Edits a parent's own details; ParentId is taken from the route, not the body.
    /// </summary>
    public class UpdateParentDTO
    {
        public int ParentId { get; set; }
        public string ParentName { get; set; } = string.Empty;
        public string? PhoneNumber { get; set; }
        public string? AlternativePhone { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public string? NationalId { get; set; }
        public string? Occupation { get; set; }
    }
}
