-- Makes an APPROVED link its student's primary parent (the student's other links stop being
-- primary); returns Success = 1, no row when the link is unknown or not APPROVED.
CREATE OR ALTER PROCEDURE dbo.asst_SetPrimaryParent
    @ParentStudentId INT
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_ParentStudent
    SET IsPrimary = 1, ModifiedDate = GETDATE()
    WHERE ParentStudentId = @ParentStudentId AND Status = N'APPROVED';
    IF @@ROWCOUNT = 0 RETURN;

    EXEC dbo.asst_KeepOnePrimaryParent @ParentStudentId = @ParentStudentId;
    SELECT CAST(1 AS BIT) AS Success;
END
