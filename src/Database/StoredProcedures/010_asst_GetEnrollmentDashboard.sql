-- Seven result sets, in the order the caller reads them: summary counts; active students by
-- gender, class, section and payment code; admissions per month over the last twelve months; the
-- ten latest admissions. Admissions are counted on EntryDate; weeks start on Monday.
CREATE OR ALTER PROCEDURE dbo.asst_GetEnrollmentDashboard
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Today DATE = CAST(GETDATE() AS DATE);
    DECLARE @WeekStart DATE = DATEADD(DAY, -(DATEDIFF(DAY, CAST('19000101' AS DATE), @Today) % 7), @Today);
    DECLARE @MonthStart DATE = DATEADD(DAY, 1 - DAY(@Today), @Today);
    DECLARE @YearStart DATE = DATEADD(MONTH, 1 - MONTH(@Today), @MonthStart);

    SELECT
        COUNT(*) AS TotalStudents,
        ISNULL(SUM(CASE WHEN Status = N'Active' THEN 1 ELSE 0 END), 0) AS ActiveStudents,
        ISNULL(SUM(CASE WHEN Status = N'Active' THEN 0 ELSE 1 END), 0) AS InactiveStudents,
        ISNULL(SUM(CASE WHEN EntryDate >= @Today THEN 1 ELSE 0 END), 0) AS AdmissionsToday,
        ISNULL(SUM(CASE WHEN EntryDate >= @WeekStart THEN 1 ELSE 0 END), 0) AS AdmissionsThisWeek,
        ISNULL(SUM(CASE WHEN EntryDate >= @MonthStart THEN 1 ELSE 0 END), 0) AS AdmissionsThisMonth,
        ISNULL(SUM(CASE WHEN EntryDate >= @YearStart THEN 1 ELSE 0 END), 0) AS AdmissionsThisYear
    FROM dbo.asst_StudentMaster;

    SELECT ISNULL(NULLIF(Gender, N''), N'Unspecified') AS GroupName, COUNT(*) AS TotalCount
    FROM dbo.asst_StudentMaster
    WHERE Status = N'Active'
    GROUP BY ISNULL(NULLIF(Gender, N''), N'Unspecified')
    ORDER BY GroupName;

    SELECT ISNULL(NULLIF(DefaultClass, N''), N'Unspecified') AS GroupName, COUNT(*) AS TotalCount
    FROM dbo.asst_StudentMaster
    WHERE Status = N'Active'
    GROUP BY ISNULL(NULLIF(DefaultClass, N''), N'Unspecified')
    ORDER BY GroupName;

    SELECT ISNULL(NULLIF(DefaultSection, N''), N'Unspecified') AS GroupName, COUNT(*) AS TotalCount
    FROM dbo.asst_StudentMaster
    WHERE Status = N'Active'
    GROUP BY ISNULL(NULLIF(DefaultSection, N''), N'Unspecified')
    ORDER BY GroupName;

    SELECT ISNULL(NULLIF(PaymentCode, N''), N'Unspecified') AS GroupName, COUNT(*) AS TotalCount
    FROM dbo.asst_StudentMaster
    WHERE Status = N'Active'
    GROUP BY ISNULL(NULLIF(PaymentCode, N''), N'Unspecified')
    ORDER BY GroupName;

    SELECT CAST(YEAR(EntryDate) AS NVARCHAR(4)) + N'-' + RIGHT(N'0' + CAST(MONTH(EntryDate) AS NVARCHAR(2)), 2) AS GroupName,
           COUNT(*) AS TotalCount
    FROM dbo.asst_StudentMaster
    WHERE EntryDate >= DATEADD(MONTH, -11, @MonthStart)
    GROUP BY YEAR(EntryDate), MONTH(EntryDate)
    ORDER BY GroupName;

    SELECT TOP (10)
        ROW_NUMBER() OVER (ORDER BY EntryDate DESC, StudentId DESC) AS RowNum,
        StudentId, StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass,
        DefaultStream, DefaultSection, Category, EntryDate, PaymentCode, Status
    FROM dbo.asst_StudentMaster
    ORDER BY EntryDate DESC, StudentId DESC;
END
