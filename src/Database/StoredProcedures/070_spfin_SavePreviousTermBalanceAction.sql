-- Records the decision (@ActionCode, e.g. 'CARRY_FORWARD') on one student's @FromTerm balance for
-- @ToTerm, replacing an earlier decision that is not yet posted; a posted one stays as it is.
CREATE OR ALTER PROCEDURE dbo.spfin_SavePreviousTermBalanceAction
    @StudentNumber NVARCHAR(50),
    @FromStudentTermId INT,
    @ToStudentTermId INT = NULL,
    @AcademicYear NVARCHAR(20),
    @FromTerm NVARCHAR(20),
    @ToTerm NVARCHAR(20),
    @Class NVARCHAR(50) = NULL,
    @Section NVARCHAR(50) = NULL,
    @Stream NVARCHAR(50) = NULL,
    @PreviousBalance DECIMAL(18,2),
    @ActionCode NVARCHAR(30),
    @Reason NVARCHAR(500) = NULL,
    @ApprovedBy NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    IF EXISTS (SELECT 1 FROM dbo.fin_PreviousTermBalanceAction
               WHERE FromStudentTermId = @FromStudentTermId AND ToTerm = @ToTerm)
        UPDATE dbo.fin_PreviousTermBalanceAction
        SET StudentNumber = @StudentNumber,
            ToStudentTermId = @ToStudentTermId,
            AcademicYear = @AcademicYear,
            FromTerm = @FromTerm,
            Class = @Class,
            Section = NULLIF(@Section, N''),
            Stream = @Stream,
            PreviousBalance = @PreviousBalance,
            ActionCode = @ActionCode,
            Reason = @Reason,
            ApprovedBy = @ApprovedBy,
            ActionDate = GETDATE()
        WHERE FromStudentTermId = @FromStudentTermId
          AND ToTerm = @ToTerm
          AND PostedDate IS NULL;
    ELSE
        INSERT INTO dbo.fin_PreviousTermBalanceAction
            (StudentNumber, FromStudentTermId, ToStudentTermId, AcademicYear, FromTerm, ToTerm, Class, Section,
             Stream, PreviousBalance, ActionCode, Reason, ApprovedBy)
        VALUES
            (@StudentNumber, @FromStudentTermId, @ToStudentTermId, @AcademicYear, @FromTerm, @ToTerm, @Class,
             NULLIF(@Section, N''), @Stream, @PreviousBalance, @ActionCode, @Reason, @ApprovedBy);
END
