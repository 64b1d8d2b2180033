-- Copies a configuration with its papers and components to another year, term and class (same
-- subject) and returns the new configuration row. The target keys are stored trimmed and
-- upper-cased, like saved configurations; a target that already has a configuration for the subject
-- is refused. Marks are not copied.
CREATE OR ALTER PROCEDURE dbo.asst_CopyAssessmentConfiguration
    @SourceAssessmentConfigurationId INT,
    @TargetAcademicYear NVARCHAR(20),
    @TargetTerm NVARCHAR(20),
    @TargetClassName NVARCHAR(50),
    @Username NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @SubjectCode NVARCHAR(50), @IsActive BIT, @NewId INT;
    SELECT @SubjectCode = SubjectCode, @IsActive = IsActive
    FROM dbo.asst_AssessmentConfiguration
    WHERE AssessmentConfigurationId = @SourceAssessmentConfigurationId;

    IF @SubjectCode IS NULL
        THROW 50001, N'Source assessment configuration not found.', 1;

    SET @TargetAcademicYear = UPPER(LTRIM(RTRIM(@TargetAcademicYear)));
    SET @TargetTerm = UPPER(LTRIM(RTRIM(@TargetTerm)));
    SET @TargetClassName = UPPER(LTRIM(RTRIM(@TargetClassName)));

    IF EXISTS (SELECT 1 FROM dbo.asst_AssessmentConfiguration
               WHERE AcademicYear = @TargetAcademicYear AND Term = @TargetTerm
                 AND ClassName = @TargetClassName AND SubjectCode = @SubjectCode)
        THROW 50002, N'The target already has an assessment configuration for this subject.', 1;

    BEGIN TRY
        BEGIN TRANSACTION;

        INSERT INTO dbo.asst_AssessmentConfiguration (AcademicYear, Term, ClassName, SubjectCode, IsActive, Username)
        VALUES (@TargetAcademicYear, @TargetTerm, @TargetClassName, @SubjectCode, @IsActive, @Username);
        SET @NewId = SCOPE_IDENTITY();

        INSERT INTO dbo.asst_AssessmentConfigurationPaper (AssessmentConfigurationId, PaperId, DisplayOrder, IsActive, Username)
        SELECT @NewId, PaperId, DisplayOrder, IsActive, @Username
        FROM dbo.asst_AssessmentConfigurationPaper
        WHERE AssessmentConfigurationId = @SourceAssessmentConfigurationId;

        -- A paper appears once per configuration, so the source and new paper rows pair up by PaperId.
        INSERT INTO dbo.asst_AssessmentConfigurationComponent
            (ConfigurationPaperId, ComponentId, ComponentCode, ComponentName, ComponentType, MaxScore,
             WeightPercentage, ComponentOrder, AllowMarkEntry, IsCalculated, IsActive, Username)
        SELECT np.ConfigurationPaperId, cc.ComponentId, cc.ComponentCode, cc.ComponentName, cc.ComponentType,
               cc.MaxScore, cc.WeightPercentage, cc.ComponentOrder, cc.AllowMarkEntry, cc.IsCalculated,
               cc.IsActive, @Username
        FROM dbo.asst_AssessmentConfigurationComponent cc
        INNER JOIN dbo.asst_AssessmentConfigurationPaper sp ON sp.ConfigurationPaperId = cc.ConfigurationPaperId
        INNER JOIN dbo.asst_AssessmentConfigurationPaper np
            ON np.PaperId = sp.PaperId AND np.AssessmentConfigurationId = @NewId
        WHERE sp.AssessmentConfigurationId = @SourceAssessmentConfigurationId;

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        THROW;
    END CATCH

    EXEC dbo.asst_ReadAssessmentConfiguration @AssessmentConfigurationId = @NewId;
END
