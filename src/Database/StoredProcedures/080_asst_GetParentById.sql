-- One parent, as asst_SearchParents returns it; no row when the id is unknown.
CREATE OR ALTER PROCEDURE dbo.asst_GetParentById
    @ParentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_SearchParents @ParentId = @ParentId;
END
