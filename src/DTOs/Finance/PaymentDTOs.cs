using System;

namespace LanvoVik.DTOs.Finance
{
    /// <summary>
    /// Body for taking a payment against one student term. A default PaymentDate means today,
    /// a blank PaymentMethod means "Cash" and a blank ReceivedBy means "system".
    /// </summary>
    public class PaymentRequestDTO
    {
        public int StudentTermId { get; set; }
        public DateTime PaymentDate { get; set; }
        public string? PaymentMethod { get; set; }
        public string? ReferenceNumber { get; set; }
        public decimal Amount { get; set; }
        public string? Notes { get; set; }
        public string? ReceivedBy { get; set; }
    }

    /// <summary>
    /// Outcome of a payment; TransactionId is the new payment id.
    /// </summary>
    public class PaymentResult
    {
        public bool Success { get; set; }
        public int TransactionId { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// One payment of a student in a term (spfin_GetStudentPayments).
    /// </summary>
    public class StudentPaymentLineDTO
    {
        public int PaymentId { get; set; }
        public string ReceiptNumber { get; set; } = string.Empty;
        public DateTime PaymentDate { get; set; }
        public string PaymentMethod { get; set; } = string.Empty;
        public string? ReferenceNumber { get; set; }
        public decimal Amount { get; set; }
        public string PaymentType { get; set; } = string.Empty;
        public string? Remarks { get; set; }
    }

    /// <summary>
    /// One row of the latest payments list (spfin_GetLatestPayments).
    /// </summary>
    public class LatestPaymentDto
    {
        public string ReceiptNumber { get; set; } = string.Empty;
        public DateTime PaymentDate { get; set; }
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = string.Empty;
        public string StudentName { get; set; } = string.Empty;
        public string ClassName { get; set; } = string.Empty;
        public decimal AmountPaid { get; set; }
        public string PaymentMethod { get; set; } = string.Empty;
        public string ReceivedBy { get; set; } = string.Empty;
    }

    /// <summary>
    /// A printable receipt (spfin_GetReceiptByNumber) with the paying student's details.
    /// </summary>
    public class ReceiptDTO
    {
        public string ReceiptNumber { get; set; } = string.Empty;
        public DateTime IssueDate { get; set; }
        public decimal AmountPaid { get; set; }
        public decimal PreviousBalance { get; set; }
        public decimal NewBalance { get; set; }
        public string PaymentMethod { get; set; } = string.Empty;
        public string ReferenceNumber { get; set; } = string.Empty;
        public string ReceivedBy { get; set; } = string.Empty;
        public string VerificationCode { get; set; } = string.Empty;
        public StudentFeeDTO Student { get; set; } = new StudentFeeDTO();
    }

    /// <summary>
    /// A payment row as returned by the spfin_*Payment* procedures; properties match their
    /// column names.
    /// </summary>
    public class PaymentDTO
    {
        public int PaymentId { get; set; }
        public string ReceiptNumber { get; set; } = string.Empty;
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string StudentNumber { get; set; } = string.Empty;
        public DateTime PaymentDate { get; set; }
        public string PaymentMethod { get; set; } = string.Empty;
        public string? ReferenceNumber { get; set; }
        public decimal Amount { get; set; }
        public string PaymentType { get; set; } = string.Empty;
        public string? Remarks { get; set; }
        public string Status { get; set; } = string.Empty;
    }

    /// <summary>
    /// Body for creating or updating a payment by year, term and student number.
    /// </summary>
    public class PaymentCreateDTO
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? StudentNumber { get; set; }
        public DateTime? PaymentDate { get; set; }
        public string? PaymentMethod { get; set; }
        public string? ReferenceNumber { get; set; }
        public decimal Amount { get; set; }
        public string? PaymentType { get; set; }
        public string? Remarks { get; set; }
        public string? Status { get; set; }
        public string? Username { get; set; }
    }

    /// <summary>
    /// One line of a payment (fin_PaymentDetail).
    /// </summary>
    public class PaymentDetailDTO
    {
        public int PaymentDetailId { get; set; }
        public int PaymentId { get; set; }
        public decimal Amount { get; set; }
    }
}
