/*
 * Kinds of legal document shown during sign-up, numbered from 1.
 */
using System.Runtime.CompilerServices;

namespace Belrezo.AvenueClient.Controls.SignUp
{
    public enum DocumentType
    {
        TermsOfService = 1,
        PrivacyPolicy = 2,
        LicenseAgreement = 3
    }
}
