-- The students an ACTIVE parent reaches (APPROVED links), each with the student's term row for
-- @AcademicYear/@Term (a NULL one takes any; the latest such row), or NULL term columns when the
-- student has none.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentGetStudents
    @ParentId INT,
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;

    SET @AcademicYear = NULLIF(LTRIM(RTRIM(@AcademicYear)), N'');
    SET @Term = NULLIF(LTRIM(RTRIM(@Term)), N'');

    SELECT ps.ParentStudentId, ps.ParentId, ps.StudentNumber, s.StudentId, t.StudentTermId,
           s.FirstName, s.LastName, s.OtherName, s.Gender, ps.Relationship, ps.IsPrimary,
           ps.CanReceiveSMS, ps.CanReceiveEmail, ps.Status AS LinkStatus, s.Status AS StudentStatus,
           t.Status AS StudentTermStatus, t.AcademicYear, t.Term, t.Class, t.Stream, t.Section, t.Category
    FROM dbo.asst_ParentStudent ps
    JOIN dbo.asst_Parent p ON p.ParentId = ps.ParentId
    JOIN dbo.asst_StudentMaster s ON s.StudentNumber = ps.StudentNumber
    OUTER APPLY (SELECT TOP (1) st.StudentTermId, st.Status, st.AcademicYear, st.Term, st.Class,
                        st.Stream, st.Section, st.Category
                 FROM dbo.asst_StudentTerm st
                 WHERE st.StudentNumber = ps.StudentNumber
                   AND (@AcademicYear IS NULL OR st.AcademicYear = @AcademicYear)
                   AND (@Term IS NULL OR st.Term = @Term)
                 ORDER BY st.AcademicYear DESC, st.Term DESC) t
    WHERE ps.ParentId = @ParentId AND ps.Status = N'APPROVED' AND p.Status = N'ACTIVE'
    ORDER BY ps.ParentStudentId;
END
