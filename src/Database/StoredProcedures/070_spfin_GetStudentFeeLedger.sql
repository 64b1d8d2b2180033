-- The class's students for the year and term with their charges, discount, payments and balances
-- (fin_vStudentTermBalance); NULL filters mean no filter, @SearchTerm matches number or name and
-- @Status the student's term status.
CREATE OR ALTER PROCEDURE dbo.spfin_GetStudentFeeLedger
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Section NVARCHAR(50) = NULL,
    @PaymentCode NVARCHAR(50) = NULL,
    @SearchTerm NVARCHAR(100) = NULL,
    @Status NVARCHAR(20) = N'Active'
AS
BEGIN
    SET NOCOUNT ON;

    SELECT ROW_NUMBER() OVER (ORDER BY b.StudentName, b.StudentNumber) AS RowNum,
           b.StudentTermId, b.StudentNumber, b.StudentName, b.ClassName, b.Section, b.PaymentCode,
           b.TotalExpected, b.TotalPaid, b.OutstandingBalance, b.CarriedForwardAmount, b.DiscountAmount,
           b.GrossOutstandingBalance, b.PaymentStatus
    FROM dbo.fin_vStudentTermBalance b
    WHERE b.AcademicYear = @AcademicYear
      AND b.Term = @Term
      AND b.ClassName = @Class
      AND (@Section IS NULL OR b.Section = @Section)
      AND (@PaymentCode IS NULL OR b.PaymentCode = @PaymentCode)
      AND (@Status IS NULL OR b.Status = @Status)
      AND (@SearchTerm IS NULL
           OR b.StudentNumber LIKE N'%' + @SearchTerm + N'%'
           OR b.StudentName LIKE N'%' + @SearchTerm + N'%')
    ORDER BY RowNum;
END
