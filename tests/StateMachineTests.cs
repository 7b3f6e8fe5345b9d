/*
 * Checks a generic state machine on a two-value enum: Update runs the current state's update
 * callback, and assigning a new state runs the old state's exit callback with the new state, then
 * the new state's enter callback.
 */
using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StateMachineTests
{
    enum S { A, B }

    [Fact]
    public void EnterUpdateExitRunInOrderAndUnknownStateThrows()
    {
        var log = new List<string>();
        var machine = new StateMachine<S>();
        machine.AddState(S.A, () => log.Add("enter A"), () => log.Add("update A"), next => log.Add("exit A to " + next));
        machine.AddState(S.B, () => log.Add("enter B"), () => log.Add("update B"), null);
        // The log expects no "enter A" before this first update, so the machine starts in A
        // without entering it.
        machine.Update();
        machine.CurrentState = S.B;
        machine.Update();
        Assert.Equal(new[] { "update A", "exit A to B", "enter B", "update B" }, log);
        Assert.Equal(S.A, machine.PreviousState);
        Assert.Throws<Exception>(() => machine.CurrentState = (S)7);
        Assert.Throws<ArgumentException>(() => machine.AddState(S.A, null, null, null));
    }
}
