-- Replaces the subject set of each class and term in @Subjects: listed subjects are added or updated,
-- others configured for that class and term are removed. The class's subject list
-- (asst_ClassSubjects, for any term) gains the listed subjects it does not have yet.
CREATE OR ALTER PROCEDURE dbo.asst_ConfigureClassSubjects
    @Subjects dbo.ClassSubjectConfigTVP READONLY
AS
BEGIN
    SET NOCOUNT ON;

    IF EXISTS (SELECT 1 FROM @Subjects
               WHERE ISNULL(LTRIM(AcademicYear), N'') = N'' OR ISNULL(LTRIM(Term), N'') = N''
                  OR ISNULL(LTRIM(Class), N'') = N'' OR ISNULL(LTRIM(SubjectCode), N'') = N'')
        THROW 50001, N'Academic year, term, class and subject code are required.', 1;

    BEGIN TRY
        BEGIN TRANSACTION;

        DELETE c
        FROM dbo.asst_ClassTermSubject c
        WHERE EXISTS (SELECT 1 FROM @Subjects s
                      WHERE s.AcademicYear = c.AcademicYear AND s.Term = c.Term AND s.Class = c.Class)
          AND NOT EXISTS (SELECT 1 FROM @Subjects s
                          WHERE s.AcademicYear = c.AcademicYear AND s.Term = c.Term AND s.Class = c.Class
                            AND s.SubjectCode = c.SubjectCode);

        UPDATE c
        SET IsCompulsory = ISNULL(s.IsCompulsory, 0), MaxStudents = s.MaxStudents, ModifiedDate = SYSDATETIME()
        FROM dbo.asst_ClassTermSubject c
        INNER JOIN @Subjects s
            ON s.AcademicYear = c.AcademicYear AND s.Term = c.Term AND s.Class = c.Class AND s.SubjectCode = c.SubjectCode;

        INSERT INTO dbo.asst_ClassTermSubject (AcademicYear, Term, Class, SubjectCode, IsCompulsory, MaxStudents)
        SELECT s.AcademicYear, s.Term, s.Class, s.SubjectCode, ISNULL(s.IsCompulsory, 0), s.MaxStudents
        FROM @Subjects s
        WHERE NOT EXISTS (SELECT 1 FROM dbo.asst_ClassTermSubject c
                          WHERE c.AcademicYear = s.AcademicYear AND c.Term = s.Term AND c.Class = s.Class
                            AND c.SubjectCode = s.SubjectCode);

        INSERT INTO dbo.asst_ClassSubjects (Class, SubjectCode)
        SELECT DISTINCT s.Class, s.SubjectCode
        FROM @Subjects s
        WHERE NOT EXISTS (SELECT 1 FROM dbo.asst_ClassSubjects cs
                          WHERE cs.Class = s.Class AND cs.SubjectCode = s.SubjectCode);

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        THROW;
    END CATCH
END
