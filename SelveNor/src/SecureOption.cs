/*
 * Lists five access levels, numbered 0 to 4 in declaration order.
 */
namespace SelveNor {
	public enum SecureOption {
		Anyone,
		AnyAuthenticated,
		SpecifiedAndLocal,
		SpecifiedOnly,
		SpecifiedAndDomainUsers,
		/// <summary>
		/// Each alias below equals one of the five names above, so either spelling compares equal.
		/// </summary>
		AnyAuthenticatedUser = AnyAuthenticated,
		SpecifiedRecipientsAndLocal = SpecifiedAndLocal,
		SpecifiedRecipientsOnly = SpecifiedOnly,
		SpecifiedRecipientsAndDomain = SpecifiedAndDomainUsers,
		AnyOne = Anyone
	}
}
