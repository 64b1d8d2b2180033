-- Enrolls the listed students of a class (all its active students when @StudentNumbers is NULL) in
-- one of the class's optional subjects for the term, or unenrolls them (@Action Enroll / Unenroll).
-- Enrolling past the subject's MaxStudents is refused.
CREATE OR ALTER PROCEDURE dbo.asst_ManageStudentOptionalSubjects
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @SubjectCode NVARCHAR(50),
    @Action NVARCHAR(20),
    @StudentNumbers NVARCHAR(MAX) = NULL
AS
BEGIN
    -- NOCOUNT stays OFF: the caller reads the row count of the INSERT or DELETE as its success.
    DECLARE @Code NVARCHAR(50), @MaxStudents INT;
    SELECT @Code = SubjectCode, @MaxStudents = MaxStudents
    FROM dbo.asst_ClassTermSubject
    WHERE AcademicYear = @AcademicYear AND Term = @Term AND Class = @Class AND SubjectCode = @SubjectCode
      AND IsCompulsory = 0;

    IF @Code IS NULL
        THROW 50001, N'The subject is not an optional subject of this class in this term.', 1;

    SET @Action = UPPER(LTRIM(RTRIM(@Action)));
    IF @Action NOT IN (N'ENROLL', N'UNENROLL')
        THROW 50002, N'Action must be Enroll or Unenroll.', 1;

    DECLARE @Students TABLE (StudentTermId INT NOT NULL PRIMARY KEY);
    INSERT INTO @Students (StudentTermId)
    SELECT t.StudentTermId
    FROM dbo.asst_StudentTerm t
    WHERE t.AcademicYear = @AcademicYear AND t.Term = @Term AND t.Class = @Class AND t.Status = N'Active'
      AND (@StudentNumbers IS NULL
           OR t.StudentNumber IN (SELECT LTRIM(RTRIM(value)) FROM STRING_SPLIT(@StudentNumbers, N',')));

    IF @Action = N'UNENROLL'
    BEGIN
        DELETE o
        FROM dbo.asst_StudentOptionalSubject o
        INNER JOIN @Students s ON s.StudentTermId = o.StudentTermId
        WHERE o.SubjectCode = @Code;
        RETURN;
    END

    IF @MaxStudents < (SELECT COUNT(*) FROM @Students s
                       WHERE NOT EXISTS (SELECT 1 FROM dbo.asst_StudentOptionalSubject o
                                         WHERE o.StudentTermId = s.StudentTermId AND o.SubjectCode = @Code))
                    + (SELECT COUNT(*) FROM dbo.asst_StudentOptionalSubject o
                       INNER JOIN dbo.asst_StudentTerm t ON t.StudentTermId = o.StudentTermId
                       WHERE o.SubjectCode = @Code AND t.AcademicYear = @AcademicYear AND t.Term = @Term
                         AND t.Class = @Class)
        THROW 50003, N'The subject has no places left for these students.', 1;

    INSERT INTO dbo.asst_StudentOptionalSubject (StudentTermId, SubjectCode)
    SELECT s.StudentTermId, @Code
    FROM @Students s
    WHERE NOT EXISTS (SELECT 1 FROM dbo.asst_StudentOptionalSubject o
                      WHERE o.StudentTermId = s.StudentTermId AND o.SubjectCode = @Code);
END
