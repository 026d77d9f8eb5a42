/*
 * Validates a password set header and its token together, reporting through the given log.
 */
using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;

namespace WelbeRia.PowerSyncPro.PasswordSyncing;

public interface IPasswordTokenValidator
{
    bool VerifyRequest(PasswordSetHeader header, PasswordToken token, IRealTimePasswordSyncLog logger);
}
