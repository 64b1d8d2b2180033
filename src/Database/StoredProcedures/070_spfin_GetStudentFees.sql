-- Every fee line charged to a student, in all terms, latest term first.
CREATE OR ALTER PROCEDURE dbo.spfin_GetStudentFees
    @StudentNumber NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT f.StudentFeeId, f.StudentTermId, b.StudentNumber, b.StudentName, b.ClassName, b.Stream, b.PaymentCode,
           f.FeeName, f.Description, f.Amount, f.DueDate, f.IsOptional
    FROM dbo.fin_StudentFee f
    INNER JOIN dbo.fin_vStudentTermBalance b ON b.StudentTermId = f.StudentTermId
    WHERE b.StudentNumber = @StudentNumber
    ORDER BY b.AcademicYear DESC, b.Term DESC, f.ChargeSource, f.FeeStructureId, f.StudentFeeId;
END
