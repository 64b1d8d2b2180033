-- Adds a subject paper to a configuration or edits the link, and returns the paper row. Without an
-- id, the configuration's existing link to the same paper is updated, or a new link is added.
CREATE OR ALTER PROCEDURE dbo.asst_UpsertAssessmentConfigurationPaper
    @ConfigurationPaperId INT = NULL,
    @AssessmentConfigurationId INT,
    @PaperId INT,
    @DisplayOrder INT,
    @IsActive BIT,
    @Username NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    IF @ConfigurationPaperId IS NULL
        SET @ConfigurationPaperId =
            (SELECT ConfigurationPaperId FROM dbo.asst_AssessmentConfigurationPaper
             WHERE AssessmentConfigurationId = @AssessmentConfigurationId AND PaperId = @PaperId);
    ELSE IF NOT EXISTS (SELECT 1 FROM dbo.asst_AssessmentConfigurationPaper
                        WHERE ConfigurationPaperId = @ConfigurationPaperId)
        THROW 50001, N'Assessment configuration paper not found.', 1;

    IF @ConfigurationPaperId IS NULL
    BEGIN
        INSERT INTO dbo.asst_AssessmentConfigurationPaper (AssessmentConfigurationId, PaperId, DisplayOrder, IsActive, Username)
        VALUES (@AssessmentConfigurationId, @PaperId, @DisplayOrder, @IsActive, @Username);
        SET @ConfigurationPaperId = SCOPE_IDENTITY();
    END
    ELSE
        UPDATE dbo.asst_AssessmentConfigurationPaper
        SET AssessmentConfigurationId = @AssessmentConfigurationId, PaperId = @PaperId,
            DisplayOrder = @DisplayOrder, IsActive = @IsActive, Username = @Username, ModifiedDate = SYSDATETIME()
        WHERE ConfigurationPaperId = @ConfigurationPaperId;

    EXEC dbo.asst_ReadAssessmentConfigurationPapers @ConfigurationPaperId = @ConfigurationPaperId;
END
