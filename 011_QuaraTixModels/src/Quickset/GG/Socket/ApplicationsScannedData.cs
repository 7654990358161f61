/*
 * Wraps a sequence of scanned QuicksetApplication entries in one immutable record.
 */
using QuaraTix.Models.Quickset.GG.Shared;

namespace QuaraTix.Models.Quickset.GG.Socket;

public record ApplicationsScannedData(IEnumerable<QuicksetApplication> Applications);
