-- Refreshes the report-card cache of a class's term for one stream or one category (NULL = all);
-- dbo.rpt_BuildReportCardCache does the work and returns the RowsAffected, DurationSeconds, Message,
-- Status row.
CREATE OR ALTER PROCEDURE dbo.sp_Refresh_TermCache
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.rpt_BuildReportCardCache @AcademicYear = @AcademicYear, @Term = @Term, @Class = @Class, @Stream = @Stream,
         @Category = @Category;
END
