-- Configured component rows (ComponentRow): all components of the papers of
-- @AssessmentConfigurationId, or the one component @ConfigurationComponentId, in paper display order
-- and then component order.
CREATE OR ALTER PROCEDURE dbo.asst_ReadAssessmentConfigurationComponents
    @AssessmentConfigurationId INT = NULL,
    @ConfigurationComponentId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT cc.ConfigurationComponentId, cc.ConfigurationPaperId, cc.ComponentId, cc.ComponentCode,
           cc.ComponentName, cc.ComponentType, cc.MaxScore, cc.WeightPercentage, cc.ComponentOrder,
           cc.AllowMarkEntry, cc.IsCalculated, cc.IsActive, cc.Username, cc.CreatedDate, cc.ModifiedDate
    FROM dbo.asst_AssessmentConfigurationComponent cc
    INNER JOIN dbo.asst_AssessmentConfigurationPaper cp ON cp.ConfigurationPaperId = cc.ConfigurationPaperId
    WHERE cp.AssessmentConfigurationId = @AssessmentConfigurationId
       OR cc.ConfigurationComponentId = @ConfigurationComponentId
    ORDER BY cp.DisplayOrder, cp.ConfigurationPaperId, cc.ComponentOrder, cc.ConfigurationComponentId;
END
