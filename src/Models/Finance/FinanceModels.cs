using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LanvoVik.Models.Finance
{
    public class FinFeeStructure
    {
        public int FeeStructureId { get; set; }
    }

    public class FinStudentFee
    {
        public int StudentFeeId { get; set; }
    }

    /// <summary>
    /// Invoice header; its lines are deleted with it (cascade set in SchoolDbContext).
    /// </summary>
    public class FinInvoice
    {
        public int InvoiceId { get; set; }
        public ICollection<FinInvoiceDetail> InvoiceDetails { get; set; } = new List<FinInvoiceDetail>();
    }

    public class FinInvoiceDetail
    {
        public int InvoiceDetailId { get; set; }
        public int InvoiceId { get; set; }
        public FinInvoice? Invoice { get; set; }
    }

    /// <summary>
    /// Payment header; its lines are deleted with it (cascade set in SchoolDbContext).
    /// </summary>
    public class FinPayment
    {
        public int PaymentId { get; set; }
        public ICollection<FinPaymentDetail> PaymentDetails { get; set; } = new List<FinPaymentDetail>();
    }

    public class FinPaymentDetail
    {
        public int PaymentDetailId { get; set; }
        public int PaymentId { get; set; }
        public FinPayment? Payment { get; set; }
    }

    /// <summary>
    /// SchoolDbContext configures no table or key for fee types, unlike the other finance
    /// tables, so both are declared here.
    /// </summary>
    [Table("fin_FeeType")]
    public class FinFeeType
    {
        [Key]
        public int FeeTypeId { get; set; }
    }
}
