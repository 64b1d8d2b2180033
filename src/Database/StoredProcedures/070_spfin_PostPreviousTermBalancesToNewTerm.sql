-- Carries the class's unposted 'CARRY_FORWARD' balances (of one section with @Section) from
-- @FromTerm into the students' @ToTerm placements as 'CARRIED_FORWARD' fee lines of the decided
-- amount, and marks those decisions posted, so each balance is carried once. A student not yet
-- placed in @ToTerm is left for a later posting.
CREATE OR ALTER PROCEDURE dbo.spfin_PostPreviousTermBalancesToNewTerm
    @AcademicYear NVARCHAR(20),
    @FromTerm NVARCHAR(20),
    @ToTerm NVARCHAR(20),
    @Class NVARCHAR(50),
    @Section NVARCHAR(50) = NULL,
    @ApprovedBy NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    BEGIN TRANSACTION;

    INSERT INTO dbo.fin_StudentFee (StudentTermId, BalanceActionId, FeeName, Description, Amount, ChargeSource, CreatedBy)
    SELECT nt.StudentTermId, a.BalanceActionId, N'Balance brought forward', N'Unpaid balance of ' + a.FromTerm,
           a.PreviousBalance, N'CARRIED_FORWARD', @ApprovedBy
    FROM dbo.fin_PreviousTermBalanceAction a
    INNER JOIN dbo.asst_StudentTerm nt
        ON nt.StudentNumber = a.StudentNumber AND nt.AcademicYear = a.AcademicYear AND nt.Term = a.ToTerm
    WHERE a.AcademicYear = @AcademicYear
      AND a.FromTerm = @FromTerm
      AND a.ToTerm = @ToTerm
      AND a.Class = @Class
      AND (@Section IS NULL OR a.Section = @Section)
      AND a.ActionCode = N'CARRY_FORWARD'
      AND a.PostedDate IS NULL;

    UPDATE a
    SET PostedDate = GETDATE(),
        PostedBy = @ApprovedBy,
        ToStudentTermId = f.StudentTermId
    FROM dbo.fin_PreviousTermBalanceAction a
    INNER JOIN dbo.fin_StudentFee f ON f.BalanceActionId = a.BalanceActionId
    WHERE a.PostedDate IS NULL;

    COMMIT TRANSACTION;
END
