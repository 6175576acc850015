namespace DorbeVex.Common
{
    #region Usings

    using System;

    #endregion

    /// <summary>
    /// Argument checks.
    /// </summary>
    public static class Guard
    {
        #region Public Methods

        /// <summary>
        /// Throws when the value is null or empty.
        /// </summary>
        /// <param name="value">
        /// The value to check.
        /// </param>
        /// <param name="name">
        /// The parameter name.
        /// </param>
        /// <exception cref="ArgumentException">
        /// The value is null or empty.
        /// </exception>
        public static void AgainstNullOrEmpty(string value, string name)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("Value cannot be null or empty.", name);
            }
        }

        #endregion
    }
}
