-- Updates the students whose numbers are imported (a NULL value keeps the stored one); unknown
-- numbers and rows without a number are ignored. The caller's count is the rows updated.
CREATE OR ALTER PROCEDURE dbo.asst_BulkUpdateStudentMaster
    @Students dbo.StudentMasterBulkTVP READONLY
AS
BEGIN
    SET NOCOUNT OFF;

    UPDATE m
    SET FirstName = ISNULL(s.FirstName, m.FirstName),
        LastName = ISNULL(s.LastName, m.LastName),
        OtherName = ISNULL(s.OtherName, m.OtherName),
        Gender = ISNULL(s.Gender, m.Gender),
        DefaultClass = ISNULL(s.DefaultClass, m.DefaultClass),
        DefaultStream = ISNULL(s.DefaultStream, m.DefaultStream),
        DefaultSection = ISNULL(s.DefaultSection, m.DefaultSection),
        DefaultHouse = ISNULL(s.DefaultHouse, m.DefaultHouse),
        Category = ISNULL(s.Category, m.Category),
        LIN = ISNULL(s.LIN, m.LIN),
        PaymentCode = ISNULL(s.PaymentCode, m.PaymentCode),
        Status = ISNULL(s.Status, m.Status),
        ModifiedDate = GETDATE()
    FROM dbo.asst_StudentMaster m
    INNER JOIN @Students s ON m.StudentNumber = LTRIM(RTRIM(s.StudentNumber));
END
