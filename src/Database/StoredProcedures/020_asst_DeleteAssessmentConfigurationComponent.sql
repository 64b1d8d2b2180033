-- Removes a configured component. Refused (Success = 0 with the reason) when the component does not
-- exist or students already have marks for it.
CREATE OR ALTER PROCEDURE dbo.asst_DeleteAssessmentConfigurationComponent
    @ConfigurationComponentId INT
AS
BEGIN
    SET NOCOUNT ON;

    IF NOT EXISTS (SELECT 1 FROM dbo.asst_AssessmentConfigurationComponent
                   WHERE ConfigurationComponentId = @ConfigurationComponentId)
        SELECT CAST(0 AS BIT) AS Success, N'Component not found.' AS Message;
    ELSE IF EXISTS (SELECT 1 FROM dbo.asst_StudentComponentMark
                    WHERE ConfigurationComponentId = @ConfigurationComponentId)
        SELECT CAST(0 AS BIT) AS Success, N'The component has marks entered and cannot be removed.' AS Message;
    ELSE
    BEGIN
        DELETE FROM dbo.asst_AssessmentConfigurationComponent
        WHERE ConfigurationComponentId = @ConfigurationComponentId;
        SELECT CAST(1 AS BIT) AS Success, N'Component removed successfully.' AS Message;
    END
END
