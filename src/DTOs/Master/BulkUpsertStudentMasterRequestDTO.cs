/*
 * Wraps the student master rows of one bulk upsert request. The list starts empty, not null.
 */
using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Master
{
    public class BulkUpsertStudentMasterRequestDTO
    {
        public List<StudentMasterBulkRowDTO> Rows { get; set; } = new();
    }
}
