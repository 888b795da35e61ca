using System;

namespace LorreVex.Setting.Domain.Exceptions
{
    /// <summary>
    /// A domain rule of the setting service was broken.
    /// </summary>
    public class SettingDomainException : Exception
    {
        public SettingDomainException()
        {
        }

        public SettingDomainException(string message)
            : base(message)
        {
        }
    }
}
