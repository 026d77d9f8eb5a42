using System.Security.Cryptography;
using System.Text.Json;
using WelbeRia.PowerSyncPro.Serialization;

namespace WelbeRia.PowerSyncPro.Encryption;

public static class EncryptionHelper
{

    public static void EncryptAndSignData<TPayload, TContainer>( RSA publicKey, RSA privateKey, TPayload payload, TContainer container )
        where TContainer : IHasPayloadWithSignature
    {
        byte[] data = JsonSerializer.SerializeToUtf8Bytes( payload, DefaultJsonSerializerOptions.RegisterAgentSerilizationOptions );
        using( var aes = Aes.Create() )
        {
            aes.KeySize = 256;
            aes.GenerateKey();
            aes.IV = new byte[16];
            byte[] encryptedKey = publicKey.Encrypt( aes.Key, RSAEncryptionPadding.Pkcs1 );

            using( ICryptoTransform encryptor = aes.CreateEncryptor() )
            using( MemoryStream ms1 = new MemoryStream() )
            {
                ms1.Write( BitConverter.GetBytes( (short)encryptedKey.Length ) );
                ms1.Write( encryptedKey );

                using( CryptoStream cs = new CryptoStream( ms1, encryptor, CryptoStreamMode.Write ) )
                {
                    cs.Write( data );
                }

                container.PayloadBytes = ms1.ToArray();

                var json = JsonSerializer.SerializeToUtf8Bytes( container, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions );
                container.SignatureBytes = privateKey.SignData( json, HashAlgorithmName.SHA256, RSASignaturePadding.Pss );
            }
        }
    }


    public static byte[] EncryptAndSignData( RSA publicKey, RSA privateKey, byte[] data, out byte[] signature )
    {
        using( var aes = Aes.Create() )
        {
            aes.KeySize = 256;
            aes.GenerateKey();
            aes.IV = new byte[16];
            byte[] encryptedKey = publicKey.Encrypt( aes.Key, RSAEncryptionPadding.Pkcs1 );

            using( ICryptoTransform encryptor = aes.CreateEncryptor() )
            using( MemoryStream ms1 = new MemoryStream() )
            {
                ms1.Write( BitConverter.GetBytes( (short)encryptedKey.Length ) );
                ms1.Write( encryptedKey );

                using( CryptoStream cs = new CryptoStream( ms1, encryptor, CryptoStreamMode.Write ) )
                {
                    cs.Write( data );
                }

                signature = privateKey.SignData( data, HashAlgorithmName.SHA256, RSASignaturePadding.Pss );
                return ms1.ToArray();
            }
        }
    }

    public static byte[] EncryptData( RSA publicKey, byte[] data )
    {
        using( var aes = Aes.Create() )
        {
            aes.KeySize = 256;
            aes.GenerateKey();
            aes.IV = new byte[16];
            byte[] encryptedKey = publicKey.Encrypt( aes.Key, RSAEncryptionPadding.Pkcs1 );

            using( ICryptoTransform encryptor = aes.CreateEncryptor() )
            using( MemoryStream ms1 = new MemoryStream() )
            {
                ms1.Write( BitConverter.GetBytes( (short)encryptedKey.Length ) );
                ms1.Write( encryptedKey );

                using( CryptoStream cs = new CryptoStream( ms1, encryptor, CryptoStreamMode.Write ) )
                {
                    cs.Write( data );
                }

                return ms1.ToArray();
            }
        }
    }

    public static bool VerifyAndDecryptData( RSA publicKey, RSA privateKey, byte[] encryptedData, byte[] signature, out byte[] decryptedData )
    {
        try
        {
            using( var aes = Aes.Create() )
            {
                aes.KeySize = 256;
                aes.IV = new byte[16];

                short length = BitConverter.ToInt16( encryptedData );
                byte[] rsaBytes = new byte[length];
                using( MemoryStream ms = new MemoryStream( encryptedData ) )
                {
                    ms.Position += 2;
                    ms.Read( rsaBytes, 0, length );


                    aes.Key = privateKey.Decrypt( rsaBytes, RSAEncryptionPadding.Pkcs1 );



                    ICryptoTransform dataStreamDecryptor = aes.CreateDecryptor();
                    using( CryptoStream cryptoStream = new CryptoStream( ms, dataStreamDecryptor, CryptoStreamMode.Read ) )
                    using( MemoryStream resultStream = new MemoryStream() )
                    {
                        cryptoStream.CopyTo( resultStream );
                        decryptedData = resultStream.ToArray();
                        bool verified = publicKey.VerifyData( decryptedData, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss );
                        return verified;
                    }
                }
            }
        }
        catch( Exception )
        {
            decryptedData = null;
            return false;
        }
    }

#if NET5_0_OR_GREATER
    public static bool VerifyAndDecryptData<TContainer>( RSA publicKey, RSA privateKey, TContainer encrypedDataContainer, out byte[] decryptedData )
    where TContainer : IHasPayloadWithSignature
    {
        try
        {
            using( var aes = Aes.Create() )
            {
                aes.KeySize = 256;
                aes.IV = new byte[16];

                short length = BitConverter.ToInt16( encrypedDataContainer.PayloadBytes );
                byte[] rsaBytes = new byte[length];
                using( MemoryStream ms = new MemoryStream( encrypedDataContainer.PayloadBytes ) )
                {
                    ms.Position += 2;
                    ms.Read( rsaBytes, 0, length );


                    aes.Key = privateKey.Decrypt( rsaBytes, RSAEncryptionPadding.Pkcs1 );



                    ICryptoTransform dataStreamDecryptor = aes.CreateDecryptor();
                    using( CryptoStream cryptoStream = new CryptoStream( ms, dataStreamDecryptor, CryptoStreamMode.Read ) )
                    using( MemoryStream resultStream = new MemoryStream() )
                    {
                        cryptoStream.CopyTo( resultStream );
                        decryptedData = resultStream.ToArray();
                        var sig = encrypedDataContainer.SignatureBytes;
                        encrypedDataContainer.SignatureBytes = null;
                        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes( encrypedDataContainer, DefaultJsonSerializerOptions.RemoteAgentSerilizationOptions );

                        bool verified1 = publicKey.VerifyData( jsonBytes, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pss );
                        if( verified1 )
                        {
                            return true;
                        }

                        bool verified2 = publicKey.VerifyData( decryptedData, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pss );
                        return verified2;
                    }
                }
            }
        }
        catch( Exception )
        {
            decryptedData = null;
            return false;
        }
    }
#endif

