-- Edits a parent's details; returns Success = 1, no row when the parent is unknown.
CREATE OR ALTER PROCEDURE dbo.asst_UpdateParent
    @ParentId INT,
    @ParentName NVARCHAR(150),
    @PhoneNumber NVARCHAR(50),
    @AlternativePhone NVARCHAR(50),
    @Email NVARCHAR(150),
    @Address NVARCHAR(250),
    @NationalId NVARCHAR(50),
    @Occupation NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_Parent
    SET ParentName = LTRIM(RTRIM(@ParentName)),
        PhoneNumber = @PhoneNumber,
        AlternativePhone = @AlternativePhone,
        Email = @Email,
        Address = @Address,
        NationalId = @NationalId,
        Occupation = @Occupation,
        ModifiedDate = GETDATE()
    WHERE ParentId = @ParentId;

    IF @@ROWCOUNT > 0 SELECT CAST(1 AS BIT) AS Success;
END
