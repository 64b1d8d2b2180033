-- Adds a room (@RoomId NULL) or edits one, and returns the saved row. An unknown @RoomId returns
-- no row.
CREATE OR ALTER PROCEDURE dbo.tt_SaveRoom
    @RoomId INT = NULL,
    @RoomCode NVARCHAR(30),
    @RoomName NVARCHAR(100),
    @RoomType NVARCHAR(50) = NULL,
    @Capacity INT = NULL,
    @IsActive BIT = 1
AS
BEGIN
    SET NOCOUNT ON;

    IF @RoomId IS NULL
    BEGIN
        INSERT INTO dbo.tt_Room (RoomCode, RoomName, RoomType, Capacity, IsActive)
        VALUES (@RoomCode, @RoomName, @RoomType, @Capacity, @IsActive);
        SET @RoomId = SCOPE_IDENTITY();
    END
    ELSE
        UPDATE dbo.tt_Room
        SET RoomCode = @RoomCode,
            RoomName = @RoomName,
            RoomType = @RoomType,
            Capacity = @Capacity,
            IsActive = @IsActive,
            ModifiedDate = GETDATE()
        WHERE RoomId = @RoomId;

    SELECT RoomId, RoomCode, RoomName, RoomType, Capacity, IsActive
    FROM dbo.tt_Room
    WHERE RoomId = @RoomId;
END
