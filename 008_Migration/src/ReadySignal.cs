/*
 * Holds a one-shot flag: IsRetryable reads false until Retry is first called, then stays true for
 * the object's lifetime.
 */
using System;using System.Collections.Generic;using System.Drawing;using System.ComponentModel;using System.Diagnostics;using System.Reflection;using System.Threading.Tasks;using System.Text.Json.Serialization;using System.Text.Json;using System.Net;using System.Net.Http;using System.Net.Http.Json;using System.IO.Compression;using System.Collections.Concurrent;using System.IO;using System.Linq;using System.Runtime.InteropServices;using System.Text;
namespace Migration
{
[HostedService]
public class ReadySignal : IRetryableOperation
{
/// <summary>
/// Completed at most once and never reset.
/// </summary>
private readonly TaskCompletionSource<bool> _readySource = new TaskCompletionSource<bool>();
public ReadySignal() {}
public bool IsRetryable
{
get
{
return _readySource.Task.IsCompleted;
}
}
public void Retry()
{
// TrySetResult ignores later calls instead of throwing, so Retry may be called repeatedly.
_readySource.TrySetResult(true);
}
}
}
