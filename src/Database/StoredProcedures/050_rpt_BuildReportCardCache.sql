-- Rebuilds the report-card cache of a class's term (year, term, class, narrowed to @Stream and
-- @Category when given) or, with @RefreshAll = 1, the whole cache (every year, term and class with
-- an active assessment configuration). The rows of what is refreshed are replaced by one row per
-- active student, subject and configured paper, taken from the marks grid of each subject that has
-- an active configuration for the class (dbo.asst_LoadStudentMarksGrid computes the component
-- scores, paper results, grades and remarks): A1-A5 are the paper's first five unweighted
-- ASSESSMENT marks, CW its CALCULATED score, EOT_Mark its weighted ASSESSMENT mark, Total_Score,
-- Grade and Remark its RESULT. SubjectTotal is the average of the student's paper results in the
-- subject (a paper without a result is left out), graded on the same active grade scale
-- (SubjectGrade, SubjectRemark); Points is that grade's place on the scale, 1 for the grade with the
-- highest MinMark.
-- Returns one row: RowsAffected (cache rows written), DurationSeconds, Message, Status ('SUCCESS',
-- or 'FAILED' with the error in Message, the cache then left as it was).
CREATE OR ALTER PROCEDURE dbo.rpt_BuildReportCardCache
    @AcademicYear NVARCHAR(20),
    @Term NVARCHAR(20),
    @Class NVARCHAR(50),
    @Stream NVARCHAR(50) = NULL,
    @Category NVARCHAR(50) = NULL,
    @RefreshAll BIT = 0
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Started DATETIME2 = SYSDATETIME(), @Rows INT = 0, @Step INT = 0, @Steps INT,
            @Year NVARCHAR(20), @TermOf NVARCHAR(20), @ClassOf NVARCHAR(50), @Subject NVARCHAR(50);
    SET @Stream = NULLIF(@Stream, N'');
    SET @Category = NULLIF(@Category, N'');

    -- one step per class and subject to read the marks grid of
    DECLARE @Work TABLE
    (
        Step INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
        AcademicYear NVARCHAR(20) NOT NULL,
        Term NVARCHAR(20) NOT NULL,
        Class NVARCHAR(50) NOT NULL,
        SubjectCode NVARCHAR(50) NOT NULL
    );
    CREATE TABLE #Grid
    (
        StudentTermId INT NOT NULL,
        StudentNumber NVARCHAR(50) NOT NULL,
        FirstName NVARCHAR(100) NULL,
        LastName NVARCHAR(100) NULL,
        OtherName NVARCHAR(100) NULL,
        PaperId INT NOT NULL,
        PaperName NVARCHAR(200) NULL,
        ComponentId INT NOT NULL,
        ComponentCode NVARCHAR(50) NULL,
        Mark DECIMAL(8,2) NULL,
        Grade NVARCHAR(10) NULL,
        Remark NVARCHAR(200) NULL,
        GradedDate DATETIME2 NULL,
        SubjectType NVARCHAR(20) NULL,
        CompulsorySubjects NVARCHAR(MAX) NULL,
        SelectedOptionalSubjects NVARCHAR(MAX) NULL,
        Step INT NULL
    );

    BEGIN TRY
        INSERT INTO @Work (AcademicYear, Term, Class, SubjectCode)
        SELECT DISTINCT ac.AcademicYear, ac.Term, ac.ClassName, ac.SubjectCode
        FROM dbo.asst_AssessmentConfiguration ac
        WHERE ac.IsActive = 1
          AND (@RefreshAll = 1 OR (ac.AcademicYear = @AcademicYear AND ac.Term = @Term AND ac.ClassName = @Class));
        SET @Steps = @@ROWCOUNT;

        WHILE @Step < @Steps
        BEGIN
            SET @Step = @Step + 1;
            SELECT @Year = AcademicYear, @TermOf = Term, @ClassOf = Class, @Subject = SubjectCode FROM @Work WHERE Step = @Step;
            INSERT INTO #Grid (StudentTermId, StudentNumber, FirstName, LastName, OtherName, PaperId, PaperName, ComponentId,
                               ComponentCode, Mark, Grade, Remark, GradedDate, SubjectType, CompulsorySubjects, SelectedOptionalSubjects)
            EXEC dbo.asst_LoadStudentMarksGrid @AcademicYear = @Year, @Term = @TermOf, @Class = @ClassOf, @Stream = @Stream,
                 @SubjectCode = @Subject, @Status = N'Active', @MarkEntryOnly = 0;
            UPDATE #Grid SET Step = @Step WHERE Step IS NULL;
        END

        BEGIN TRANSACTION;

        DELETE FROM dbo.ReportCardCache
        WHERE @RefreshAll = 1
           OR (AcademicYear = @AcademicYear AND Term = @Term AND Class = @Class
               AND (@Stream IS NULL OR Stream = @Stream) AND (@Category IS NULL OR Category = @Category));

        WITH Parts AS
        (
            SELECT g.StudentTermId, g.StudentNumber, g.FirstName, g.LastName, g.OtherName, w.SubjectCode, g.SubjectType,
                   cp.ConfigurationPaperId, cp.DisplayOrder, g.PaperId, g.PaperName, g.Mark, g.Grade, g.Remark, cc.ComponentType,
                   CASE WHEN cc.ComponentType = N'ASSESSMENT' AND ISNULL(cc.WeightPercentage, 0) = 0 THEN
                       ROW_NUMBER() OVER (PARTITION BY g.StudentTermId, cp.ConfigurationPaperId,
                                              CASE WHEN cc.ComponentType = N'ASSESSMENT' AND ISNULL(cc.WeightPercentage, 0) = 0 THEN 1 END
                                          ORDER BY cc.ComponentOrder, cc.ConfigurationComponentId)
                   END AS APosition,
                   CASE WHEN cc.ComponentType = N'ASSESSMENT' AND cc.WeightPercentage > 0 THEN 1 ELSE 0 END AS IsWeighted
            FROM #Grid g
            INNER JOIN @Work w ON w.Step = g.Step
            INNER JOIN dbo.asst_AssessmentConfigurationComponent cc ON cc.ConfigurationComponentId = g.ComponentId
            INNER JOIN dbo.asst_AssessmentConfigurationPaper cp ON cp.ConfigurationPaperId = cc.ConfigurationPaperId
        ),
        Papers AS
        (
            SELECT StudentTermId, StudentNumber, FirstName, LastName, OtherName, SubjectCode, SubjectType,
                   ConfigurationPaperId, DisplayOrder, PaperId, PaperName,
                   MAX(CASE WHEN APosition = 1 THEN Mark END) AS A1,
                   MAX(CASE WHEN APosition = 2 THEN Mark END) AS A2,
                   MAX(CASE WHEN APosition = 3 THEN Mark END) AS A3,
                   MAX(CASE WHEN APosition = 4 THEN Mark END) AS A4,
                   MAX(CASE WHEN APosition = 5 THEN Mark END) AS A5,
                   MAX(CASE WHEN ComponentType = N'CALCULATED' THEN Mark END) AS CW,
                   MAX(CASE WHEN IsWeighted = 1 THEN Mark END) AS EOT_Mark,
                   MAX(CASE WHEN ComponentType = N'RESULT' THEN Mark END) AS Total_Score,
                   MAX(CASE WHEN ComponentType = N'RESULT' THEN Grade END) AS Grade,
                   MAX(CASE WHEN ComponentType = N'RESULT' THEN Remark END) AS Remark
            FROM Parts
            GROUP BY StudentTermId, StudentNumber, FirstName, LastName, OtherName, SubjectCode, SubjectType,
                     ConfigurationPaperId, DisplayOrder, PaperId, PaperName
        ),
        Subjects AS
        (
            SELECT p.*, CAST(AVG(p.Total_Score) OVER (PARTITION BY p.StudentTermId, p.SubjectCode) AS DECIMAL(8,2)) AS SubjectTotal
            FROM Papers p
        )
        INSERT INTO dbo.ReportCardCache
            (StudentTermId, AcademicYear, Term, Class, Stream, Category, StudentNumber, FirstName, LastName, OtherName,
             SubjectCode, SubjectName, SubjectType, PaperId, PaperName, PaperOrder, A1, A2, A3, A4, A5, CW, EOT_Mark,
             Total_Score, Grade, Remark, SubjectTotal, SubjectGrade, SubjectRemark, Points, CacheDate)
        SELECT s.StudentTermId, t.AcademicYear, t.Term, t.Class, t.Stream, t.Category, s.StudentNumber, s.FirstName, s.LastName,
               s.OtherName, s.SubjectCode, sb.SubjectName, s.SubjectType, s.PaperId, s.PaperName, s.DisplayOrder, s.A1, s.A2, s.A3,
               s.A4, s.A5, s.CW, s.EOT_Mark, s.Total_Score, s.Grade, s.Remark, s.SubjectTotal, sg.Grade, sg.Remark, sg.Points, GETDATE()
        FROM Subjects s
        INNER JOIN dbo.asst_StudentTerm t ON t.StudentTermId = s.StudentTermId
        INNER JOIN dbo.asst_Subject sb ON sb.SubjectCode = s.SubjectCode
        OUTER APPLY (SELECT TOP (1) gs.Grade, gs.Remark,
                            (SELECT COUNT(DISTINCT h.MinMark) FROM dbo.asst_GradeScale h
                             WHERE ISNULL(h.IsActive, 1) = 1 AND h.MinMark > gs.MinMark) + 1 AS Points
                     FROM dbo.asst_GradeScale gs
                     WHERE ISNULL(gs.IsActive, 1) = 1 AND gs.MinMark <= s.SubjectTotal
                     ORDER BY gs.MinMark DESC) sg
        WHERE @Category IS NULL OR t.Category = @Category;
        SET @Rows = @@ROWCOUNT;

        COMMIT TRANSACTION;

        SELECT @Rows AS RowsAffected, DATEDIFF(SECOND, @Started, SYSDATETIME()) AS DurationSeconds,
               N'Report card cache refreshed: ' + CAST(@Rows AS NVARCHAR(12)) + N' rows cached.' AS Message,
               N'SUCCESS' AS Status;
    END TRY
    BEGIN CATCH
        IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
        SELECT 0 AS RowsAffected, DATEDIFF(SECOND, @Started, SYSDATETIME()) AS DurationSeconds,
               N'Report card cache refresh failed: ' + ERROR_MESSAGE() AS Message, N'FAILED' AS Status;
    END CATCH
END
