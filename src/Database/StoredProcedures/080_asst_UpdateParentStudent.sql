-- Edits a link's relationship, primary flag and contact flags; returns Success = 1, no row when the
-- link is unknown.
CREATE OR ALTER PROCEDURE dbo.asst_UpdateParentStudent
    @ParentStudentId INT,
    @Relationship NVARCHAR(50),
    @IsPrimary BIT,
    @CanReceiveSMS BIT,
    @CanReceiveEmail BIT
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_ParentStudent
    SET Relationship = @Relationship,
        IsPrimary = ISNULL(@IsPrimary, 0),
        CanReceiveSMS = ISNULL(@CanReceiveSMS, 1),
        CanReceiveEmail = ISNULL(@CanReceiveEmail, 1),
        ModifiedDate = GETDATE()
    WHERE ParentStudentId = @ParentStudentId;
    IF @@ROWCOUNT = 0 RETURN;

    EXEC dbo.asst_KeepOnePrimaryParent @ParentStudentId = @ParentStudentId;
    SELECT CAST(1 AS BIT) AS Success;
END
