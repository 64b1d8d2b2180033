-- The comment screens' filter choices as (OptionType, OptionValue) rows: the academic years, terms,
-- classes and comment types of the descriptors, and the active comment types.
CREATE OR ALTER PROCEDURE dbo.asstsp_GetCommentFilterOptions
AS
BEGIN
    SET NOCOUNT ON;

    SELECT N'AcademicYear' AS OptionType, CAST(AcademicYear AS NVARCHAR(20)) AS OptionValue
    FROM dbo.asst_CommentDescriptor
    UNION
    SELECT N'Term', Term FROM dbo.asst_CommentDescriptor WHERE Term IS NOT NULL
    UNION
    SELECT N'Class', Class FROM dbo.asst_CommentDescriptor WHERE Class IS NOT NULL
    UNION
    SELECT N'CommentType', CommentType FROM dbo.asst_CommentDescriptor
    UNION
    SELECT N'CommentType', CommentType FROM dbo.asst_CommentType WHERE IsActive = 1
    ORDER BY OptionType, OptionValue;
END
