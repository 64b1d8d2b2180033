-- Rooms by code; only the active ones when @ActiveOnly = 1.
CREATE OR ALTER PROCEDURE dbo.tt_GetRooms
    @ActiveOnly BIT = 1
AS
BEGIN
    SET NOCOUNT ON;

    SELECT RoomId, RoomCode, RoomName, RoomType, Capacity, IsActive
    FROM dbo.tt_Room
    WHERE @ActiveOnly = 0 OR IsActive = 1
    ORDER BY RoomCode;
END
