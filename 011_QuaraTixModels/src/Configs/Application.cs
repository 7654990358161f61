using System;

namespace QuaraTix.Models.Configs
{
    /// <summary>
    /// A game or program on this machine, as the applications routes read and write it. The
    /// database keeps it in the applications table.
    /// </summary>
    public record Application
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? ExectuablePath { get; set; }
        public string? Directory { get; set; }
        public string? UniqueIdentifier { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
