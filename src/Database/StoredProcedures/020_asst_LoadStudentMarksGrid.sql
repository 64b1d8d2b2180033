-- The marks grid of a subject for a class in a term: one row per student who takes the subject
-- (compulsory for the class, or chosen as optional) x active paper x active component of the class's
-- active assessment configuration for the subject, narrowed by stream ('' or NULL = all) and term
-- status. ComponentId is the ConfigurationComponentId that marks are saved under.
-- Mark is the entered mark of an ASSESSMENT component; per student and paper, the "A" components
-- (ASSESSMENT without a weight) give a CALCULATED component sum(A marks) / sum(A max scores of the
-- marked ones) x its weight (or its MaxScore when it has no weight), and a RESULT component is the
-- sum of the CALCULATED values plus mark / MaxScore x weight of each weighted ASSESSMENT component,
-- or, on a paper with no CALCULATED and no weighted component, 100 x sum(A marks) / sum(A max scores).
-- Grade and Remark come from the active grade-scale row with the highest MinMark not above the
-- percentage (mark / MaxScore x 100; a RESULT counts as a percentage itself).
-- @MarkEntryOnly keeps only the components that take entered marks.
CREATE OR ALTER PROCEDURE dbo.asst_LoadStudentMarksGrid
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @SubjectCode NVARCHAR(50),
    @Status NVARCHAR(20) = NULL,
    @MarkEntryOnly BIT = 0
