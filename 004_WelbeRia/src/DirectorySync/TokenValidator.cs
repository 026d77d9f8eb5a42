/*
 * Accepts an incoming token only when the byte sequence taken from it matches the local token's
 * sequence in length and in every element. Otherwise it logs an error and rejects the token.
 */
using System.Linq;

namespace DirectorySync;

public class TokenValidator : IAccessChecker, IOperationBase
{
    public bool Evaluate(PasswordHashSyncRequest incomingToken, EncryptedPasswordMessage myToken, ILogger2 logger)
    {
        if (!InstanceHolder77.Get(incomingToken).SequenceEqual(InstanceHolder06.Get(myToken)))
        {
            logger.LogError("Token is not valid", ProtectedHolder08.Get(incomingToken));
            return false;
        }
        return true;
    }
}
