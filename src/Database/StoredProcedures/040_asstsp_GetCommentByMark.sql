-- The comment for a mark: the active comment text of an active descriptor for the year, term, class
-- and comment type whose range holds the mark (bounds included). Where two ranges share an edge, the
-- higher range wins.
CREATE OR ALTER PROCEDURE dbo.asstsp_GetCommentByMark
    @AcademicYear INT,
    @Term NVARCHAR(50),
    @Class NVARCHAR(50),
    @CommentType NVARCHAR(50),
    @Mark DECIMAL(18,2)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT TOP (1) t.CommentTextId, t.CommentDescriptorId, t.CommentText, t.MinMark, t.MaxMark, t.IsActive,
        t.CreatedDate, t.ModifiedDate
    FROM dbo.asst_CommentText t
    INNER JOIN dbo.asst_CommentDescriptor d ON d.CommentDescriptorId = t.CommentDescriptorId
    WHERE d.AcademicYear = @AcademicYear
      AND d.Term = @Term
      AND d.Class = @Class
      AND d.CommentType = @CommentType
      AND d.IsActive = 1
      AND t.IsActive = 1
      AND @Mark BETWEEN t.MinMark AND t.MaxMark
    ORDER BY t.MinMark DESC, t.CommentTextId;
END
