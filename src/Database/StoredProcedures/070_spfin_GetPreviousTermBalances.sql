-- The class's students with an unpaid balance in @FromTerm, with their place in @ToTerm of the
-- same year (CurrentStatus is their status there, 'NOT ENROLLED' without one) and the decision on
-- the balance (ActionStatus: 'PENDING' until an action is saved, then its ActionCode, 'POSTED' once
-- carried forward). @Status matches ActionStatus or CurrentStatus; @SearchTerm number or name.
CREATE OR ALTER PROCEDURE dbo.spfin_GetPreviousTermBalances
    @AcademicYear NVARCHAR(20),
    @FromTerm NVARCHAR(20),
    @ToTerm NVARCHAR(20),
    @Class NVARCHAR(50),
    @Status NVARCHAR(30) = NULL,
    @SearchTerm NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT ROW_NUMBER() OVER (ORDER BY r.StudentName, r.StudentNumber) AS RowNum, r.*
    FROM
    (
        SELECT b.StudentTermId AS FromStudentTermId, nt.StudentTermId AS ToStudentTermId, b.StudentNumber,
               b.StudentName, b.ClassName, b.Section, b.Stream, ISNULL(nt.Status, N'NOT ENROLLED') AS CurrentStatus,
               b.TotalExpected AS ExpectedAmount, b.TotalPaid AS PaidAmount, b.OutstandingBalance AS PreviousBalance,
               CASE WHEN a.PostedDate IS NOT NULL THEN N'POSTED' ELSE ISNULL(a.ActionCode, N'PENDING') END AS ActionStatus
        FROM dbo.fin_vStudentTermBalance b
        LEFT JOIN dbo.asst_StudentTerm nt
            ON nt.StudentNumber = b.StudentNumber AND nt.AcademicYear = b.AcademicYear AND nt.Term = @ToTerm
        LEFT JOIN dbo.fin_PreviousTermBalanceAction a
            ON a.FromStudentTermId = b.StudentTermId AND a.ToTerm = @ToTerm
        WHERE b.AcademicYear = @AcademicYear
          AND b.Term = @FromTerm
          AND b.ClassName = @Class
          AND b.OutstandingBalance > 0
          AND (@SearchTerm IS NULL
               OR b.StudentNumber LIKE N'%' + @SearchTerm + N'%'
               OR b.StudentName LIKE N'%' + @SearchTerm + N'%')
    ) r
    WHERE @Status IS NULL OR r.ActionStatus = @Status OR r.CurrentStatus = @Status
    ORDER BY RowNum;
END
