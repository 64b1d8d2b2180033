-- The assessment structure of one subject for a year, term and class, as three result sets: the
-- configuration row (empty when there is none), its papers, and the components of those papers.
CREATE OR ALTER PROCEDURE dbo.asst_GetAssessmentStructure
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @ClassName NVARCHAR(50),
    @SubjectCode NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Id INT =
        (SELECT AssessmentConfigurationId FROM dbo.asst_AssessmentConfiguration
         WHERE AcademicYear = @AcademicYear AND Term = @Term AND ClassName = @ClassName
           AND SubjectCode = @SubjectCode);

    EXEC dbo.asst_ReadAssessmentConfiguration @AssessmentConfigurationId = @Id;
    EXEC dbo.asst_ReadAssessmentConfigurationPapers @AssessmentConfigurationId = @Id;
    EXEC dbo.asst_ReadAssessmentConfigurationComponents @AssessmentConfigurationId = @Id;
END
