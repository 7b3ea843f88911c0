using System.Text;
using EvlaVik;
using Xunit;

public class BundleTests
{
	[Theory]
	[InlineData(BundleVersion.Ver1_0_0)]
	[InlineData(BundleVersion.Ver2_0_0)]
	public void BundlePackedInEitherVersionUnpacksToItsBytes(BundleVersion version)
	{
		byte[] plain = Encoding.UTF8.GetBytes("UnityFS\nroot\n");
		byte[] packed = BundleCryptography.PackAssetBundle(plain, version);
		Assert.Equal((byte)(version == BundleVersion.Ver1_0_0 ? 0 : 1), packed[0]);
		Assert.NotEqual(plain, packed[128..]);
		Assert.Equal(plain, BundleCryptography.UnpackAssetBundle(packed));
	}
}
