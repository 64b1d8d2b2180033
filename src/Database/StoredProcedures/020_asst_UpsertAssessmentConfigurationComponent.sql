-- Adds a component to a configured paper or edits it, and returns the component row. Without an id,
-- the paper's component with the same code is updated, or a new one is added.
CREATE OR ALTER PROCEDURE dbo.asst_UpsertAssessmentConfigurationComponent
    @ConfigurationComponentId INT = NULL,
    @ConfigurationPaperId INT,
    @ComponentId INT = NULL,
    @ComponentCode NVARCHAR(50),
    @ComponentName NVARCHAR(100),
    @ComponentType NVARCHAR(20),
    @MaxScore DECIMAL(8,2) = NULL,
    @WeightPercentage DECIMAL(8,2) = NULL,
    @ComponentOrder INT,
    @AllowMarkEntry BIT,
    @IsCalculated BIT,
    @IsActive BIT,
    @Username NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    IF @ConfigurationComponentId IS NULL
        SET @ConfigurationComponentId =
            (SELECT ConfigurationComponentId FROM dbo.asst_AssessmentConfigurationComponent
             WHERE ConfigurationPaperId = @ConfigurationPaperId AND ComponentCode = @ComponentCode);
    ELSE IF NOT EXISTS (SELECT 1 FROM dbo.asst_AssessmentConfigurationComponent
                        WHERE ConfigurationComponentId = @ConfigurationComponentId)
        THROW 50001, N'Assessment configuration component not found.', 1;

    IF @ConfigurationComponentId IS NULL
    BEGIN
        INSERT INTO dbo.asst_AssessmentConfigurationComponent
            (ConfigurationPaperId, ComponentId, ComponentCode, ComponentName, ComponentType, MaxScore,
             WeightPercentage, ComponentOrder, AllowMarkEntry, IsCalculated, IsActive, Username)
        VALUES (@ConfigurationPaperId, @ComponentId, @ComponentCode, @ComponentName, @ComponentType, @MaxScore,
                @WeightPercentage, @ComponentOrder, @AllowMarkEntry, @IsCalculated, @IsActive, @Username);
        SET @ConfigurationComponentId = SCOPE_IDENTITY();
    END
    ELSE
        UPDATE dbo.asst_AssessmentConfigurationComponent
        SET ConfigurationPaperId = @ConfigurationPaperId, ComponentId = @ComponentId,
            ComponentCode = @ComponentCode, ComponentName = @ComponentName, ComponentType = @ComponentType,
            MaxScore = @MaxScore, WeightPercentage = @WeightPercentage, ComponentOrder = @ComponentOrder,
            AllowMarkEntry = @AllowMarkEntry, IsCalculated = @IsCalculated, IsActive = @IsActive,
            Username = @Username, ModifiedDate = SYSDATETIME()
        WHERE ConfigurationComponentId = @ConfigurationComponentId;

    EXEC dbo.asst_ReadAssessmentConfigurationComponents @ConfigurationComponentId = @ConfigurationComponentId;
END
