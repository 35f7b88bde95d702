/*
 * Numeric enums for IMail interop covering host and user flag bits, password strength, trailer and
 * message encodings, and trailer scope. Members carry explicit values.
 */
using System;

namespace Priveren.Messaging.Interop.IMailSec
{
    /// <summary>
    /// Flag bits combine by OR, so Restrict | NT gives 0x110.
    /// </summary>
    [Flags]
    public enum IMailHostFlag
    {
        Disabled = 0x8000,
        DisableInstantMessaging = 0x2000,
        Restrict = 0x100,
        ActiveDirectory = 0x40,
        ExternalDatabase = 0x20,
        NT = 0x10,
        NotUnique = 0x08
    }

    public enum IMailRequiredPasswordStrength
    {
        Weak,
        Simple,
        Moderate,
        Strong,
        Extreme
    }

    public enum IMailTrailerEncoding
    {
        /// <summary>
        /// Unknown is -1, Utf8 is 0, and the remaining members count up from 1 to 5.
        /// </summary>
        Unknown = -1,
        Utf8 = 0,
        UsAscii,
        Iso_8859_15,
        Big5,
        GB2312,
        Iso_2022_JP
    }

    public enum IMailTrailerOption
    {
        /// <summary>
        /// Default and System are both 0, so they compare equal.
        /// </summary>
        Default,
        None = 2,
        System = 0,
        Domain = 1
    }

    [Flags]
    public enum IMailUserFlags
    {
        PasswordExpired = 8,
        Authorized = 0x40000000,
        Expand1 = 0x20000000,
        IncPwd = 0x10000000,
        /// <summary>
        /// ActiveMask covers the low 28 bits, so masking clears Authorized, Expand1 and IncPwd:
        /// 0x40000080 &amp; ActiveMask gives 0x80 (WebAccess).
        /// </summary>
        ActiveMask = 0xFFFFFFF,

        MailCollectorDisabled = 0x20000,
        RejectMailWhenDisabled = 0x10000,
        DomainDisabled = 0x8000,
        MobileEnabled = 0x4000,
        DisableInstantMessaging = 0x2000,
        AllowLdapInfoModification = 0x1000,
        ListAdministrator = 0x0400,
        SystemAdministrator = 0x0200,
        HostAdministrator = 0x0100,
        WebAccess = 0x0080,

        NoPasswordChange = 0x0004,
        NoFinger = 0x0002,
        NotActive = 0x0001,
        None = 0x0000
    }

    public enum IMailUserMessageEncoding
    {
        /// <summary>
        /// Values start at 100, and the members after UsAscii continue from 102 to 105.
        /// </summary>
        Utf8 = 100,
        UsAscii = 101,
        Iso885915,
        Big5,
        Gb2312,
        Iso2022Jp
    }
}
