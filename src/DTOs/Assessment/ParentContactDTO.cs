namespace LanvoVik.DTOs.Assessment;

/// <summary>
/// A stored parent contact: the create fields plus the id.
/// </summary>
public class ParentContactDTO : ParentContactCreateDTO
{
    public int ParentContactId { get; set; }
}
