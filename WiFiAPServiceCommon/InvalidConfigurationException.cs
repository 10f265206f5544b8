using System;

namespace WiFiAPService
{
    /// <summary>
    /// Thrown when the configuration key exists but its values cannot be read.
    /// </summary>
    public class InvalidConfigurationException : Exception
    {
        public InvalidConfigurationException(string message)
            : base(message)
        {
        }

        public InvalidConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
