-- Every parent, as asst_SearchParents returns them.
CREATE OR ALTER PROCEDURE dbo.asst_GetAllParents
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_SearchParents;
END
