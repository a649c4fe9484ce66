using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

/// <summary>
/// RSA-PSS signature verification with MGF1 based on SHA2-512.
/// </summary>
internal static class SignatureVerifier
{
    /// <summary>
    /// Digest length in bytes: SHA2-512 output is 64 bytes, and the salt is taken to be the same
    /// size.
    /// </summary>
    private const int HLEN = 64;
    private const uint TRAILER = 0xBC;

    /// <summary>
    /// Verifies the provided signature.
    /// </summary>
    /// <param name="key">The public key used for validation.</param>
    /// <param name="message">Message whose SHA2-512 digest is signed.</param>
    /// <param name="signature">RSA matching signature</param>
    public static bool VerifySignature(RSAParameters key, byte[] message, byte[] signature)
    {
        // PssVerify message is assembled in the following steps:
        // 1. M' = (0) || mHash
        // 2. H' = Hash(M')

        var doc = new byte[8 + HLEN + HLEN];

        using var sha = System.Security.Cryptography.SHA512.Create();
        // doc is M' = 8 zero bytes || mHash || salt. mHash fills bytes 8..71, and the salt goes
        // into the last 64 bytes later.
        sha.ComputeHash(message).CopyTo(doc, doc.Length - HLEN - HLEN);

        // mHash = Hash(M) = SHA2-512(message)

        var rsa = new RsaPublicKey(key);
        // EM is at least 256 bytes, left-padded by RsaPublicKey for a 2048-bit key.
        var EM = rsa.Transform(signature);

        // EM is of desired length
        var emLen = 2047;
        // For a 256-byte EM, 8*256 - 2047 = 1 unused top bit, so mask = 0x7F. A set top bit makes
        // EM[0] differ from or and fails the check.
        var mask = 0xFF >> (8 * EM.Length - emLen);
        var or = (byte)(EM[0] & mask);
        var last = EM[^1];

        // 1. First octet is leading zeroes due to padding
        // 2. Last octet is TRAILER
        if (EM[0] != or || last != TRAILER)
        {
            return false;
        }

        // maskedDB is the first EM.Length - 65 bytes, and H is the 64 bytes after it. For 256
        // bytes that is 191 bytes of mask, derived from H.
        var dbMask = Mgf1SHA512(EM, EM.Length - HLEN - 1, HLEN, EM.Length - HLEN - 1);

        // xor dbMask with maskedDB
        for (var i = 0; i != dbMask.Length; i++)
        {
            EM[i] ^= dbMask[i];
        }

        // zero mask bits
        EM[0] &= (byte)mask;

        // DB layout for a 256-byte EM: 126 zero bytes, 0x01 at index 126, then the 64-byte salt at
        // 127..190.
        for (var i = 0; i != EM.Length - HLEN - HLEN - 2; i++)
        {
            // ensure zeroed-buffer
            if (EM[i] != 0)
            {
                Clear(EM);
                return false;
            }
        }

        if (EM[EM.Length - HLEN - HLEN - 2] != 1)
        {
            Clear(EM);
            return false;
        }

        // copy salt/seed for next step
        Array.Copy(EM, EM.Length - HLEN - HLEN - 1, doc, doc.Length - HLEN, HLEN);

        // validate H == H'
        // H = recovered from EM
        // H' = Hash(M') = doc
        {
            using var sha512 = System.Security.Cryptography.SHA512.Create();

            // Hashes all 136 bytes of M'. The result H' then overwrites the salt slot, which is no
            // longer needed.
            sha512.TransformFinalBlock(doc, 0, doc.Length);
            sha512.Hash!.CopyTo(doc, doc.Length - 64);

            // H sits in EM from index EM.Length - 65 and ends just before the trailer byte.
            var a = EM.Length - HLEN - 1;
            for (var i = doc.Length - HLEN; i != doc.Length; i++)
            {
                var xor = EM[a] ^ doc[i];
                if (xor != 0)
                {
                    Clear(doc);
                    Clear(EM);
                    return false;
                }

                a++;
            }

            return true;
        }
    }

    /// <summary>
    /// Key derivation function based on MGF1 by RSA Laboratories.
    /// </summary>
    /// <param name="seed">Encoding parameters</param>
    /// <param name="offset">Offset of the seed in <paramref name="seed"/></param>
    /// <param name="length">Length of the seed</param>
    /// <param name="outputLength">Output length</param>
    /// <returns>Mask with length <paramref name="outputLength"/></returns>
    private static byte[] Mgf1SHA512(byte[] seed, int offset, int length, int outputLength)
    {
        var mask = new byte[outputLength];
        var counter = new byte[4];
        var pass = 0;

        // Each pass yields one 64-byte SHA2-512 block. For 191 bytes that means two full passes,
        // then 63 bytes taken from a third.
        for (; pass < outputLength / 64; pass++)
        {
            // The counter is the pass number and is hashed after the seed.
            Blow(pass, counter);

            var sha = System.Security.Cryptography.SHA512.Create();
            sha.TransformBlock(seed, offset, length, null, 0);
            sha.TransformFinalBlock(counter, 0, counter.Length);

            sha.Hash!.CopyTo(mask, pass * 64);
        }

        if (pass * 64 < outputLength)
        {
            Blow(pass, counter);

            var sha = System.Security.Cryptography.SHA512.Create();
            sha.TransformBlock(seed, offset, length, null, 0);
            sha.TransformFinalBlock(counter, 0, counter.Length);

            Array.Copy(sha.Hash!, 0, mask, pass * 64, mask.Length - pass * 64);
        }

        return mask;
    }

    /// <summary>
    /// Writes pass big-endian into S[0..3], so S must hold at least 4 bytes. For example, pass 1
    /// gives 00 00 00 01.
    /// </summary>
    private static void Blow(int pass, byte[] S)
    {
        S[0] = (byte)(pass >>> 24);
        S[1] = (byte)(pass >>> 16);
        S[2] = (byte)(pass >>> 8);
        S[3] = (byte)pass;
    }

    private static void Clear(byte[] bytes)
    {
        Array.Clear(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Returns uppercase hex pairs joined by '-', such as "0A-FF", not a plain hex string.
    /// </summary>
    public static string ComputeSha256Hex(byte[] input)
    {
        using var sha = System.Security.Cryptography.SHA256.Create();
        var hash = sha.ComputeHash(input);
        return BitConverter.ToString(hash);
    }
}
