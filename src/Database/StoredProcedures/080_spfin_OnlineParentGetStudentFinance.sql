-- The fee position of a student term that the parent reaches (see spfin_OnlineParentFinancePart);
-- no row otherwise or when @StudentNumber is not the term's student.
CREATE OR ALTER PROCEDURE dbo.spfin_OnlineParentGetStudentFinance
    @ParentId INT,
    @StudentNumber NVARCHAR(50),
    @StudentTermId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.spfin_OnlineParentFinancePart @ParentId = @ParentId, @StudentTermId = @StudentTermId, @Part = N'SUMMARY',
         @StudentNumber = @StudentNumber;
END
