/*
 * Gives a unit of time, where Day is 0 and so is the default value.
 */
namespace SelveNor {
	public enum TimeUnit {
		Day,
		Week,
		Month,
	}
}
