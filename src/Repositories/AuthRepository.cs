/*
 * Keeps the context and its connection string for later use, and throws InvalidOperationException
 * at construction when the context has no connection string configured.
 */
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.Services;

namespace LanvoVik.Repositories
{
    public class AuthRepository
    {
        private readonly SchoolDbContext _context;
        private readonly string _conn;

        public AuthRepository(SchoolDbContext context)
        {
            _context = context;
            _conn = context.Database.GetConnectionString()
                    ?? throw new InvalidOperationException("Database connection string is not configured.");
        }
    }
}
