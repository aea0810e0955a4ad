/*
 * Tells a SAML login request apart from a logout request.
 */
namespace SelveNor
{
    internal enum SamlOperation
    {
        Login,
        Logout
    }
}