    public static byte[] DecryptData( RSA privateKey, byte[] encryptedData )
    {
        using( var aes = Aes.Create() )
        {
            aes.KeySize = 256;
            aes.IV = new byte[16];

            short length = BitConverter.ToInt16( encryptedData );
            byte[] rsaBytes = new byte[length];
            using( MemoryStream ms = new MemoryStream( encryptedData ) )
            {
                ms.Position += 2;
                ms.Read( rsaBytes, 0, length );

                aes.Key = privateKey.Decrypt( rsaBytes, RSAEncryptionPadding.Pkcs1 );

                ICryptoTransform dataStreamDecryptor = aes.CreateDecryptor();
                using( CryptoStream cryptoStream = new CryptoStream( ms, dataStreamDecryptor, CryptoStreamMode.Read ) )
                using( MemoryStream resultStream = new MemoryStream() )
                {
                    cryptoStream.CopyTo( resultStream );
                    return resultStream.ToArray();
                }
            }
        }
    }





    public static byte[] Encrypt( string json, string psk, string machineNameAndDomain = null )
    {
        using( var aes = Aes.Create() )
        {
            // In our case, IV will be deterministic.
            byte[] passByte = Convert.FromBase64String( psk );
            byte[] rgbKey = new byte[passByte.Length - 16];
            byte[] rgbIV = new byte[16];
            Array.Copy( passByte, 16, rgbKey, 0, rgbKey.Length );
            Array.Copy( passByte, 0, rgbIV, 0, rgbIV.Length );

            // XOR the key with the machine name and the domain.
            if( machineNameAndDomain is not null )
            {
                byte[] temp = System.Text.Encoding.UTF8.GetBytes( machineNameAndDomain );

                for( int ctr = 0; ctr < Math.Min( rgbKey.Length, temp.Length ); ctr++ )
                {
                    rgbKey[ctr] = (byte)(rgbKey[ctr] ^ temp[ctr]);
                }
            }

            using( ICryptoTransform encryptor = aes.CreateEncryptor( rgbKey, rgbIV ) )
            using( MemoryStream ms = new MemoryStream() )
            using( CryptoStream cs = new CryptoStream( ms, encryptor, CryptoStreamMode.Write ) )
            {
                // Write all data to the function's output stream
                using( StreamWriter writer = new StreamWriter( cs ) )
                {
                    writer.Write( json );
                }

                return ms.ToArray();
            }
        }
    }

    public static CryptoStream Decrypt( byte[] data, string psk, string machineNameAndDomain )
    {



        using( var aes = Aes.Create() )
        {
            // In our case, IV will be deterministic.
            byte[] passByte = Convert.FromBase64String( psk );
            byte[] rgbKey = new byte[passByte.Length - 16];
            byte[] rgbIV = new byte[16];
            Array.Copy( passByte, 16, rgbKey, 0, rgbKey.Length );
            Array.Copy( passByte, 0, rgbIV, 0, rgbIV.Length );

            if( machineNameAndDomain is not null )
            {
                byte[] temp = System.Text.Encoding.UTF8.GetBytes( machineNameAndDomain );

                for( int ctr = 0; ctr < Math.Min( rgbKey.Length, temp.Length ); ctr++ )
                {
                    rgbKey[ctr] = (byte)(rgbKey[ctr] ^ temp[ctr]);
                }
            }

            ICryptoTransform dataStreamDecryptor = aes.CreateDecryptor( rgbKey, rgbIV );

            var result = new CryptoStream( new MemoryStream( data ), dataStreamDecryptor, CryptoStreamMode.Read, false );
            return result;
        }

    }
}
