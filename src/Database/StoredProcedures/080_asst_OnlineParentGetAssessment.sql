-- A student term's results as its report card shows them: one row per subject of the report-card
-- cache (dbo.ReportCardCache, built from the marks by dbo.rpt_BuildReportCardCache), with the
-- subject's total (the average of its paper results), grade, remark and points, the result, grade
-- and remark of its first and second paper (in the configuration's paper order), and whether the
-- subject is compulsory or optional for the student.
CREATE OR ALTER PROCEDURE dbo.asst_OnlineParentGetAssessment
    @StudentTermId INT
AS
BEGIN
    SET NOCOUNT ON;

    WITH Papers AS
    (
        SELECT c.*, ROW_NUMBER() OVER (PARTITION BY c.SubjectCode ORDER BY c.PaperOrder, c.PaperId) AS PaperNo
        FROM dbo.ReportCardCache c
        WHERE c.StudentTermId = @StudentTermId
    )
    SELECT StudentTermId, StudentNumber, SubjectCode, MAX(SubjectName) AS SubjectName,
           MAX(SubjectTotal) AS Total_Score, MAX(SubjectGrade) AS Grade, MAX(SubjectRemark) AS Remark,
           MAX(Points) AS Points,
           MAX(CASE WHEN PaperNo = 1 THEN Total_Score END) AS Total_Score_P1,
           MAX(CASE WHEN PaperNo = 1 THEN Grade END) AS Grade_P1,
           MAX(CASE WHEN PaperNo = 1 THEN Remark END) AS Remark_P1,
           MAX(CASE WHEN PaperNo = 2 THEN Total_Score END) AS Total_Score_P2,
           MAX(CASE WHEN PaperNo = 2 THEN Grade END) AS Grade_P2,
           MAX(CASE WHEN PaperNo = 2 THEN Remark END) AS Remark_P2,
           MAX(SubjectType) AS SubjectCategory
    FROM Papers
    GROUP BY StudentTermId, StudentNumber, SubjectCode
    ORDER BY SubjectCode;
END
