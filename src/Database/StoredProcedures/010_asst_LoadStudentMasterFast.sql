-- Keyset paging over the student master: the rows after @LastStudentId (all rows when NULL), at
-- most @PageSize, in StudentId order. @Status filters on the student's status. The photo grid also
-- sends @AcademicYear/@Term (students with a term row there) and @Class/@Stream/@Category (the
-- student's defaults); the other callers leave them out. No table links parents to students yet, so
-- ParentCount, PrimaryParentName and ParentsJson come back as 0, NULL and NULL.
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
        CAST(0 AS INT) AS ParentCount,
        CAST(NULL AS NVARCHAR(200)) AS PrimaryParentName,
        CAST(NULL AS NVARCHAR(MAX)) AS ParentsJson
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
