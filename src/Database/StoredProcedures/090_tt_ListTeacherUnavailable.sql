-- A teacher's unavailability of the term by date and time, narrowed to dates from @FromDate to
-- @ToDate or to one entry. Shared by the week blocks and the add and remove calls.
CREATE OR ALTER PROCEDURE dbo.tt_ListTeacherUnavailable
    @StaffTermlyId INT,
    @FromDate DATE = NULL,
    @ToDate DATE = NULL,
    @UnavailableId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT UnavailableId, StaffTermlyId, UnavailableDate,
           DATEDIFF(DAY, CAST('19000101' AS DATE), UnavailableDate) % 7 + 1 AS IsoDayOfWeek,
           StartTime, EndTime, Reason, CreatedBy, CreatedDate
    FROM dbo.tt_TeacherUnavailable
    WHERE StaffTermlyId = @StaffTermlyId
      AND (@FromDate IS NULL OR UnavailableDate >= @FromDate)
      AND (@ToDate IS NULL OR UnavailableDate <= @ToDate)
      AND (@UnavailableId IS NULL OR UnavailableId = @UnavailableId)
    ORDER BY UnavailableDate, StartTime, UnavailableId;
END