AS
BEGIN
    SET NOCOUNT ON;

    WITH Students AS
    (
        SELECT t.StudentTermId, t.StudentNumber, m.FirstName, m.LastName, m.OtherName,
               CASE WHEN cs.IsCompulsory = 1 THEN N'COMPULSORY' ELSE N'OPTIONAL' END AS SubjectType,
               (SELECT STRING_AGG(c.SubjectCode, N', ') WITHIN GROUP (ORDER BY c.SubjectCode)
                FROM dbo.asst_ClassTermSubject c
                WHERE c.AcademicYear = t.AcademicYear AND c.Term = t.Term AND c.Class = t.Class
                  AND c.IsCompulsory = 1) AS CompulsorySubjects,
               (SELECT STRING_AGG(o.SubjectCode, N', ') WITHIN GROUP (ORDER BY o.SubjectCode)
                FROM dbo.asst_StudentOptionalSubject o WHERE o.StudentTermId = t.StudentTermId) AS SelectedOptionalSubjects
        FROM dbo.asst_StudentTerm t
        INNER JOIN dbo.asst_StudentMaster m ON m.StudentNumber = t.StudentNumber
        LEFT JOIN dbo.asst_ClassTermSubject cs
            ON cs.AcademicYear = t.AcademicYear AND cs.Term = t.Term AND cs.Class = t.Class
           AND cs.SubjectCode = @SubjectCode
        WHERE t.AcademicYear = @AcademicYear AND t.Term = @Term AND t.Class = @Class
          AND (ISNULL(@Stream, N'') = N'' OR t.Stream = @Stream)
          AND (@Status IS NULL OR t.Status = @Status)
          AND (cs.IsCompulsory = 1
               OR EXISTS (SELECT 1 FROM dbo.asst_StudentOptionalSubject o
                          WHERE o.StudentTermId = t.StudentTermId AND o.SubjectCode = @SubjectCode))
    ),
    Cells AS
    (
        SELECT s.*, cp.ConfigurationPaperId, cp.PaperId, sp.PaperName, cp.DisplayOrder, cc.ConfigurationComponentId,
               cc.ComponentCode, cc.ComponentType, cc.MaxScore, cc.ComponentOrder, mk.Mark AS Entered, mk.GradedDate,
               ISNULL(cc.WeightPercentage, cc.MaxScore) AS CalcScale,
               SUM(CASE WHEN cc.ComponentType = N'ASSESSMENT' AND ISNULL(cc.WeightPercentage, 0) = 0 THEN mk.Mark END)
                   OVER (PARTITION BY s.StudentTermId, cp.ConfigurationPaperId) AS AMarks,
               SUM(CASE WHEN cc.ComponentType = N'ASSESSMENT' AND ISNULL(cc.WeightPercentage, 0) = 0
                         AND mk.Mark IS NOT NULL THEN cc.MaxScore END)
                   OVER (PARTITION BY s.StudentTermId, cp.ConfigurationPaperId) AS AMax,
               SUM(CASE WHEN cc.ComponentType = N'ASSESSMENT' AND cc.WeightPercentage > 0
                        THEN mk.Mark * cc.WeightPercentage / NULLIF(cc.MaxScore, 0) END)
                   OVER (PARTITION BY s.StudentTermId, cp.ConfigurationPaperId) AS Weighted,
               SUM(CASE WHEN cc.ComponentType = N'CALCULATED' THEN ISNULL(cc.WeightPercentage, cc.MaxScore) END)
                   OVER (PARTITION BY s.StudentTermId, cp.ConfigurationPaperId) AS CalcWeight,
               COUNT(CASE WHEN cc.ComponentType = N'CALCULATED'
                            OR (cc.ComponentType = N'ASSESSMENT' AND cc.WeightPercentage > 0) THEN 1 END)
                   OVER (PARTITION BY s.StudentTermId, cp.ConfigurationPaperId) AS WeightedParts
        FROM Students s
        CROSS JOIN dbo.asst_AssessmentConfiguration ac
        INNER JOIN dbo.asst_AssessmentConfigurationPaper cp
            ON cp.AssessmentConfigurationId = ac.AssessmentConfigurationId AND cp.IsActive = 1
        INNER JOIN dbo.asst_SubjectPaper sp ON sp.PaperId = cp.PaperId
        INNER JOIN dbo.asst_AssessmentConfigurationComponent cc
            ON cc.ConfigurationPaperId = cp.ConfigurationPaperId AND cc.IsActive = 1
        LEFT JOIN dbo.asst_StudentComponentMark mk
            ON mk.StudentTermId = s.StudentTermId AND mk.ConfigurationComponentId = cc.ConfigurationComponentId
        WHERE ac.AcademicYear = @AcademicYear AND ac.Term = @Term AND ac.ClassName = @Class
          AND ac.SubjectCode = @SubjectCode AND ac.IsActive = 1
          AND (@MarkEntryOnly = 0 OR (cc.ComponentType = N'ASSESSMENT' AND cc.AllowMarkEntry = 1))
    ),
    Valued AS
    (
        SELECT c.*,
               CASE c.ComponentType
                   WHEN N'ASSESSMENT' THEN c.Entered
                   WHEN N'CALCULATED' THEN c.AMarks / NULLIF(c.AMax, 0) * c.CalcScale
                   ELSE CASE WHEN c.WeightedParts = 0 THEN c.AMarks * 100 / NULLIF(c.AMax, 0)
                             WHEN c.AMax > 0 OR c.Weighted IS NOT NULL
                             THEN ISNULL(c.AMarks / NULLIF(c.AMax, 0) * c.CalcWeight, 0) + ISNULL(c.Weighted, 0)
                        END
               END AS Score,
               CASE c.ComponentType
                   WHEN N'ASSESSMENT' THEN c.Entered * 100 / NULLIF(c.MaxScore, 0)
                   WHEN N'CALCULATED' THEN c.AMarks * 100 / NULLIF(c.AMax, 0)
               END AS Percentage
        FROM Cells c
    )
    SELECT v.StudentTermId, v.StudentNumber, v.FirstName, v.LastName, v.OtherName, v.PaperId, v.PaperName,
           v.ConfigurationComponentId AS ComponentId, v.ComponentCode, CAST(v.Score AS DECIMAL(8,2)) AS Mark,
           g.Grade, g.Remark, v.GradedDate, v.SubjectType, v.CompulsorySubjects, v.SelectedOptionalSubjects
    FROM Valued v
    OUTER APPLY (SELECT TOP (1) gs.Grade, gs.Remark
                 FROM dbo.asst_GradeScale gs
                 WHERE ISNULL(gs.IsActive, 1) = 1 AND gs.MinMark <= ISNULL(v.Percentage, v.Score)
                 ORDER BY gs.MinMark DESC) g
    ORDER BY v.LastName, v.FirstName, v.StudentNumber, v.DisplayOrder, v.ConfigurationPaperId, v.ComponentOrder,
             v.ConfigurationComponentId;
END
