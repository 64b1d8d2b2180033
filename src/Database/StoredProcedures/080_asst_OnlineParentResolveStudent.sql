-- The access check for one student: a row only when the parent is ACTIVE, its link to the student
-- is APPROVED and the student has a term row for @AcademicYear and @Term (whose StudentTermId the
-- portal's views then read); no row otherwise.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentResolveStudent
    @ParentId INT,
    @StudentNumber NVARCHAR(50),
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT ps.ParentId, ps.ParentStudentId, ps.StudentNumber, s.StudentId, t.StudentTermId,
           t.AcademicYear, t.Term, t.Class, t.Stream, t.Section, t.Category,
           p.Status AS ParentStatus, ps.Status AS LinkStatus, s.Status AS StudentStatus,
           t.Status AS StudentTermStatus
    FROM dbo.asst_ParentStudent ps
    JOIN dbo.asst_Parent p ON p.ParentId = ps.ParentId
    JOIN dbo.asst_StudentMaster s ON s.StudentNumber = ps.StudentNumber
    JOIN dbo.asst_StudentTerm t ON t.StudentNumber = ps.StudentNumber
        AND t.AcademicYear = LTRIM(RTRIM(@AcademicYear)) AND t.Term = LTRIM(RTRIM(@Term))
    WHERE ps.ParentId = @ParentId
      AND ps.StudentNumber = LTRIM(RTRIM(@StudentNumber))
      AND ps.Status = N'APPROVED'
      AND p.Status = N'ACTIVE';
END
