using System;
using ComputerUsageTracker;
using Xunit;

public class PingFunctionTests
{
    class CountingForm : IPingForm
    {
        public int Pings;

        public void Ping()
        {
            Pings++;
        }
    }

    [Fact]
    public void HookEventPingsTheFormHandedInLastAndPassesTheEventOn()
    {
        CountingForm first = new CountingForm();
        CountingForm second = new CountingForm();
        new PingFunction(first);
        // The second construction replaces the first form, so first is never pinged.
        new PingFunction(second);

        IntPtr passedOn = PingFunction.HookCallback(0, (IntPtr)0x0200, IntPtr.Zero);
        // The static Ping reaches the same form as the hook, making the count 2.
        PingFunction.Ping();

        Assert.Equal(IntPtr.Zero, passedOn);
        Assert.Equal(0, first.Pings);
        Assert.Equal(2, second.Pings);
    }
}
