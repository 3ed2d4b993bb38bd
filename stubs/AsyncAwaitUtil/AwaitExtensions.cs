// Stand-in for the AsyncAwaitUtil plug-in's awaiter: `await new WaitForSeconds(x)` waits x seconds
// of scaled game time, `await new WaitForSecondsRealtime(x)` x seconds of real time, and both continue
// on the main thread (the Engine frame loop).
using System.Runtime.CompilerServices;
using UnityEngine;

public static class AwaitExtensions
{
    public static TaskAwaiter GetAwaiter(this WaitForSeconds instruction) => Engine.Delay(instruction.m_seconds, false).GetAwaiter();

    public static TaskAwaiter GetAwaiter(this WaitForSecondsRealtime instruction) => Engine.Delay(instruction.m_seconds, true).GetAwaiter();
}
