-- Configured paper rows (PaperRow) with the subject paper's code, name and order: all papers of
-- @AssessmentConfigurationId, or the one paper @ConfigurationPaperId, in display order.
CREATE OR ALTER PROCEDURE dbo.asst_ReadAssessmentConfigurationPapers
    @AssessmentConfigurationId INT = NULL,
    @ConfigurationPaperId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT cp.ConfigurationPaperId, cp.AssessmentConfigurationId, cp.PaperId, sp.SubjectCode, sp.PaperName,
           sp.PaperOrder, cp.DisplayOrder, cp.IsActive, cp.Username, cp.CreatedDate, cp.ModifiedDate
    FROM dbo.asst_AssessmentConfigurationPaper cp
    INNER JOIN dbo.asst_SubjectPaper sp ON sp.PaperId = cp.PaperId
    WHERE cp.AssessmentConfigurationId = @AssessmentConfigurationId
       OR cp.ConfigurationPaperId = @ConfigurationPaperId
    ORDER BY cp.DisplayOrder, cp.ConfigurationPaperId;
END
