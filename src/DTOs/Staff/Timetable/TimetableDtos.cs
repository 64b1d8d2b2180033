/*
 * Defines the input shapes for saving timetable data, checked with DataAnnotations: bell periods,
 * rooms, single lessons, a teacher's whole week, teacher unavailability, and teaching days and
 * periods for each school level. A week save nests its lessons together with an optional expected
 * version string. Range(1, int.MaxValue) on ids rejects zero and negative values. On nullable ids
 * a null still passes, because range checks accept null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace LanvoVik.DTOs.Staff.Timetable;

public sealed class TimetablePeriodSaveDTO
{
    [Range(1, int.MaxValue)]
    public int PeriodNumber { get; set; }

    [Required]
    [StringLength(50)]
    public string PeriodName { get; set; } = string.Empty;

    /// <summary>
    /// No attribute checks EndTime against StartTime. An omitted TimeOnly comes in as midnight.
    /// </summary>
    public TimeOnly StartTime { get; set; }

    public TimeOnly EndTime { get; set; }

    public bool IsBreak { get; set; }
}

public sealed class TimetableRoomSaveDTO
{
    /// <summary>
    /// A null RoomId passes validation, but a value that is set must be positive.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int? RoomId { get; set; }

    [Required]
    [StringLength(30)]
    public string RoomCode { get; set; } = string.Empty;

    [Required]
    [StringLength(100)]
    public string RoomName { get; set; } = string.Empty;

    [StringLength(50)]
    public string? RoomType { get; set; }

    [Range(1, int.MaxValue)]
    public int? Capacity { get; set; }

    public bool IsActive { get; set; } = true;
}

public sealed class TimetableLessonSaveDTO
{
    [Range(1, int.MaxValue)]
    public int? LessonId { get; set; }

    [Range(1, int.MaxValue)]
    public int StaffAllocationId { get; set; }

    /// <summary>
    /// An omitted DateOnly takes its minimum value, and no attribute rejects that.
    /// </summary>
    public DateOnly LessonDate { get; set; }

    [Range(1, int.MaxValue)]
    public int PeriodId { get; set; }

    [Range(1, int.MaxValue)]
    public int? RoomId { get; set; }

    public bool IsLocked { get; set; }

    [StringLength(500)]
    public string? Remarks { get; set; }
}

public sealed class TeacherWeekSaveDTO
{
    [Range(1, int.MaxValue)]
    public int StaffTermlyId { get; set; }

    public DateOnly WeekStart { get; set; }

    /// <summary>
    /// MaxLength counts list items, so more than 1000 lessons fail validation. Required rejects
    /// only null, so an empty week passes.
    /// </summary>
    [Required]
    [MaxLength(1000)]
    public List<TimetableLessonSaveDTO> Lessons { get; set; } = new();

    public string? ExpectedVersion { get; set; }
}

public sealed class TeacherUnavailableSaveDTO
{
    [Range(1, int.MaxValue)]
    public int StaffTermlyId { get; set; }

    public DateOnly UnavailableDate { get; set; }

    /// <summary>
    /// As with periods, nothing here requires EndTime to come after StartTime.
    /// </summary>
    public TimeOnly StartTime { get; set; }

    public TimeOnly EndTime { get; set; }

    [StringLength(500)]
    public string? Reason { get; set; }
}

public sealed class TeachingDaySaveDTO
{
    /// <summary>
    /// Range(1, 7) follows ISO weekday numbering, with Monday as 1 and Sunday as 7. .NET's
    /// DayOfWeek instead counts Sunday as 0.
    /// </summary>
    [Range(1, 7)]
    public int IsoDayOfWeek { get; set; }

    public bool IsTeachingDay { get; set; } = true;
}

/// <summary>
/// A term's timetable settings for one school level: which weekdays are taught and the periods of
/// the day, saved together.
/// </summary>
public sealed class TimetableSettingsSaveDTO
{
    [Required]
    [StringLength(20)]
    public string AcademicYear { get; set; } = string.Empty;

    [Required]
    [StringLength(30)]
    public string Term { get; set; } = string.Empty;

    /// <summary>
    /// SchoolLevel is optional, while AcademicYear and Term are required.
    /// </summary>
    [StringLength(30)]
    public string? SchoolLevel { get; set; }

    /// <summary>
    /// Required here, as on Periods below, rejects only a null list. An empty list of days or
    /// periods still passes.
    /// </summary>
    [Required]
    public List<TeachingDaySaveDTO> TeachingDays { get; set; } = new();

    [Required]
    public List<TimetablePeriodSaveDTO> Periods { get; set; } = new();
}
