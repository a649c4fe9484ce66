using System;
using System.Numerics;
using System.Security.Cryptography;

/// <summary>
/// Bare minimum implementation of the RSA public key operation.
///
/// It allows supplying the modulus and exponent with constructor and supports transforming
/// a bytes array with the public exponent.
/// </summary>
internal class RsaPublicKey
{
    private BigInteger modulus;
    private BigInteger exponent;

    public RsaPublicKey(RSAParameters parameters)
    {
        if (parameters.Exponent == null)
        {
            throw new CryptographicException("Missing Exponent");
        }

        if (parameters.Modulus == null)
        {
            throw new CryptographicException("Missing Modulus");
        }

        // Both values are read as unsigned big-endian integers, which matches the byte layout of
        // RSAParameters.
        this.exponent = new BigInteger(parameters.Exponent, isUnsigned: true, isBigEndian: true);
        this.modulus = new BigInteger(parameters.Modulus, isUnsigned: true, isBigEndian: true);
    }

    /// <summary>
    /// Fixed at 2048 whatever modulus is supplied, so Transform output is padded to 256 bytes.
    /// </summary>
    public int KeySizeBits { get; } = 2048;

    public byte[] Transform(byte[] bytes)
    {
        // The signature bytes are read as an unsigned big-endian integer and raised to the public
        // exponent modulo the modulus.
        BigInteger y = BigInteger.ModPow(new BigInteger(bytes, isUnsigned: true, isBigEndian: true), exponent, modulus);
        return ToBytes(y, KeySizeBits >> 3);
    }

    /// <summary>
    /// Left-pads with zeros up to size. For example, a 255-byte value gets one leading zero byte. A
    /// value already size bytes or longer is returned unpadded.
    /// </summary>
    private byte[] ToBytes(BigInteger bi, int size)
    {
        var result = bi.ToByteArray(isUnsigned: true, isBigEndian: true);
        if (result.Length >= size)
        {
            return result;
        }

        var fill = new byte[size];
        Buffer.BlockCopy(result, 0, fill, size - result.Length, result.Length);
        // The unpadded copy is wiped once its bytes are in fill.
        Array.Clear(result, 0, result.Length);

        return fill;
    }
}
