-- The office creates an ACTIVE parent, numbered PAR and five digits of its id, linked (APPROVED) to
-- the student @StudentNumber, and gets the new ParentId back as the one value. Both rows are saved
-- or neither.
CREATE OR ALTER PROCEDURE dbo.asst_CreateParent
    @ParentName NVARCHAR(150),
    @PhoneNumber NVARCHAR(50),
    @AlternativePhone NVARCHAR(50),
    @Email NVARCHAR(150),
    @Address NVARCHAR(250),
    @NationalId NVARCHAR(50),
    @Occupation NVARCHAR(100),
    @StudentNumber NVARCHAR(50),
    @Relationship NVARCHAR(50),
    @IsPrimary BIT,
    @CanReceiveSMS BIT,
    @CanReceiveEmail BIT
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @ParentId INT;

    BEGIN TRY
        BEGIN TRANSACTION;

        INSERT INTO dbo.asst_Parent
            (ParentName, PhoneNumber, AlternativePhone, Email, Address, NationalId, Occupation, Status, CreatedDate)
        VALUES
            (LTRIM(RTRIM(@ParentName)), @PhoneNumber, @AlternativePhone, @Email, @Address, @NationalId,
             @Occupation, N'ACTIVE', GETDATE());
        SET @ParentId = SCOPE_IDENTITY();

        UPDATE dbo.asst_Parent
        SET ParentNumber = N'PAR' + CASE WHEN @ParentId < 100000
            THEN RIGHT(N'0000' + CAST(@ParentId AS NVARCHAR(10)), 5)
            ELSE CAST(@ParentId AS NVARCHAR(10)) END
        WHERE ParentId = @ParentId;

        EXEC dbo.asst_SaveParentStudentLink
            @ParentId = @ParentId, @StudentNumber = @StudentNumber, @Relationship = @Relationship,
            @IsPrimary = @IsPrimary, @CanReceiveSMS = @CanReceiveSMS, @CanReceiveEmail = @CanReceiveEmail,
            @Status = N'APPROVED';

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        THROW;
    END CATCH

    SELECT @ParentId AS ParentId;
END
