using WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent;
using WelbeRia.PowerSyncPro.PasswordSyncing;

namespace WelbeRia.PowerSyncPro.Tests;

public class PasswordTokenValidatorTests
{
    private sealed class Log : IRealTimePasswordSyncLog
    {
        public List<string> Errors { get; } = new();
        public void LogError(string message, string targetObjectGuid, Exception ex) => Errors.Add(message);
        public void LogError(string message, string requestId) => Errors.Add(requestId);
        public void LogInfo(string message, string targetObjectName) { }
        public void LogSkip(string message, string targetObjectGuid, string targetSamAccountName) { }
        public void LogWarning(string message, string targetObjectName, Exception ex) { }
    }

    [Fact]
    public void VerifyRequest_AcceptsOnlyTheHeaderHashTheTokenCarries()
    {
        var validator = new PasswordTokenValidator();
        var log = new Log();
        var header = new PasswordSetHeader { Hash = [1, 2, 3, 4], RequestId = "req-1" };

        Assert.True(validator.VerifyRequest(header, new PasswordToken { HeaderHash = [1, 2, 3, 4] }, log));
        Assert.Empty(log.Errors);

        Assert.False(validator.VerifyRequest(header, new PasswordToken { HeaderHash = [1, 2, 3, 5] }, log));
        Assert.Equal(["req-1"], log.Errors);
    }
}
