/*
 * A policy-marked worker that applies policy settings to a target object.
 */
namespace SelveNor
{
	[Policy]
	public interface IPolicyWorker
	{
		ISharedSettingsValueProvider Settings { get; set; }
		void UpdateSettingsFromPolicies(object targetValue);
	}
}
