-- An ACTIVE online parent asks for a student: the pair's link becomes PENDING until the school
-- approves or rejects it. Returns the link (one row); refused with THROW when the parent is not
-- active, the student is unknown, or the pair is already linked or requested.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentRequestStudent
    @ParentId INT,
    @StudentNumber NVARCHAR(50),
    @Relationship NVARCHAR(50),
    @IsPrimary BIT,
    @CanReceiveSMS BIT,
    @CanReceiveEmail BIT
AS
BEGIN
    SET NOCOUNT ON;

    IF NOT EXISTS (SELECT 1 FROM dbo.asst_Parent WHERE ParentId = @ParentId AND Status = N'ACTIVE')
        THROW 50001, N'The parent account is not active.', 1;

    DECLARE @ParentStudentId INT;
    EXEC dbo.asst_SaveParentStudentLink
        @ParentId = @ParentId, @StudentNumber = @StudentNumber, @Relationship = @Relationship,
        @IsPrimary = @IsPrimary, @CanReceiveSMS = @CanReceiveSMS, @CanReceiveEmail = @CanReceiveEmail,
        @Status = N'PENDING', @ParentStudentId = @ParentStudentId OUTPUT;

    SELECT ParentStudentId, ParentId, StudentNumber, Status
    FROM dbo.asst_ParentStudent
    WHERE ParentStudentId = @ParentStudentId;
END
