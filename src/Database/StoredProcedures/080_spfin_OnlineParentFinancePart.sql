-- One part of the finance of a student term that the parent @ParentId reaches (the parent ACTIVE,
-- its link to the student APPROVED), as the finance area computes and lists it: @Part 'SUMMARY'
-- the term's fee position (fin_vStudentTermBalance; only when @StudentNumber is the term's
-- student), 'CHARGES' its fee lines (spfin_GetStudentFeeCharges), 'PAYMENTS' its payments
-- (spfin_GetStudentPayments). No row when the parent does not reach the student term. Shared by
-- the portal's three finance procedures, which check the link again.
CREATE OR ALTER PROCEDURE dbo.spfin_OnlineParentFinancePart
    @ParentId INT,
    @StudentTermId INT,
    @Part NVARCHAR(20),
    @StudentNumber NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Reached NVARCHAR(50), @AcademicYear NVARCHAR(20), @Term NVARCHAR(20), @Class NVARCHAR(50);
    SELECT @Reached = t.StudentNumber, @AcademicYear = t.AcademicYear, @Term = t.Term, @Class = t.Class
    FROM dbo.asst_StudentTerm t
    INNER JOIN dbo.asst_ParentStudent ps ON ps.StudentNumber = t.StudentNumber
    INNER JOIN dbo.asst_Parent p ON p.ParentId = ps.ParentId
    WHERE t.StudentTermId = @StudentTermId
      AND ps.ParentId = @ParentId
      AND ps.Status = N'APPROVED'
      AND p.Status = N'ACTIVE';

    IF @Part = N'SUMMARY'
        SELECT b.StudentTermId, b.StudentNumber, b.StudentName, b.ClassName, b.Section, b.PaymentCode,
               b.TotalExpected, b.TotalPaid, b.OutstandingBalance, b.CarriedForwardAmount, b.DiscountAmount,
               b.GrossOutstandingBalance, b.PaymentStatus
        FROM dbo.fin_vStudentTermBalance b
        WHERE b.StudentTermId = @StudentTermId
          AND b.StudentNumber = @Reached
          AND b.StudentNumber = LTRIM(RTRIM(@StudentNumber));
    ELSE IF @Part = N'CHARGES'
        EXEC dbo.spfin_GetStudentFeeCharges @AcademicYear = @AcademicYear, @Term = @Term, @Class = @Class,
             @StudentTermId = @StudentTermId;
    ELSE
        EXEC dbo.spfin_GetStudentPayments @AcademicYear = @AcademicYear, @Term = @Term, @StudentNumber = @Reached;
END
