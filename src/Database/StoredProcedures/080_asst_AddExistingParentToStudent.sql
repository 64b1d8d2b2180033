-- The office links an existing parent to a student (APPROVED); returns Success = 1. A pending,
-- rejected, revoked, cancelled or removed link of the same pair becomes APPROVED again.
CREATE OR ALTER PROCEDURE dbo.asst_AddExistingParentToStudent
    @ParentId INT,
    @StudentNumber NVARCHAR(50),
    @Relationship NVARCHAR(50),
    @IsPrimary BIT,
    @CanReceiveSMS BIT,
    @CanReceiveEmail BIT
AS
BEGIN
    SET NOCOUNT ON;

    EXEC dbo.asst_SaveParentStudentLink
        @ParentId = @ParentId, @StudentNumber = @StudentNumber, @Relationship = @Relationship,
        @IsPrimary = @IsPrimary, @CanReceiveSMS = @CanReceiveSMS, @CanReceiveEmail = @CanReceiveEmail,
        @Status = N'APPROVED';

    SELECT CAST(1 AS BIT) AS Success;
END
