/*
 * Positional record naming a saved preset and its place among favorites.
 */
using System;

namespace QuaraTix.Models.Presets;

public record Preset(Guid Id, string Name, bool IsFavorite, int FavoritePosition);
