/*
 * Wraps asset bundle bytes in a versioned container and unwraps them again. Packing encrypts the
 * data with the scheme chosen by BundleVersion (TripleDES for Ver1_0_0, the bit scheme in
 * DataCryptography for Ver2_0_0) and prepends a 128-byte header. Unpacking reads the version from
 * that header and picks the matching decryptor. Keys and IVs come from BundleCryptoConfig per
 * version, so data packed under one version is unpacked with the same key material.
 */
using System;

namespace EvlaVik
{
	public class BundleCryptography 
	{
		private static byte[] Pack_Ver1_0_0(byte[] data)
		{
		    var encryptedData = DataCryptography.TripleDESEncryptData(data, 
		        BundleCryptoConfig.Triple_DES_Crypto_Key_Ver1_0_0, BundleCryptoConfig.Triple_DES_Crypto_IV_Ver1_0_0);
		    return AddBundleHeader(encryptedData, (uint)BundleVersion.Ver1_0_0, (uint)BundleGeneration.Gen_0);
		}
		
		private static byte[] Unpack_Ver1_0_0(byte[] encryptedData)
		{
		    return DataCryptography.TripleDESDecryptData(encryptedData, 
		        BundleCryptoConfig.Triple_DES_Crypto_Key_Ver1_0_0, BundleCryptoConfig.Triple_DES_Crypto_IV_Ver1_0_0);
		}
		
		private static byte[] Pack_Ver2_0_0(byte[] data)
		{
		    var encryptedData = DataCryptography.NaiveBitEncryptData(data,
		        BundleCryptoConfig.Naive_Bit_Crypto_Key_Ver2_0_0);
		    return AddBundleHeader(encryptedData, (uint)BundleVersion.Ver2_0_0, (uint)BundleGeneration.Gen_0);
		}
		
		private static byte[] Unpack_Ver2_0_0(byte[] encryptedData)
		{
		    return DataCryptography.NaiveBitDecryptData(encryptedData,
		        BundleCryptoConfig.Naive_Bit_Crypto_Key_Ver2_0_0);
		}
		
		public static byte[] PackAssetBundle(byte[] data, BundleVersion version) 
		{
			byte[] bundleData = null;
			switch (version) {
			case BundleVersion.Ver1_0_0:
				bundleData = Pack_Ver1_0_0(data);
				break;
            case BundleVersion.Ver2_0_0:
                bundleData = Pack_Ver2_0_0(data);
                break;
			// An unsupported version returns null rather than throwing.
			default:
                break;
			}
			return bundleData;
		}

		public static byte[] UnpackAssetBundle(byte[] bundleData)
		{
		    // Only bytes 0–3, the version, are read; the generation stored at bytes 4–7 is not
		    // checked. Input shorter than 128 bytes gives packedData a negative length and throws.
		    var header = new byte[4];
		    for (int i=0; i<4; i++)
		    {
		        header[i] = bundleData[i];
		    }
		    var packedData = new byte[bundleData.Length - 128];
		    Buffer.BlockCopy(bundleData, 128, packedData, 0, packedData.Length);
		    byte[] unpackedData = null;
		    uint bundleVersion = BytesToUint(header);
			switch (bundleVersion) {
			case (uint)BundleVersion.Ver1_0_0:
			    unpackedData = Unpack_Ver1_0_0(packedData);
				break;
            case (uint)BundleVersion.Ver2_0_0:
                unpackedData = Unpack_Ver2_0_0(packedData);
                break;
			// A version value outside the switch yields null.
			default:
                break;
			}
			return unpackedData;
		}

		private static byte[] AddBundleHeader(byte[] data, uint bundleVersion, uint bundleGeneration)
		{
		    // Header layout: version at offset 0, generation at offset 4, bytes 8–127 left zero,
		    // payload from offset 128.
		    byte[] bundleData = new byte[data.Length+128];
		    UintToBytes(bundleVersion).CopyTo(bundleData, 0);
		    UintToBytes(bundleGeneration).CopyTo(bundleData, 4);
		    data.CopyTo(bundleData, 128);
		    return bundleData;
		}
		
		private static byte[] UintToBytes(uint i)  
		{  
		    byte[] result = new byte[4];  
		    // Little-endian: 0x01020304 becomes {0x04, 0x03, 0x02, 0x01}, and BytesToUint reverses
		    // this exactly.
		    result[0] = (byte)((i & 0x000000FF) >> 0);  
		    result[1] = (byte)((i & 0x0000FF00) >> 8);  
		    result[2] = (byte)((i & 0x00FF0000) >> 16);  
		    result[3] = (byte)((i & 0xFF000000) >> 24);  
		    return result;  
		}
		
		private static uint BytesToUint(byte[] bytes)  
		{  
		    uint i;  
		    i  = (uint)((bytes[0] << 0)  & 0x000000FF);  
		    i |= (uint)((bytes[1] << 8)  & 0x0000FF00);  
		    i |= (uint)((bytes[2] << 16) & 0x00FF0000);  
		    i |= (uint)((bytes[3] << 24) & 0xFF000000);  
		    return i;  
		}
	}
}
