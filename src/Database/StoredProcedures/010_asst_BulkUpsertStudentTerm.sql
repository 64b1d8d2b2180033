-- Saves edited term rows: a row with a StudentTermId updates that row; a row without one updates the
-- student's row for its year and term, or adds it. Class and status are kept when sent as NULL. All
-- rows are saved or none: a row for an unknown student fails the whole call.
CREATE OR ALTER PROCEDURE dbo.asst_BulkUpsertStudentTerm
    @Rows dbo.StudentTermEditTVP READONLY
AS
BEGIN
    SET NOCOUNT ON;

    IF EXISTS (SELECT 1 FROM @Rows r
               WHERE ISNULL(r.StudentTermId, 0) = 0
                 AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentMaster m WHERE m.StudentNumber = r.StudentNumber))
        THROW 50001, N'Student not found.', 1;

    BEGIN TRY
        BEGIN TRANSACTION;

        UPDATE t
        SET Class = ISNULL(r.Class, t.Class),
            Stream = r.Stream,
            Section = r.Section,
            Category = r.Category,
            PaymentCode = r.PaymentCode,
            Status = ISNULL(r.Status, t.Status),
            ModifiedDate = GETDATE()
        FROM dbo.asst_StudentTerm t
        INNER JOIN @Rows r
            ON (r.StudentTermId > 0 AND t.StudentTermId = r.StudentTermId)
            OR (ISNULL(r.StudentTermId, 0) = 0 AND t.StudentNumber = r.StudentNumber
                AND t.AcademicYear = r.AcademicYear AND t.Term = r.Term);

        INSERT INTO dbo.asst_StudentTerm
            (StudentNumber, AcademicYear, Term, Class, Stream, Section, Category, PaymentCode, Status,
             Term_Begin, ModifiedDate)
        SELECT r.StudentNumber, r.AcademicYear, r.Term, r.Class, r.Stream, r.Section, r.Category,
               r.PaymentCode, ISNULL(r.Status, N'Active'), CAST(GETDATE() AS DATE), GETDATE()
        FROM @Rows r
        WHERE ISNULL(r.StudentTermId, 0) = 0
          AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentTerm t
                          WHERE t.StudentNumber = r.StudentNumber
                            AND t.AcademicYear = r.AcademicYear AND t.Term = r.Term);

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        THROW;
    END CATCH
END
