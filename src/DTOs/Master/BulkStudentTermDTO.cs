/*
 * Wraps the student term edit rows of one bulk request. Required rejects only a null list, so an
 * empty list still validates.
 */
using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Master
{
    public class BulkStudentTermDTO
    {
        [Required]
        public List<StudentTermEditDTO> Rows { get; set; } = new();
    }
}
