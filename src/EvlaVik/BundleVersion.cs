/*
 * Enumerates bundle versions as consecutive integers starting from zero.
 */
namespace EvlaVik
{
	public enum BundleVersion
	{
		Ver1_0_0 = 0,
		Ver2_0_0 = 1,
	}
}
