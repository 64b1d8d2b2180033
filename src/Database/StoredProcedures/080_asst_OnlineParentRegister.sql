-- A parent registers on line: a PENDING parent with an online account (username, password hash,
-- the student named at registration), which expires 30 days later unless approved. Returns the new
-- ParentId in @ParentId. Refused (THROW) when the username is taken.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentRegister
    @ParentName NVARCHAR(150),
    @PhoneNumber NVARCHAR(50),
    @AlternativePhone NVARCHAR(50),
    @Email NVARCHAR(150),
    @Address NVARCHAR(250),
    @NationalId NVARCHAR(50),
    @Occupation NVARCHAR(100),
    @Username NVARCHAR(100),
    @PasswordHash NVARCHAR(500),
    @RegistrationStudentName NVARCHAR(150),
    @ParentId INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;

    SET @ParentId = NULL;
    SET @Username = LTRIM(RTRIM(@Username));
    IF EXISTS (SELECT 1 FROM dbo.asst_ParentOnlineAccount WHERE Username = @Username)
        THROW 50001, N'The username is already taken.', 1;

    BEGIN TRY
        BEGIN TRANSACTION;

        INSERT INTO dbo.asst_Parent
            (ParentName, PhoneNumber, AlternativePhone, Email, Address, NationalId, Occupation, Status, CreatedDate)
        VALUES
            (LTRIM(RTRIM(@ParentName)), LTRIM(RTRIM(@PhoneNumber)), @AlternativePhone, @Email, @Address,
             @NationalId, @Occupation, N'PENDING', GETDATE());
        SET @ParentId = SCOPE_IDENTITY();

        INSERT INTO dbo.asst_ParentOnlineAccount
            (ParentId, Username, PasswordHash, RegistrationStudentName, RegistrationExpiresDate, CreatedDate)
        VALUES
            (@ParentId, @Username, @PasswordHash, @RegistrationStudentName, DATEADD(DAY, 30, GETDATE()), GETDATE());

        COMMIT TRANSACTION;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        SET @ParentId = NULL;
        THROW;
    END CATCH
END
