-- A student's balance in the latest term the student is placed in (by year, then term). Balances of
-- earlier terms count here once they are carried forward.
CREATE OR ALTER PROCEDURE dbo.spfin_GetStudentBalance
    @StudentNumber NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT TOP (1) StudentNumber, StudentName, ClassName, AcademicYear, Term, TotalExpected, TotalPaid,
           OutstandingBalance
    FROM dbo.fin_vStudentTermBalance
    WHERE StudentNumber = @StudentNumber
    ORDER BY AcademicYear DESC, Term DESC, StudentTermId DESC;
END
