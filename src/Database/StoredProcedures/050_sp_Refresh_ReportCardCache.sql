-- Refreshes the report-card cache of a class's term (narrowed to @Stream when given) or, with
-- @RefreshAll = 1, the whole cache; dbo.rpt_BuildReportCardCache does the work and returns the
-- RowsAffected, DurationSeconds, Message, Status row.
CREATE OR ALTER PROCEDURE dbo.sp_Refresh_ReportCardCache
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50),
    @RefreshAll BIT
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.rpt_BuildReportCardCache @AcademicYear = @AcademicYear, @Term = @Term, @Class = @Class, @Stream = @Stream,
         @RefreshAll = @RefreshAll;
END
