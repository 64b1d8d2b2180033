-- Deletes one report comment.
CREATE OR ALTER PROCEDURE dbo.rpt_DeleteReportComments
    @CommentId INT
AS
BEGIN
    DELETE FROM dbo.Comments WHERE Id = @CommentId;
END
