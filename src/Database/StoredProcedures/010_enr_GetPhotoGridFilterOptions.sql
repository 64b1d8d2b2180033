-- The photo grid's filter choices, five result sets in this order: academic years (latest first),
-- terms, classes, streams and categories, each from the term rows and (for the last three) the
-- students' defaults, without NULLs or blanks.
CREATE OR ALTER PROCEDURE dbo.enr_GetPhotoGridFilterOptions
AS
BEGIN
    SET NOCOUNT ON;

    SELECT DISTINCT AcademicYear FROM dbo.asst_StudentTerm
    WHERE AcademicYear <> N''
    ORDER BY AcademicYear DESC;

    SELECT DISTINCT Term FROM dbo.asst_StudentTerm
    WHERE Term <> N''
    ORDER BY Term;

    SELECT Class FROM dbo.asst_StudentTerm WHERE Class <> N''
    UNION
    SELECT DefaultClass FROM dbo.asst_StudentMaster WHERE DefaultClass <> N''
    ORDER BY Class;

    SELECT Stream FROM dbo.asst_StudentTerm WHERE Stream <> N''
    UNION
    SELECT DefaultStream FROM dbo.asst_StudentMaster WHERE DefaultStream <> N''
    ORDER BY Stream;

    SELECT Category FROM dbo.asst_StudentTerm WHERE Category <> N''
    UNION
    SELECT Category FROM dbo.asst_StudentMaster WHERE Category <> N''
    ORDER BY Category;
END
