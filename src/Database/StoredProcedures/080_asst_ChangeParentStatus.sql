-- Moves parent @ParentId from @FromStatus to @ToStatus and returns Success = 1; no row when the
-- parent is not in @FromStatus. A parent that becomes ACTIVE without a number is numbered PAR and
-- five digits of its id.
CREATE OR ALTER PROCEDURE dbo.asst_ChangeParentStatus
    @ParentId INT,
    @FromStatus NVARCHAR(20),
    @ToStatus NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE dbo.asst_Parent
    SET Status = @ToStatus,
        ParentNumber = ISNULL(ParentNumber, CASE WHEN @ToStatus = N'ACTIVE' THEN N'PAR' + CASE WHEN ParentId < 100000
            THEN RIGHT(N'0000' + CAST(ParentId AS NVARCHAR(10)), 5)
            ELSE CAST(ParentId AS NVARCHAR(10)) END END),
        ModifiedDate = GETDATE()
    WHERE ParentId = @ParentId AND Status = @FromStatus;

    IF @@ROWCOUNT > 0 SELECT CAST(1 AS BIT) AS Success;
END
