-- Removes a paper from its configuration together with its components. Refused (Success = 0 with the
-- reason) when the paper does not exist or students already have marks for any of its components.
CREATE OR ALTER PROCEDURE dbo.asst_DeleteAssessmentConfigurationPaper
    @ConfigurationPaperId INT
AS
BEGIN
    SET NOCOUNT ON;

    IF NOT EXISTS (SELECT 1 FROM dbo.asst_AssessmentConfigurationPaper
                   WHERE ConfigurationPaperId = @ConfigurationPaperId)
        SELECT CAST(0 AS BIT) AS Success, N'Paper not found.' AS Message;
    ELSE IF EXISTS (SELECT 1 FROM dbo.asst_StudentComponentMark m
                    INNER JOIN dbo.asst_AssessmentConfigurationComponent cc
                        ON cc.ConfigurationComponentId = m.ConfigurationComponentId
                    WHERE cc.ConfigurationPaperId = @ConfigurationPaperId)
        SELECT CAST(0 AS BIT) AS Success, N'The paper has marks entered and cannot be removed.' AS Message;
    ELSE
    BEGIN
        DELETE FROM dbo.asst_AssessmentConfigurationPaper
        WHERE ConfigurationPaperId = @ConfigurationPaperId;
        SELECT CAST(1 AS BIT) AS Success, N'Paper removed successfully.' AS Message;
    END
END
