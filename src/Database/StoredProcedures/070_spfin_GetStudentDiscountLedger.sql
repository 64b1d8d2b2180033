-- The class's students for the year and term with their charges (AllocatedFee), discount and the
-- fee expected after it; filters as in spfin_GetStudentFeeLedger.
CREATE OR ALTER PROCEDURE dbo.spfin_GetStudentDiscountLedger
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Section NVARCHAR(50) = NULL,
    @SearchTerm NVARCHAR(100) = NULL,
    @Status NVARCHAR(20) = N'Active'
AS
BEGIN
    SET NOCOUNT ON;

    SELECT ROW_NUMBER() OVER (ORDER BY b.StudentName, b.StudentNumber) AS RowNum,
           b.StudentTermId, b.StudentId, b.StudentNumber, b.StudentName, b.ClassName, b.Section, d.Reason,
           b.TotalCharges AS AllocatedFee, b.DiscountAmount, b.TotalExpected AS ExpectedFee
    FROM dbo.fin_vStudentTermBalance b
    LEFT JOIN dbo.fin_StudentDiscount d ON d.StudentTermId = b.StudentTermId
    WHERE b.AcademicYear = @AcademicYear
      AND b.Term = @Term
      AND b.ClassName = @Class
      AND (@Section IS NULL OR b.Section = @Section)
      AND (@Status IS NULL OR b.Status = @Status)
      AND (@SearchTerm IS NULL
           OR b.StudentNumber LIKE N'%' + @SearchTerm + N'%'
           OR b.StudentName LIKE N'%' + @SearchTerm + N'%')
    ORDER BY RowNum;
END
