/*
 * Hosted holder of shutdown tokens that can swap in an action-trigger source linked to a caller's
 * token, so cancelling that token cancels the stored source too.
 */
namespace Migration;

[HostedService]
public class ActionTriggerSession : ShutdownTokens
{
    private CancellationTokenSource actionTriggerTokenSource;
    public CancellationTokenSource ActionTriggerTokenSource { get => actionTriggerTokenSource; set => actionTriggerTokenSource = value; }
    public CancellationTokenSource LinkTokenSource(CancellationToken token)
    {
        ActionTriggerTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        return ActionTriggerTokenSource;
    }
}
