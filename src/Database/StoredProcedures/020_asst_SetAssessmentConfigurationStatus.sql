-- Activates or deactivates a configuration and returns its row; an unknown id is an error.
CREATE OR ALTER PROCEDURE dbo.asst_SetAssessmentConfigurationStatus
    @AssessmentConfigurationId INT,
    @IsActive BIT,
    @Username NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_AssessmentConfiguration
    SET IsActive = @IsActive, Username = @Username, ModifiedDate = SYSDATETIME()
    WHERE AssessmentConfigurationId = @AssessmentConfigurationId;

    IF @@ROWCOUNT = 0
        THROW 50001, N'Assessment configuration not found.', 1;

    EXEC dbo.asst_ReadAssessmentConfiguration @AssessmentConfigurationId = @AssessmentConfigurationId;
END
