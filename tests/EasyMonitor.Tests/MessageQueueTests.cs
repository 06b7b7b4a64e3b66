/*
 * Tests MessageQueue's send and answer cycle without a port. Add queues a message with a callback;
 * Send returns the bytes to transmit; Answer takes the raw reply, which starts with the bytes sent
 * followed by the motor's answer, and calls back with a TransmitError. The callback's return value
 * decides whether the message leaves the queue, and a refused message stays until it has been sent
 * three times.
 */
using System;
using System.Linq;
using EasyMonitor.Smi;
using Xunit;
using Error = EasyMonitor.Smi.MessageQueue.TransmitError;

namespace EasyMonitor.Tests
{
    public class MessageQueueTests
    {
        /// <summary>
        /// Good and BadSum differ only in their last byte, so only the checksum check tells them
        /// apart.
        /// </summary>
        private static readonly byte[] Good = { 0xEF, 0x45, 0x12, 0x34, 0x86 };
        private static readonly byte[] BadSum = { 0xEF, 0x45, 0x12, 0x34, 0x87 };

        // Read %POS from slave 1, standard answer format or not.
        private static Message Request(bool bStdFormat)
        {
            Message m = new Message();
            m.StartByte.Byte = bStdFormat ? (byte)0x71 : (byte)0x31;
            m.AddBlock(Message.CMD_PERCENT_POS);
            return m;
        }

        /// <summary>
        /// Runs one Add, Send and Answer on a fresh queue and returns the error the callback saw;
        /// got.Value throws if the callback never ran.
        /// </summary>
        private static Error Outcome(Message m, Func<byte[], byte[]> answer, bool bFraming = false)
        {
            MessageQueue q = new MessageQueue();
            Error? got = null;
            q.Add(m, (msg, a, o, e) => { got = e; return true; }, null);
            q.Answer(answer(q.Send()), bFraming);
            return got.Value;
        }

        [Fact]
        public void AnswerClassifiesTransmitErrors()
        {
            // Traced: the echo alone, or no reply, is a Timeout; the framing flag wins even over
            // good bytes; a changed first echo byte is a ReflectionError; a bad checksum is a
            // ChecksumError, yet the same reply to a request in the other answer format counts as
            // NoError.
            Assert.Equal(Error.Timeout, Outcome(Request(true), s => s));
            Assert.Equal(Error.Timeout, Outcome(Request(true), s => null));
            Assert.Equal(Error.Framing, Outcome(Request(true), s => s.Concat(Good).ToArray(), true));
            Assert.Equal(Error.ReflectionError, Outcome(Request(true), s => new byte[] { 0x72 }.Concat(s.Skip(1)).Concat(Good).ToArray()));
            Assert.Equal(Error.ChecksumError, Outcome(Request(true), s => s.Concat(BadSum).ToArray()));
            Assert.Equal(Error.NoError, Outcome(Request(false), s => s.Concat(BadSum).ToArray()));
        }

        [Fact]
        public void AcceptedAnswerPassesPayloadAndRemovesMessage()
        {
            MessageQueue q = new MessageQueue();
            byte[] payload = null;
            // The callback accepts only NoError; Answer then returns true, the payload after the
            // echo is passed on and the message is removed.
            q.Add(Request(true), (msg, a, o, e) => { payload = a; return e == Error.NoError; }, null);
            byte[] sent = q.Send();

            Assert.True(q.Answer(sent.Concat(Good).ToArray(), false));
            Assert.Equal(Good, payload);
            Assert.Equal(0, q.Count);
        }

        [Fact]
        public void RefusedAnswerKeepsMessageUntilThirdSend()
        {
            MessageQueue q = new MessageQueue();
            int calls = 0;
            q.Add(Request(true), (msg, a, o, e) => { calls++; return false; }, null);
            for (int i = 1; i <= 3; i++)
            {
                Assert.NotNull(q.Send());
                // MaxSentReached turns true only with the third send, and the refused answer after
                // it empties the queue; the callback still runs on every answer.
                Assert.Equal(i == 3, q.MaxSentReached());
                Assert.False(q.Answer(null, false));
                Assert.Equal(i == 3 ? 0 : 1, q.Count);
            }
            Assert.Equal(3, calls);
        }
    }
}
