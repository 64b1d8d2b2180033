/*
 * Shapes for setting up assessments: a configuration is keyed by academic year, term, class and
 * subject, papers are linked to it, and components hang under each linked paper by
 * ConfigurationPaperId. Read shapes carry database ids, the saving username and audit dates. Save
 * shapes leave those audit fields out and make their own id nullable. AssessmentStructureDTO
 * returns a whole setup in one response. The copy, status and delete shapes serve single actions
 * on an existing configuration.
 */
namespace LanvoVik.DTOs.Assessment;

public class AssessmentConfigurationDTO
{
    public int AssessmentConfigurationId { get; set; }
    /// <summary>
    /// Empty-string defaults keep these fields non-null when a payload leaves them out.
    /// </summary>
    public string AcademicYear { get; set; } = "";
    public string Term { get; set; } = "";
    public string ClassName { get; set; } = "";
    public string SubjectCode { get; set; } = "";
    public bool IsActive { get; set; }
    public string? Username { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime ModifiedDate { get; set; }
}

public class AssessmentConfigurationSaveDTO
{
    public int? AssessmentConfigurationId { get; set; }
    public string AcademicYear { get; set; } = "";
    public string Term { get; set; } = "";
    public string ClassName { get; set; } = "";
    public string SubjectCode { get; set; } = "";
    /// <summary>
    /// Defaults to true, so a save that omits the flag yields an active configuration.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

public class AssessmentConfigurationPaperDTO
{
    public int ConfigurationPaperId { get; set; }
    public int AssessmentConfigurationId { get; set; }
    public int PaperId { get; set; }
    public string SubjectCode { get; set; } = "";
    public string PaperName { get; set; } = "";
    public int PaperOrder { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsActive { get; set; }
    public string? Username { get; set; }
    public DateTime ModifiedDate { get; set; }
}

public class AssessmentConfigurationPaperSaveDTO
{
    /// <summary>
    /// Null adds the paper to the configuration; a value updates the existing link.
    /// </summary>
    public int? ConfigurationPaperId { get; set; }
    public int AssessmentConfigurationId { get; set; }
    public int PaperId { get; set; }
    /// <summary>
    /// Defaults to 1 when the request omits it.
    /// </summary>
    public int DisplayOrder { get; set; } = 1;
    public bool IsActive { get; set; } = true;
}

public class AssessmentConfigurationComponentDTO
{
    public int ConfigurationComponentId { get; set; }
    public int ConfigurationPaperId { get; set; }
    /// <summary>
    /// ComponentId is nullable while the code and name sit on the row itself, so a component row
    /// can be described without a component id.
    /// </summary>
    public int? ComponentId { get; set; }
    public string ComponentCode { get; set; } = "";
    public string ComponentName { get; set; } = "";
    /// <summary>
    /// Defaults to "ASSESSMENT" when no type is given.
    /// </summary>
    public string ComponentType { get; set; } = "ASSESSMENT";
    /// <summary>
    /// Both MaxScore and WeightPercentage are nullable, so readers must handle a missing score or
    /// weight.
    /// </summary>
    public decimal? MaxScore { get; set; }
    public decimal? WeightPercentage { get; set; }
    public int ComponentOrder { get; set; }
    public bool AllowMarkEntry { get; set; }
    public bool IsCalculated { get; set; }
    public bool IsActive { get; set; }
    public string? Username { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime ModifiedDate { get; set; }
}

public class AssessmentConfigurationComponentSaveDTO
{
    public int? ConfigurationComponentId { get; set; }
    public int ConfigurationPaperId { get; set; }
    public int? ComponentId { get; set; }
    public string ComponentCode { get; set; } = "";
    public string ComponentName { get; set; } = "";
    public string ComponentType { get; set; } = "ASSESSMENT";
    public decimal? MaxScore { get; set; }
    public decimal? WeightPercentage { get; set; }
    public int ComponentOrder { get; set; } = 1;
    public bool AllowMarkEntry { get; set; } = true;
    public bool IsCalculated { get; set; }
    public bool IsActive { get; set; } = true;
}

public class AssessmentStructureDTO
{
    /// <summary>
    /// Nullable, while both lists start empty, so a structure with no configuration still comes
    /// back with empty lists rather than nulls.
    /// </summary>
    public AssessmentConfigurationDTO? Configuration { get; set; }
    /// <summary>
    /// Papers and components are flat lists; a component belongs to the paper whose
    /// ConfigurationPaperId it carries.
    /// </summary>
    public List<AssessmentConfigurationPaperDTO> Papers { get; set; } = new();
    public List<AssessmentConfigurationComponentDTO> Components { get; set; } = new();
}

public class AssessmentConfigurationStatusDTO
{
    /// <summary>
    /// Request body that carries only the new active flag.
    /// </summary>
    public bool IsActive { get; set; }
}

public class AssessmentConfigurationCopyDTO
{
    /// <summary>
    /// The source is named by id and the target by year, term and class; the subject is not among
    /// the target fields.
    /// </summary>
    public int SourceAssessmentConfigurationId { get; set; }
    public string TargetAcademicYear { get; set; } = "";
    public string TargetTerm { get; set; } = "";
    public string TargetClassName { get; set; } = "";
}

public class AssessmentConfigurationDeleteResultDTO
{
    public bool Success { get; set; }
    /// <summary>
    /// Defaults to empty, so a result built without a message still serializes a string.
    /// </summary>
    public string Message { get; set; } = "";
}
