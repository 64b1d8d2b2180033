-- Parent-student links with the parent's and the student's details, filtered by parent, student,
-- link status and parent status (a NULL filter takes all), oldest link first. RelationshipStatus
-- is the link's status. Shared by the procedures that list links.
CREATE OR ALTER PROCEDURE dbo.asst_ParentStudentRows
    @ParentId INT = NULL,
    @StudentNumber NVARCHAR(50) = NULL,
    @Status NVARCHAR(20) = NULL,
    @ParentStatus NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    SELECT ps.ParentStudentId, ps.ParentId, p.ParentNumber, ps.StudentNumber, s.StudentId,
           s.FirstName, s.LastName, s.OtherName, s.Gender, p.ParentName, ps.Relationship,
           p.PhoneNumber, p.AlternativePhone, p.Email, p.Address, ps.IsPrimary, ps.CanReceiveSMS,
           ps.CanReceiveEmail, p.Status AS ParentStatus, ps.Status AS RelationshipStatus
    FROM dbo.asst_ParentStudent ps
    JOIN dbo.asst_Parent p ON p.ParentId = ps.ParentId
    JOIN dbo.asst_StudentMaster s ON s.StudentNumber = ps.StudentNumber
    WHERE (@ParentId IS NULL OR ps.ParentId = @ParentId)
      AND (@StudentNumber IS NULL OR ps.StudentNumber = LTRIM(RTRIM(@StudentNumber)))
      AND (@Status IS NULL OR ps.Status = @Status)
      AND (@ParentStatus IS NULL OR p.Status = @ParentStatus)
    ORDER BY ps.ParentStudentId;
END
