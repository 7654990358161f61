/*
 * Declares the created_at and updated_at columns shared by entities. GGDbContext.SaveChanges finds
 * entities through the interface to stamp these times, and the abstract record gives derived
 * entities both properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities.BaseEntity;

/// <summary>
/// Base entity for db entities.
/// </summary>
public interface IBaseEntity
{
	[Column("created_at"), DataType(DataType.DateTime)]
	public DateTimeOffset CreatedAt { get; set; }

	[Column("updated_at"), DataType(DataType.DateTime)]
	public DateTimeOffset UpdatedAt { get; set; }
}

public abstract record BaseEntity : IBaseEntity
{
	[Column("created_at"), DataType(DataType.DateTime)]
	public DateTimeOffset CreatedAt { get; set; }

	[Column("updated_at"), DataType(DataType.DateTime)]
	public DateTimeOffset UpdatedAt { get; set; }
}
