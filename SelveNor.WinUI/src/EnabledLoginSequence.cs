/*
 * Says which login paths are enabled: both, SAML only, or no SAML.
 */
namespace SelveNor
{
    internal enum EnabledLoginSequence
    {
        BothEnabled,
        SamlOnly,
        SamlDisabled
    }
}
