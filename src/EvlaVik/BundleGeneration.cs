/*
 * Enumerates bundle generations; only one value, zero, is defined.
 */
namespace EvlaVik
{
	public enum BundleGeneration
	{
		Gen_0 = 0,
	}
}
