-- Moves the link @ParentStudentId from @FromStatus to @ToStatus (only the parent's own link when
-- @ParentId is given) and returns Success = 1; no row when the link is not in @FromStatus. A link
-- that becomes APPROVED and is primary leaves the student's other links not primary.
CREATE OR ALTER PROCEDURE dbo.asst_ChangeParentStudentStatus
    @ParentStudentId INT,
    @FromStatus NVARCHAR(20),
    @ToStatus NVARCHAR(20),
    @ParentId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_ParentStudent
    SET Status = @ToStatus, ModifiedDate = GETDATE()
    WHERE ParentStudentId = @ParentStudentId
      AND Status = @FromStatus
      AND (@ParentId IS NULL OR ParentId = @ParentId);
    IF @@ROWCOUNT = 0 RETURN;

    EXEC dbo.asst_KeepOnePrimaryParent @ParentStudentId = @ParentStudentId;
    SELECT CAST(1 AS BIT) AS Success;
END
