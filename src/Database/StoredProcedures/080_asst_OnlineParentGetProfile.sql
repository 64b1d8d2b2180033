-- An online parent's profile; no row when the parent has no online account.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentGetProfile
    @ParentId INT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.asst_OnlineParentRows @ParentId = @ParentId;
END
