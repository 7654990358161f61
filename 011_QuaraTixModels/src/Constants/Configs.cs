namespace QuaraTix.Models.Constants

{
    /// <summary>
    /// Shared configuration constants. -1 marks a configuration as not placed in favorites.
    /// </summary>
    public static class Configs

    {

        /// <summary>

        /// Let the backend to decide the position.

        /// </summary>

        public const int NonFavoritePosition = -1;

    }

}
