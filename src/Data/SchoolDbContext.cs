/*
 * Maps the school application's entity classes to database tables for Entity Framework Core,
 * grouped by area: assessment, attendance, common, enrollment, finance, information, sync and
 * admin. The context takes its provider and connection from the options passed to the constructor.
 * When the model is first built, OnModelCreating registers finance DTOs as keyless result types,
 * then sets each configured entity's table name, key, unique indexes, relationships with delete
 * behaviour, and string column lengths. Sets that OnModelCreating never configures get their table
 * name and key from EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using LanvoVik.Models.Enrollment;
using LanvoVik.DTOs.Finance;
using LanvoVik.Models.Finance;
using LanvoVik.Models.Attendance;
using LanvoVik.Models.Assessment;
using LanvoVik.Models.Information;
using LanvoVik.Models.Common;
using LanvoVik.Models.Sync;

namespace LanvoVik.Data
{
    /// <summary>
    /// Unit of work over every table listed below; an instance tracks loaded entities until
    /// SaveChanges writes them back.
    /// </summary>
    public class SchoolDbContext : DbContext
    {
        /// <summary>
        /// Options are passed straight to DbContext, so the provider and connection string come
        /// entirely from whoever builds the options.
        /// </summary>
        public SchoolDbContext(DbContextOptions<SchoolDbContext> options) : base(options) { }

        // ================= Assessment Tables =================
        public DbSet<AsstStudent> AsstStudents { get; set; }
        public DbSet<AsstStudentMark> AsstStudentMarks { get; set; }
        public DbSet<AsstSubject> AsstSubjects { get; set; }
        public DbSet<AsstGradeScale> AsstGradeScales { get; set; }
        public DbSet<AsstStudentOption> AsstStudentOptions { get; set; }
        public DbSet<AsstClassSubject> AsstClassSubjects { get; set; }
        public DbSet<AsstStudentMaster> AsstStudentMasters { get; set; }
        public DbSet<AsstStudentTerm> AsstStudentTerms { get; set; }
        /// <summary>
        /// No block in OnModelCreating configures this set, so by convention its table is named
        /// after the property (AsstStudentMarksTerms) and its key is found by name.
        /// </summary>
        public DbSet<AsstStudentMarkTerm> AsstStudentMarksTerms { get; set; }
        public DbSet<AsstStudentSubject> AsstStudentSubjects { get; set; }
        public DbSet<AsstParentContact> AsstParentContacts { get; set; }
        public DbSet<AsstChangeOutbox> AsstChangeOutboxes { get; set; }
        public DbSet<AsstPaperComponent> AsstPaperComponents { get; set; }
        public DbSet<AsstSubjectPaper> AsstSubjectPapers { get; set; }

        // ================= Attendance Tables =================
        public DbSet<AttStudentAttendance> AttStudentAttendances { get; set; }
        public DbSet<AttPublicHoliday> AttPublicHolidays { get; set; }
        public DbSet<AttSchoolActivity> AttSchoolActivities { get; set; }
        public DbSet<AttendanceLog> AttendanceLogs { get; set; }

        // ================= Common Tables =================
        public DbSet<ComSmsSetting> ComSmsSettings { get; set; }
        public DbSet<ComSmsLog> ComSmsLogs { get; set; }
        public DbSet<ComParentContact> ComParentContacts { get; set; }
        // ================= Enrollment Tables =================
         public DbSet<Student> Students { get; set; }
        public DbSet<StudentEnrollment> StudentEnrollments { get; set; }
        public DbSet<StudentGuardian> StudentGuardians { get; set; }
        public DbSet<EnrollmentStd> EnrollmentStds { get; set; }
        // ================= Finance Tables =================
        public DbSet<FinFeeStructure> FinFeeStructures { get; set; }
        public DbSet<FinStudentFee> FinStudentFees { get; set; }
        public DbSet<FinInvoice> FinInvoices { get; set; }
        public DbSet<FinInvoiceDetail> FinInvoiceDetails { get; set; }
        public DbSet<FinPayment> FinPayments { get; set; }
        public DbSet<FinPaymentDetail> FinPaymentDetails { get; set; }
        /// <summary>
        /// FinFeeType gets no explicit mapping, so its table name and key also come from
        /// conventions.
        /// </summary>
        public DbSet<FinFeeType> FinFeeTypes { get; set; }

        // ================= Information Tables =================
        public DbSet<InfoSchoolInformation> InfoSchoolInformations { get; set; }
        public DbSet<StdEnrollment> StdEnrollments { get; set; }
        public DbSet<GradeScale> GradeScales { get; set; }
        public DbSet<SubjectCategory> SubjectCategories { get; set; }
        public DbSet<Holiday> Holidays { get; set; }
        public DbSet<Comment> Comments { get; set; }
        public DbSet<TermSetting> TermSettings { get; set; }


        // ================= Sync Tables =================
        public DbSet<SyncChange> SyncChanges { get; set; }
        public DbSet<SyncClient> SyncClients { get; set; }
        public DbSet<SyncAnchor> SyncAnchors { get; set; }
    public DbSet<SyncPendingOperation> SyncPendingOperations { get; set; }

    // ================= Admin Tables =================
    public DbSet<ApiVersion> ApiVersions { get; set; }
    public DbSet<FeatureFlag> FeatureFlags { get; set; }
    public DbSet<ApiEndpoint> ApiEndpoints { get; set; }
    public DbSet<ApiModule> ApiModules { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Runs before the mappings below, so the explicit calls that follow take precedence
            // over anything the base sets.
            base.OnModelCreating(modelBuilder);
            // ================= Finance ViewModel Keyless Setup =================
            modelBuilder.Entity<FeeStructureDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<StudentFeeDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<InvoiceDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<PaymentDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<InvoiceDetailDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<PaymentDetailDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<FinanceSummaryDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<FinanceSummaryByClassDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<FinanceSummaryByFeeTypeDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<StudentBalanceDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<StudentFeeGridDTO>(entity => entity.HasNoKey());
            modelBuilder.Entity<FeeTypeDTO>(entity => entity.HasNoKey());

           

            // ================= Models =================
            // ================= Assessment Tables =================
            modelBuilder.Entity<AsstStudent>(entity =>
            {
                entity.ToTable("asst_Student");
                entity.HasKey(e => e.StudentId);
                // The unique index makes the database reject a second student with the same
                // StudentNumber when SaveChanges runs.
                entity.HasIndex(e => e.StudentNumber).IsUnique();
            });

            modelBuilder.Entity<AsstStudentMark>(entity =>
            {
                entity.ToTable("asst_StudentMark");
                entity.HasKey(e => e.MarkId);
                // Allows one mark per enrollment, subject and paper code. For example, a second
                // row with EnrollmentId 5, SubjectId 3 and the same PaperCode as an existing row
                // fails on save.
                entity.HasIndex(e => new { e.EnrollmentId, e.SubjectId, e.PaperCode }).IsUnique();
                // WithMany() without a collection means the enrollment and subject have no
                // navigation back to their marks. Deleting either parent removes its marks through
                // the cascade.
                entity.HasOne(e => e.Enrollment).WithMany().HasForeignKey(e => e.EnrollmentId).OnDelete(DeleteBehavior.Cascade);
                entity.HasOne(e => e.Subject).WithMany().HasForeignKey(e => e.SubjectId).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<AsstSubject>(entity =>
            {
                entity.ToTable("asst_Subject");
                entity.HasKey(e => e.SubjectId);
                entity.HasIndex(e => e.SubjectCode).IsUnique();
            });

            modelBuilder.Entity<AsstGradeScale>(entity =>
            {
                entity.ToTable("asst_GradeScale");
                entity.HasKey(e => e.GradeId);
            });

            modelBuilder.Entity<AsstStudentOption>(entity =>
            {
                entity.ToTable("asst_StudentOption");
                // The composite key allows at most one option row per enrollment and subject, and
                // its parts cannot be changed once the row is saved.
                entity.HasKey(e => new { e.EnrollmentId, e.SubjectId });
            });

            modelBuilder.Entity<AsstClassSubject>(entity =>
            {
                entity.ToTable("asst_ClassSubjects");
                // One row per class and subject code, so assigning the same subject to a class
                // twice violates the key.
                entity.HasKey(e => new { e.Class, e.SubjectCode });
                // The link uses SubjectCode instead of the subject's numeric key. HasPrincipalKey
                // turns SubjectCode into an alternate key, which EF then treats as required and
                // unchangeable on saved subjects. Deleting a subject cascades to its class
                // assignments.
                entity.HasOne(e => e.Subject)
                      .WithMany()
                     .HasForeignKey(e => e.SubjectCode)
                       .HasPrincipalKey(s => s.SubjectCode)
                     .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<AsstStudentMaster>(entity =>
            {
                entity.ToTable("asst_StudentMaster");
                // The key is StudentId, but the term, subject and contact rows below join on
                // StudentNumber. That is why StudentNumber is unique and used as the principal
                // key.
                entity.HasKey(e => e.StudentId);
                entity.HasIndex(e => e.StudentNumber).IsUnique();
            });

            modelBuilder.Entity<AsstStudentTerm>(entity =>
            {
                entity.ToTable("asst_StudentTerm");
                entity.HasKey(e => e.StudentTermId);
                // Non-unique index, since one student number may have many term rows.
                entity.HasIndex(e => e.StudentNumber);
                // Deleting a student master deletes its term rows. The same cascade applies to
                // subject and parent-contact rows below, because all three join on StudentNumber.
                entity.HasOne(e => e.StudentMaster).WithMany(s => s.StudentTerms).HasForeignKey(e => e.StudentNumber).HasPrincipalKey(e => e.StudentNumber).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<AsstStudentSubject>(entity =>
            {
                entity.ToTable("asst_StudentSubjects");
                // One row per student number and subject code; enrolling a student in the same
                // subject twice fails on save.
                entity.HasKey(e => new { e.StudentNumber, e.SubjectCode });
                entity.HasOne(e => e.StudentMaster).WithMany(s => s.StudentSubjects).HasForeignKey(e => e.StudentNumber).HasPrincipalKey(e => e.StudentNumber).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<AsstParentContact>(entity =>
            {
                entity.ToTable("asst_ParentContact");
                entity.HasKey(e => e.ParentContactId);
                // Contacts have their own key, so one student number can have several of them.
                entity.HasOne(e => e.StudentMaster).WithMany(s => s.ParentContacts).HasForeignKey(e => e.StudentNumber).HasPrincipalKey(e => e.StudentNumber).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<AsstChangeOutbox>(entity =>
            {
                entity.ToTable("asst_ChangeOutbox");
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<AsstPaperComponent>(entity =>
            {
                entity.ToTable("asst_PaperComponent");
                entity.HasKey(e => e.ComponentId);
                // Components belong to a paper by PaperId and are deleted with it.
                entity.HasOne(e => e.SubjectPaper).WithMany(sp => sp.PaperComponents).HasForeignKey(e => e.PaperId).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<AsstSubjectPaper>(entity =>
            {
                entity.ToTable("asst_SubjectPaper");
                entity.HasKey(e => e.PaperId);
                // SetNull keeps papers when their subject is deleted and clears their SubjectCode,
                // so that column must accept null. Like the class-subject link, this joins on
                // SubjectCode as an alternate key.
                entity.HasOne(e => e.Subject).WithMany().HasForeignKey(e => e.SubjectCode).HasPrincipalKey(s => s.SubjectCode).OnDelete(DeleteBehavior.SetNull);
            });

            // ================= Attendance Tables =================
            modelBuilder.Entity<AttStudentAttendance>(entity =>
            {
                entity.ToTable("att_StudentAttendance");
                // Only table and key are set for the attendance entities; any relationships and
                // column types come from conventions.
                entity.HasKey(e => e.AttendanceId);
            });

            modelBuilder.Entity<AttPublicHoliday>(entity =>
            {
                entity.ToTable("att_PublicHolidays");
                entity.HasKey(e => e.HolidayId);
            });

            modelBuilder.Entity<AttSchoolActivity>(entity =>
            {
                entity.ToTable("att_SchoolActivities");
                entity.HasKey(e => e.ActivityId);
            });

            modelBuilder.Entity<AttendanceLog>(entity =>
            {
                // This table has no att_ prefix, so raw SQL against it must use exactly this name.
                entity.ToTable("AttendanceLogs");
                entity.HasKey(e => e.Id);
            });

            // ================= Common Tables =================
            modelBuilder.Entity<ComSmsSetting>(entity =>
            {
                // The table name differs from the class name, so raw queries must use
                // com_SMSettings, not the entity name.
                entity.ToTable("com_SMSettings");
                entity.HasKey(e => e.SettingId);
            });

            modelBuilder.Entity<ComSmsLog>(entity =>
            {
                entity.ToTable("com_SMSLog");
                entity.HasKey(e => e.SmsLogId);
            });

            modelBuilder.Entity<ComParentContact>(entity =>
            {
                entity.ToTable("com_ParentContact");
                entity.HasKey(e => e.ParentContactId);
            });

            // ================= Enrollment Tables =================
            modelBuilder.Entity<Student>(entity =>
            {
                // Two separate unique indexes: both StudentNumber and RegistrationNumber must be
                // distinct across all students, checked by the database on save.
                entity.ToTable("Students");
                entity.HasKey(e => e.StudentId);
                entity.HasIndex(e => e.StudentNumber).IsUnique();
                entity.HasIndex(e => e.RegistrationNumber).IsUnique();
            });

            modelBuilder.Entity<StudentEnrollment>(entity =>
            {
                entity.ToTable("StudentEnrollment");
                entity.HasKey(e => e.EnrollmentId);
                // Deleting a student deletes all of its enrollments.
                entity.HasOne(e => e.Student).WithMany(s => s.Enrollments).HasForeignKey(e => e.StudentId).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<StudentGuardian>(entity =>
            {
                entity.ToTable("StudentGuardians");
                entity.HasKey(e => e.GuardianId);
                // Guardians follow the same cascade as enrollments and are removed with their
                // student.
                entity.HasOne(e => e.Student).WithMany(s => s.Guardians).HasForeignKey(e => e.StudentId).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<EnrollmentStd>(entity =>
            {
                // Table name is lower camel case and must be matched exactly in raw SQL.
                entity.ToTable("enrollmentStd");
                entity.HasKey(e => e.Id);
            });

            // ================= Finance Tables =================
            modelBuilder.Entity<FinFeeStructure>(entity =>
            {
                entity.ToTable("fin_FeeStructure");
                // No relationships are declared for fee structures or student fees. Any foreign
                // keys they have come from navigation and property conventions.
                entity.HasKey(e => e.FeeStructureId);
            });

            modelBuilder.Entity<FinStudentFee>(entity =>
            {
                entity.ToTable("fin_StudentFee");
                entity.HasKey(e => e.StudentFeeId);
            });

            modelBuilder.Entity<FinInvoice>(entity =>
            {
                entity.ToTable("fin_Invoice");
                entity.HasKey(e => e.InvoiceId);
                // The invoice–detail relationship is configured from the invoice side. So the
                // FinInvoiceDetail block below only needs table and key, and deleting an invoice
                // removes its detail lines.
                entity.HasMany(e => e.InvoiceDetails)
                      .WithOne(d => d.Invoice)
                      .HasForeignKey(d => d.InvoiceId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<FinInvoiceDetail>(entity =>
            {
                entity.ToTable("fin_InvoiceDetail");
                entity.HasKey(e => e.InvoiceDetailId);
            });

            modelBuilder.Entity<FinPayment>(entity =>
            {
                entity.ToTable("fin_Payment");
                entity.HasKey(e => e.PaymentId);
                // Configured from the payment side, the same way as invoices: deleting a payment
                // cascades to its detail rows.
                entity.HasMany(e => e.PaymentDetails)
                      .WithOne(d => d.Payment)
                      .HasForeignKey(d => d.PaymentId)
                      .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<FinPaymentDetail>(entity =>
            {
                entity.ToTable("fin_PaymentDetail");
                entity.HasKey(e => e.PaymentDetailId);
            });

            // ================= Information Tables =================
            modelBuilder.Entity<InfoSchoolInformation>(entity =>
            {
                entity.ToTable("info_SchoolInformation");
                // Only table and key are mapped; any other columns follow conventions.
                entity.HasKey(e => e.InformationId);
            });

            modelBuilder.Entity<StdEnrollment>(entity =>
            {
                entity.ToTable("StdEnrollment");
                // A separate table from enrollmentStd above, even though the names are similar.
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<Holiday>(entity =>
            {
                entity.ToTable("Holidays");
                entity.HasKey(e => e.Id);
            });

            modelBuilder.Entity<GradeScale>(entity =>
            {
                entity.ToTable("GradeScales");
                entity.HasKey(e => e.GradeId);
                // These lengths become column sizes in migrations; for example, Grade holds at
                // most 10 characters. EF does not truncate longer values, so whether they are
                // rejected depends on the database.
                entity.Property(e => e.Grade).HasMaxLength(10);
                entity.Property(e => e.Remark).HasMaxLength(200);
                entity.Property(e => e.GradeLevel).HasMaxLength(50);
            });

            modelBuilder.Entity<SubjectCategory>(entity =>
            {
                entity.ToTable("SubjectCategories");
                // The key property is SubjectId, even though this entity is a category.
                entity.HasKey(e => e.SubjectId);
                entity.Property(e => e.SubjectCode).HasMaxLength(50);
                entity.Property(e => e.SubjectName).HasMaxLength(200);
                entity.Property(e => e.Level).HasMaxLength(50);
            });

            modelBuilder.Entity<Comment>(entity =>
            {
                entity.ToTable("Comments");
                entity.HasKey(e => e.Id);
                // AcademicYear and Term are capped at 20 characters, the same sizes TermSetting
                // uses below.
                entity.Property(e => e.AcademicYear).HasMaxLength(20);
                entity.Property(e => e.Term).HasMaxLength(20);
                entity.Property(e => e.Class).HasMaxLength(50);
                entity.Property(e => e.Stream).HasMaxLength(50);
                entity.Property(e => e.CommentType).HasMaxLength(50);
                // Comment text is capped at 500 characters at the column level.
                entity.Property(e => e.CommentText).HasMaxLength(500);
            });

            modelBuilder.Entity<TermSetting>(entity =>
            {
                entity.ToTable("TermSettings");
                // TermId is the key; the term labels below are only size-limited, with no unique
                // index.
                entity.HasKey(e => e.TermId);
                entity.Property(e => e.AcademicYear).HasMaxLength(20);
                entity.Property(e => e.Term).HasMaxLength(20);
            });
        }
    }
}
