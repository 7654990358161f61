namespace GG.Services.Certificate
{
    /// <summary>
    /// Represents certificate information including subject name and country code
    /// retrieved from a signed executable.
    /// </summary>
    public class CertInfo
    {
        /// <summary>
        /// Gets or sets the subject name from the certificate.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the two-letter country code from the certificate.
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertInfo"/> class.
        /// </summary>
        /// <param name="name">The subject name from the certificate.</param>
        /// <param name="countryCode">The country code from the certificate.</param>
        public CertInfo(string name, string countryCode)
        {
            // No null check; an empty string is what callers treat as a missing field.
            this.Name = name;
            this.CountryCode = countryCode;
        }
    }
}
