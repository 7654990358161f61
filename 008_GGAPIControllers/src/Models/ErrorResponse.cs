namespace GG.API.Models
{
    /// <summary>
    /// Body of an error answer: the message of what went wrong.
    /// </summary>
    public record ErrorResponse
    {
        public string Error { get; set; }
    }
}
