using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AsReaderP252B;
using AsReaderP252B.Types;
using AsReaderP23_Demo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AsReaderDemo.Tests
{
    /// <summary>
    /// Drives Device as the pages do: a request through Device, its answer through the Device
    /// handler field the page would fill.
    /// </summary>
    internal static class Reader
    {
        private const int Timeout = 5000;

        /// <summary>Connects over COM afresh (the field is read again) and restores the factory settings.</summary>
        public static void Connect()
        {
            Device.SetDelegates();
            Assert.Equal(0u, Device.Connect("COM1", 115200));
            Done(h => Device.whenReceivedRestoreFactorySettings = h.Invoke, Device.RestoreFactorySettings);
        }

        /// <summary>Sends a request that the reader must take and waits for the answer it brings.</summary>
        public static T Ask<T>(Action<Action<T>> listen, Func<uint> request)
        {
            var answer = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            listen(value => answer.TrySetResult(value));
            Assert.Equal(0u, request());
            Assert.True(answer.Task.Wait(Timeout), "no answer");
            return answer.Task.Result;
        }

        public static void Done(Action<Action> listen, Func<uint> request) => Ask<bool>(h => listen(() => h(true)), request);

        /// <summary>A request that ends with a stop; waits for the stop.</summary>
        public static void UntilStop(Func<uint> request) => Done(h => Device.whenReceivedStopResult = h.Invoke, request);

        /// <summary>A tag operation: what whenReceivedReadTagData reported before the closing stop.</summary>
        public static (CommandType Command, ResultCode Result, string[] Words) Operate(Func<uint> request)
        {
            var report = (CommandType.CMD_READ, (ResultCode)(-1), (string[])null);
            Device.whenReceivedReadTagData = (command, result, tag, words) => report = (command, result, words);
            UntilStop(request);
            return report;
        }

        /// <summary>One one-shot inventory round: the tags reported before its stop.</summary>
        public static List<TagData> Inventory(Func<uint> start)
        {
            var tags = new List<TagData>();
            Device.whenReceivedTagData = tag => { lock (tags) tags.Add(tag); };
            UntilStop(start);
            return tags;
        }

        /// <summary>A raw firmware frame and the reader's raw reply to it.</summary>
        public static byte[] Frame(Func<uint> send) => Ask<byte[]>(h => Device.whenReceivedData = h.Invoke, send);
    }
}
