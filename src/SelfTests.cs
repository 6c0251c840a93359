/*
 * The --self-test mode that pairs with --activation-probe: it listens on the given test channel
 * and exits with 0 once a probe activates it, 1 when none comes within ten seconds, and 2 for a
 * channel name outside the test prefix.
 */
namespace QuameRio;

internal static class SelfTests
{
    internal static void Run(string channel)
    {
        if (!channel.StartsWith(@"Local\QuameRio.Activate.Test.", StringComparison.Ordinal)) { Environment.ExitCode = 2; return; }
        using var activated = new ManualResetEventSlim();
        using var activation = new SingleInstanceActivation(channel);
        activation.Listen(activated.Set);
        Environment.ExitCode = activated.Wait(TimeSpan.FromSeconds(10)) ? 0 : 1;
    }
}
