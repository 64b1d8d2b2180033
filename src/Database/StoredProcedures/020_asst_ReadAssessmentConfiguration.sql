-- The configuration row (ConfigRow) of @AssessmentConfigurationId; an empty set when there is none.
-- Shared by the procedures that return a saved, copied or looked-up configuration.
CREATE OR ALTER PROCEDURE dbo.asst_ReadAssessmentConfiguration
    @AssessmentConfigurationId INT
AS
BEGIN
    SET NOCOUNT ON;

    SELECT AssessmentConfigurationId, AcademicYear, Term, ClassName, SubjectCode, IsActive, Username,
           CreatedDate, ModifiedDate
    FROM dbo.asst_AssessmentConfiguration
    WHERE AssessmentConfigurationId = @AssessmentConfigurationId;
END
