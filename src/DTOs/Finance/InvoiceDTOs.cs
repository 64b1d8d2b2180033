using System;
using System.Collections.Generic;

namespace LanvoVik.DTOs.Finance
{
    /// <summary>
    /// An invoice header as returned by the spfin_*Invoice* procedures; properties match their
    /// column names. Lines are not included (scalar-only, as EF maps this type keyless).
    /// </summary>
    public class InvoiceDTO
    {
        public int InvoiceId { get; set; }
        public string InvoiceNumber { get; set; } = string.Empty;
        public string AcademicYear { get; set; } = string.Empty;
        public string Term { get; set; } = string.Empty;
        public string StudentNumber { get; set; } = string.Empty;
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Discount { get; set; }
        public decimal Total { get; set; }
        public string Status { get; set; } = string.Empty;
        public string? Remarks { get; set; }
    }

    /// <summary>
    /// Body for creating or updating an invoice with its lines; the totals are computed from the
    /// lines. Missing dates default to now and now plus 30 days.
    /// </summary>
    public class InvoiceCreateDTO
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? StudentNumber { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string? Status { get; set; }
        public string? Remarks { get; set; }
        public string? Username { get; set; }
        public List<InvoiceDetailDTO> InvoiceDetails { get; set; } = new List<InvoiceDetailDTO>();
    }

    /// <summary>
    /// One invoice line; its total is Amount × Quantity.
    /// </summary>
    public class InvoiceDetailDTO
    {
        public string? FeeName { get; set; }
        public string? Description { get; set; }
        public decimal Amount { get; set; }
        public int Quantity { get; set; }
    }
}
