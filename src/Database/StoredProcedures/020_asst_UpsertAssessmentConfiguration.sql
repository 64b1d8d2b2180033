-- Saves a configuration header and returns its row. Without an id, the configuration of the same
-- year, term, class and subject is updated, or a new one is added; with an id, that configuration
-- takes the given values.
CREATE OR ALTER PROCEDURE dbo.asst_UpsertAssessmentConfiguration
    @AssessmentConfigurationId INT = NULL,
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @ClassName NVARCHAR(50),
    @SubjectCode NVARCHAR(50),
    @IsActive BIT,
    @Username NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    IF @AssessmentConfigurationId IS NULL
        SET @AssessmentConfigurationId =
            (SELECT AssessmentConfigurationId FROM dbo.asst_AssessmentConfiguration
             WHERE AcademicYear = @AcademicYear AND Term = @Term AND ClassName = @ClassName
               AND SubjectCode = @SubjectCode);
    ELSE IF NOT EXISTS (SELECT 1 FROM dbo.asst_AssessmentConfiguration
                        WHERE AssessmentConfigurationId = @AssessmentConfigurationId)
        THROW 50001, N'Assessment configuration not found.', 1;

    IF @AssessmentConfigurationId IS NULL
    BEGIN
        INSERT INTO dbo.asst_AssessmentConfiguration (AcademicYear, Term, ClassName, SubjectCode, IsActive, Username)
        VALUES (@AcademicYear, @Term, @ClassName, @SubjectCode, @IsActive, @Username);
        SET @AssessmentConfigurationId = SCOPE_IDENTITY();
    END
    ELSE
        UPDATE dbo.asst_AssessmentConfiguration
        SET AcademicYear = @AcademicYear, Term = @Term, ClassName = @ClassName, SubjectCode = @SubjectCode,
            IsActive = @IsActive, Username = @Username, ModifiedDate = SYSDATETIME()
        WHERE AssessmentConfigurationId = @AssessmentConfigurationId;

    EXEC dbo.asst_ReadAssessmentConfiguration @AssessmentConfigurationId = @AssessmentConfigurationId;
END
