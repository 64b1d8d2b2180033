-- Saves a batch of component marks (ComponentId = ConfigurationComponentId): a mark is added or
-- replaced, a NULL mark clears the stored one. Rows for components that do not take entered marks or
-- for unknown student terms are passed over; a pair sent twice keeps its highest mark. All rows are
-- saved or none.
CREATE OR ALTER PROCEDURE dbo.asst_BulkUpsertStudentMarks
    @Marks dbo.asst_ComponentMarkTableType READONLY
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Rows TABLE
    (
        StudentTermId INT NOT NULL,
        ConfigurationComponentId INT NOT NULL,
        Mark DECIMAL(8,2) NULL,
        PRIMARY KEY (StudentTermId, ConfigurationComponentId)
    );

    INSERT INTO @Rows (StudentTermId, ConfigurationComponentId, Mark)
    SELECT m.StudentTermId, m.ComponentId, MAX(m.Mark)
    FROM @Marks m
    INNER JOIN dbo.asst_AssessmentConfigurationComponent cc
        ON cc.ConfigurationComponentId = m.ComponentId AND cc.ComponentType = N'ASSESSMENT' AND cc.AllowMarkEntry = 1
    INNER JOIN dbo.asst_StudentTerm t ON t.StudentTermId = m.StudentTermId
    GROUP BY m.StudentTermId, m.ComponentId;

    BEGIN TRY
        BEGIN TRANSACTION;

        DELETE mk
        FROM dbo.asst_StudentComponentMark mk
        INNER JOIN @Rows r
            ON r.StudentTermId = mk.StudentTermId AND r.ConfigurationComponentId = mk.ConfigurationComponentId
        WHERE r.Mark IS NULL;

        UPDATE mk
        SET Mark = r.Mark, GradedDate = SYSDATETIME()
        FROM dbo.asst_StudentComponentMark mk
        INNER JOIN @Rows r
            ON r.StudentTermId = mk.StudentTermId AND r.ConfigurationComponentId = mk.ConfigurationComponentId
        WHERE r.Mark <> mk.Mark;

        INSERT INTO dbo.asst_StudentComponentMark (StudentTermId, ConfigurationComponentId, Mark)
        SELECT r.StudentTermId, r.ConfigurationComponentId, r.Mark
        FROM @Rows r
        WHERE r.Mark IS NOT NULL
          AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentComponentMark mk
                          WHERE mk.StudentTermId = r.StudentTermId
                            AND mk.ConfigurationComponentId = r.ConfigurationComponentId);

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        THROW;
    END CATCH
END
