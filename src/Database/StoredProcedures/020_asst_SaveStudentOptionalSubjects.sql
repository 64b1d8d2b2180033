-- Sets the optional subjects of one student term to the comma-separated @SubjectCodes (an empty
-- list removes them all). Each code must be an optional subject of the student's class in that
-- term, and a newly chosen subject must have a place left under its MaxStudents.
CREATE OR ALTER PROCEDURE dbo.asst_SaveStudentOptionalSubjects
    @StudentTermId INT,
    @SubjectCodes NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @AcademicYear NVARCHAR(20), @Term NVARCHAR(20), @Class NVARCHAR(50);
    SELECT @AcademicYear = AcademicYear, @Term = Term, @Class = Class
    FROM dbo.asst_StudentTerm
    WHERE StudentTermId = @StudentTermId;

    IF @Class IS NULL
        THROW 50001, N'Student term not found.', 1;

    DECLARE @Codes TABLE (SubjectCode NVARCHAR(50) NOT NULL PRIMARY KEY);
    INSERT INTO @Codes (SubjectCode)
    SELECT DISTINCT LTRIM(RTRIM(value)) FROM STRING_SPLIT(@SubjectCodes, N',') WHERE LTRIM(RTRIM(value)) <> N'';

    IF EXISTS (SELECT 1 FROM @Codes k
               WHERE NOT EXISTS (SELECT 1 FROM dbo.asst_ClassTermSubject c
                                 WHERE c.AcademicYear = @AcademicYear AND c.Term = @Term AND c.Class = @Class
                                   AND c.SubjectCode = k.SubjectCode AND c.IsCompulsory = 0))
        THROW 50002, N'Only optional subjects of the student''s class can be chosen.', 1;

    IF EXISTS (SELECT 1 FROM dbo.asst_ClassTermSubject c
               INNER JOIN @Codes k ON k.SubjectCode = c.SubjectCode
               WHERE c.AcademicYear = @AcademicYear AND c.Term = @Term AND c.Class = @Class
                 AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentOptionalSubject o
                                 WHERE o.StudentTermId = @StudentTermId AND o.SubjectCode = c.SubjectCode)
                 AND c.MaxStudents <= (SELECT COUNT(*) FROM dbo.asst_StudentOptionalSubject o
                                       INNER JOIN dbo.asst_StudentTerm t ON t.StudentTermId = o.StudentTermId
                                       WHERE o.SubjectCode = c.SubjectCode AND t.AcademicYear = @AcademicYear
                                         AND t.Term = @Term AND t.Class = @Class))
        THROW 50003, N'The subject has no places left.', 1;

    BEGIN TRY
        BEGIN TRANSACTION;

        DELETE FROM dbo.asst_StudentOptionalSubject
        WHERE StudentTermId = @StudentTermId
          AND SubjectCode NOT IN (SELECT SubjectCode FROM @Codes);

        INSERT INTO dbo.asst_StudentOptionalSubject (StudentTermId, SubjectCode)
        SELECT @StudentTermId, c.SubjectCode
        FROM dbo.asst_ClassTermSubject c
        INNER JOIN @Codes k ON k.SubjectCode = c.SubjectCode
        WHERE c.AcademicYear = @AcademicYear AND c.Term = @Term AND c.Class = @Class
          AND NOT EXISTS (SELECT 1 FROM dbo.asst_StudentOptionalSubject o
                          WHERE o.StudentTermId = @StudentTermId AND o.SubjectCode = c.SubjectCode);

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        THROW;
    END CATCH
END
