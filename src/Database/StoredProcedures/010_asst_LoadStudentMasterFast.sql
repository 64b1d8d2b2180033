-- Keyset paging over the student master: the rows after @LastStudentId (all rows when NULL), at
-- most @PageSize, in StudentId order. @Status filters on the student's status. The photo grid also
-- sends @AcademicYear/@Term (students with a term row there) and @Class/@Stream/@Category (the
-- student's defaults); the other callers leave them out. ParentCount counts the student's parents
-- (APPROVED links), PrimaryParentName names the primary one, and ParentsJson lists them as a JSON
-- array (primary first; NULL when there are none).
CREATE OR ALTER PROCEDURE dbo.asst_LoadStudentMasterFast
    @LastStudentId INT,
    @PageSize INT,
    @Search NVARCHAR(100),
    @Status NVARCHAR(20),
    @AcademicYear NVARCHAR(20) = NULL,
    @Term NVARCHAR(20) = NULL,
    @Class NVARCHAR(50) = NULL,
    @Stream NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SET @Search = NULLIF(LTRIM(RTRIM(@Search)), N'');
    SET @Status = NULLIF(LTRIM(RTRIM(@Status)), N'');

    SELECT TOP (@PageSize)
        ROW_NUMBER() OVER (ORDER BY m.StudentId) AS RowNum,
        m.StudentId,
        m.StudentNumber,
        m.FirstName,
        m.LastName,
        m.OtherName,
        m.Gender,
        m.DefaultClass,
        m.DefaultStream,
        m.DefaultSection,
        m.DefaultHouse,
        m.Category,
        m.EntryDate,
        m.ModifiedDate,
        m.LIN,
        m.PaymentCode,
        m.Status,
        (SELECT COUNT(*) FROM dbo.asst_ParentStudent ps
         WHERE ps.StudentNumber = m.StudentNumber AND ps.Status = N'APPROVED') AS ParentCount,
        (SELECT TOP (1) p.ParentName
         FROM dbo.asst_ParentStudent ps
         INNER JOIN dbo.asst_Parent p ON p.ParentId = ps.ParentId
         WHERE ps.StudentNumber = m.StudentNumber AND ps.Status = N'APPROVED' AND ps.IsPrimary = 1
         ORDER BY ps.ParentStudentId) AS PrimaryParentName,
        (SELECT p.ParentId, p.ParentNumber, p.ParentName, ps.Relationship, p.PhoneNumber, p.Email,
                ps.IsPrimary, ps.CanReceiveSMS, ps.CanReceiveEmail
         FROM dbo.asst_ParentStudent ps
         INNER JOIN dbo.asst_Parent p ON p.ParentId = ps.ParentId
         WHERE ps.StudentNumber = m.StudentNumber AND ps.Status = N'APPROVED'
         ORDER BY ps.IsPrimary DESC, ps.ParentStudentId
         FOR JSON PATH) AS ParentsJson
    FROM dbo.asst_StudentMaster m
    WHERE (@LastStudentId IS NULL OR m.StudentId > @LastStudentId)
      AND (@Status IS NULL OR m.Status = @Status)
      AND (@Search IS NULL
           OR m.StudentNumber LIKE N'%' + @Search + N'%'
           OR m.FirstName LIKE N'%' + @Search + N'%'
           OR m.LastName LIKE N'%' + @Search + N'%'
           OR m.OtherName LIKE N'%' + @Search + N'%')
      AND (@Class IS NULL OR m.DefaultClass = @Class)
      AND (@Stream IS NULL OR m.DefaultStream = @Stream)
      AND (@Category IS NULL OR m.Category = @Category)
      AND (@AcademicYear IS NULL AND @Term IS NULL
           OR EXISTS (SELECT 1 FROM dbo.asst_StudentTerm t
                      WHERE t.StudentNumber = m.StudentNumber
                        AND (@AcademicYear IS NULL OR t.AcademicYear = @AcademicYear)
                        AND (@Term IS NULL OR t.Term = @Term)))
    ORDER BY m.StudentId;
END
