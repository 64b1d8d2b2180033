-- Links parent @ParentId to a student with status @Status (APPROVED by the office, PENDING when the
-- parent asks on line), reusing the pair's earlier link if there is one, and returns its id in
-- @ParentStudentId. Refused (THROW) when the parent or the student is unknown, or when the pair is
-- already APPROVED or already has status @Status.
CREATE OR ALTER PROCEDURE dbo.asst_SaveParentStudentLink
    @ParentId INT,
    @StudentNumber NVARCHAR(50),
    @Relationship NVARCHAR(50),
    @IsPrimary BIT,
    @CanReceiveSMS BIT,
    @CanReceiveEmail BIT,
    @Status NVARCHAR(20),
    @ParentStudentId INT = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Number NVARCHAR(50) =
        (SELECT StudentNumber FROM dbo.asst_StudentMaster WHERE StudentNumber = LTRIM(RTRIM(@StudentNumber)));
    IF @Number IS NULL
        THROW 50001, N'Student not found.', 1;
    IF NOT EXISTS (SELECT 1 FROM dbo.asst_Parent WHERE ParentId = @ParentId)
        THROW 50001, N'Parent not found.', 1;

    DECLARE @Current NVARCHAR(20);
    SET @ParentStudentId = NULL;
    SELECT @ParentStudentId = ParentStudentId, @Current = Status
    FROM dbo.asst_ParentStudent
    WHERE ParentId = @ParentId AND StudentNumber = @Number;

    IF @Current = N'APPROVED'
        THROW 50001, N'The parent is already linked to this student.', 1;
    IF @Current = @Status
        THROW 50001, N'The student has already been requested.', 1;

    IF @ParentStudentId IS NULL
    BEGIN
        INSERT INTO dbo.asst_ParentStudent
            (ParentId, StudentNumber, Relationship, IsPrimary, CanReceiveSMS, CanReceiveEmail, Status, CreatedDate)
        VALUES
            (@ParentId, @Number, @Relationship, ISNULL(@IsPrimary, 0), ISNULL(@CanReceiveSMS, 1),
             ISNULL(@CanReceiveEmail, 1), @Status, GETDATE());
        SET @ParentStudentId = SCOPE_IDENTITY();
    END
    ELSE
        UPDATE dbo.asst_ParentStudent
        SET Relationship = @Relationship,
            IsPrimary = ISNULL(@IsPrimary, 0),
            CanReceiveSMS = ISNULL(@CanReceiveSMS, 1),
            CanReceiveEmail = ISNULL(@CanReceiveEmail, 1),
            Status = @Status,
            ModifiedDate = GETDATE()
        WHERE ParentStudentId = @ParentStudentId;

    EXEC dbo.asst_KeepOnePrimaryParent @ParentStudentId = @ParentStudentId;
END
