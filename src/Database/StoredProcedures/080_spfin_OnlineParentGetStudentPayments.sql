-- The payments of a student term that the parent reaches (see spfin_OnlineParentFinancePart); none
-- otherwise.
CREATE OR ALTER PROCEDURE dbo.spfin_OnlineParentGetStudentPayments
    @ParentId INT,
    @StudentTermId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.spfin_OnlineParentFinancePart @ParentId = @ParentId, @StudentTermId = @StudentTermId, @Part = N'PAYMENTS';
END
