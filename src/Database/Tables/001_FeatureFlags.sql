IF OBJECT_ID(N'dbo.FeatureFlags', N'U') IS NULL
CREATE TABLE dbo.FeatureFlags
(
    Id INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_FeatureFlags PRIMARY KEY,
    FeatureKey NVARCHAR(100) NOT NULL CONSTRAINT UQ_FeatureFlags_FeatureKey UNIQUE,
    FeatureName NVARCHAR(200) NOT NULL,
    Description NVARCHAR(500) NULL,
    IsEnabled BIT NOT NULL,
    EnabledForRole NVARCHAR(500) NULL,
    EnabledForSchool NVARCHAR(500) NULL,
    StartDate DATETIME2 NULL,
    EndDate DATETIME2 NULL,
    RolloutPercentage NVARCHAR(10) NOT NULL,
    CreatedAt DATETIME2 NOT NULL,
    ModifiedAt DATETIME2 NULL
);
