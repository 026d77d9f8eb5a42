/*
 * Checks a password set request by comparing the header's hash with the token's header hash
 * element by element. On a mismatch it logs an error tagged with the request id and returns false.
 */
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;


namespace WelbeRia.PowerSyncPro.PasswordSyncing;

public class PasswordTokenValidator : IPasswordTokenValidator, ITransient
{
    public bool VerifyRequest(PasswordSetHeader header, PasswordToken token, IRealTimePasswordSyncLog logger)
    {
        if (!header.Hash.SequenceEqual(token.HeaderHash))
        {
            logger.LogError("Token is not valid", header.RequestId);
            return false;
        }

        return true;
    }
}
