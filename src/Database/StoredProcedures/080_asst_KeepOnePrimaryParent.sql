-- When the link @ParentStudentId is APPROVED and primary, the student's other links stop being
-- primary, so a student has one primary parent. Returns nothing.
CREATE OR ALTER PROCEDURE dbo.asst_KeepOnePrimaryParent
    @ParentStudentId INT
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_ParentStudent
    SET IsPrimary = 0, ModifiedDate = GETDATE()
    WHERE IsPrimary = 1
      AND ParentStudentId <> @ParentStudentId
      AND StudentNumber = (SELECT StudentNumber FROM dbo.asst_ParentStudent
                           WHERE ParentStudentId = @ParentStudentId AND Status = N'APPROVED' AND IsPrimary = 1);
END
